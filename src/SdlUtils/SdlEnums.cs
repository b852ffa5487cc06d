namespace SdlUtils
{
    /// <summary>Values of SdAccounts.AccountTypeID that the company reports leave out.</summary>
    public enum SdlAccountTypes { Company = 2, CompanyInvoice = 7 }

    /// <summary>
    /// Values of SdTransactions.ExpenseTypeID: 2 the commission owed to an agent (paid once its
    /// CommissionPaid flag is set), 7 a commission written off.
    /// </summary>
    public enum ExpenseTypes { CommissionPaid = 2, PaymentCommissionWriteOff = 7 }
}

namespace SdlUtils.Structs
{
    /// <summary>A selected type, e.g. a product type, by ID.</summary>
    public struct TypeStruct
    {
        public int TypeID;
    }
}

namespace SdlUtils.Enums
{
    /// <summary>Which kind of transaction a list holds: products, payment types or expense types.</summary>
    public enum TypeSelectionConsts { TP_PRODUCT = 1, TP_PAYMENTTYPE = 2, TP_EXPENSETYPE = 3 }
}
