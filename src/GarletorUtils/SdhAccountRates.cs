/*
 * Loads, once and in the constructor, the rate rows of one account from GarletorAccountRates into
 * AgentRates. Each row's first column becomes mRateNameID and its second becomes mCommission.
 */
using System.Collections.Generic;
using System.Data;
using GarletorUtils.Structs;
using SBase;

namespace GarletorUtils
{
    /// <summary>The rates linked to an account, with the commission on each (GarletorAccountRates).</summary>
    public class SdhAccountRates
    {
        public List<AccountRatesInfo> AgentRates;

        public SdhAccountRates(int pAccountID)
        {
            // The account ID goes in as an Int32 parameter, not as part of the SQL text.
            AgentRates = GarletorCache.LoadList("SELECT RateNameID, Commission FROM GarletorAccountRates WHERE AccountID=@AccountID ORDER BY RateNameID",
                                                r => new AccountRatesInfo { mRateNameID = Utils.SQLObjectGetId(r[0]), mCommission = Utils.SQLObjectGetDecimal(r[1]) },
                                                new DBParam { Name = "@AccountID", DBType = DbType.Int32, Value = pAccountID });
        }
    }
}
