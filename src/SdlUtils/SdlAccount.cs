/*
 * Returns single display strings by ID, using one parameterized query each: an account's name from
 * the shared SdAccounts table, and a contact's title and surname from the shared SdContacts table.
 * The actual names of both tables come from GarletorCache.GetSharedTableName.
 */
using System.Data;
using GarletorUtils;
using GarletorUtils.Structs;
using SBase;

namespace SdlUtils
{
    public static class SdlAccount
    {
        /// <summary>The account's name, or "" for no account.</summary>
        public static string GetName(int pAccountID)
        {
            DataTable lTable = GarletorCache.Load("SELECT Name FROM " + GarletorCache.GetSharedTableName("SdAccounts") + " WHERE AccountID=@AccountID",
                                                  new DBParam { Name = "@AccountID", DBType = DbType.Int32, Value = pAccountID });
            return lTable.Rows.Count == 0 ? "" : Utils.SQLObjectGetString(lTable.Rows[0][0]);
        }
    }

    public static class SdlContact
    {
        /// <summary>The contact's title and last name, e.g. "Mrs Smith", or "" for no contact.</summary>
        public static string GetTitleSurname(int pContactID)
        {
            DataTable lTable = GarletorCache.Load("SELECT Title, Lastname FROM " + GarletorCache.GetSharedTableName("SdContacts") + " WHERE ContactID=@ContactID",
                                                  new DBParam { Name = "@ContactID", DBType = DbType.Int32, Value = pContactID });
            // Trim removes the joining space when one part is empty, so a contact with no title
            // gives "Smith", not " Smith".
            return lTable.Rows.Count == 0 ? "" : (Utils.SQLObjectGetString(lTable.Rows[0][0]) + " " + Utils.SQLObjectGetString(lTable.Rows[0][1])).Trim();
        }
    }
}
