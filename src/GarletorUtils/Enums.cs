namespace GarletorUtils.Enums
{
    /// <summary>The values of GarletorProductTypes.ProductTypeType (as GarletorProductType.ProductTypes).</summary>
    public enum ProductTypeTypes { Accommodation = 1, Conferencing = 2, Conference = Conferencing, POS = 3 }

    /// <summary>The kinds of income the income analysis reads.</summary>
    public enum incomeTypes { Charge = 1, Levies = 2, Expense = 3, Reversals = 4 }

    /// <summary>Values of SdTransactions.ExpenseTypeID for staff and investor movements.</summary>
    public enum transactionMisc { employeeComission = 30, employeeComissionPayment = 31, loadInvestors = 32 }

    /// <summary>Values of SdTransactions.ExpenseTypeID: 1 a cash expense.</summary>
    public enum expenseTypes { Cash = 1 }

    /// <summary>The sections of a month end that ViewSelected shows.</summary>
    public enum MonthEndFilter { All = 0, Charges = 1, Levies = 2, Expenses = 3, Payments = 4, Reversals = 5 }

    /// <summary>Values of SdTransactions.PaymentTypeID: 20 a payment to a supplier.</summary>
    public enum PaymentType { SUPPLIER = 20 }
}
