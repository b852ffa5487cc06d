namespace GarletorUtils.Structs
{
    /// <summary>One row of SdAccounts.</summary>
    public struct AccountsStruct
    {
        public int mAccountID;
        public string mName;
        public int mAccountTypeID;
        public bool mIsActive;
    }

    /// <summary>An account's commission on one rate (GarletorAccountRates).</summary>
    public struct AccountRatesInfo
    {
        public int mRateNameID;
        public decimal mCommission;
    }

    /// <summary>One row of GarletorLevies.</summary>
    public struct LevyInfo
    {
        public int mLevyID;
        public string mName;
        public string mDescription;
        public bool mIsActive;
    }

    /// <summary>
    /// A debtor's balance at a date split by age: an account (accountID above 0) or a guest's
    /// reservation without an account (accountID -1).
    /// </summary>
    public struct DebtorAgeing
    {
        public int accountID;
        public int reservationID;
        public string debtorName;
        public decimal balance;
        public decimal current;
        public decimal days30;
        public decimal days60;
        public decimal days90;
        public decimal days120;
    }
}
