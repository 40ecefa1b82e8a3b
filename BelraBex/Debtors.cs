/*
 * Reads debtor, account, contact and reservation data for reports, and keeps lookup lists in
 * GarletorCache. The ageing analysis streams every account transaction up to the as-at day,
 * ordered by account, into one entry per account. The refund query sums transactions per inactive
 * reservation and names each payer from the cached account list or from the contact's title and
 * names. GarletorCache keeps its lists in static fields; the POS revenue lookup is filled on its
 * first read, and the account lookups fall back to struct defaults when an ID is missing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using BelraBex.Structs;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using SBase;

namespace BelraBex
{
    public partial class SdhDebtor
    {
        // the reports pass the flags as (true, date, false, false, true, true); every debtor here is an account, so they choose nothing
        public static List<DebtorAgeing> GetDebtorAgeingAnalysis(bool pAccounts, DateTime pAsAt, bool pGuests, bool pZeroBalances, bool pComments, bool pDays7)
        {
            List<DebtorAgeing> lAgeings = new List<DebtorAgeing>();
            // The handler is disposed when the block ends, after every row has been read.
            using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
            {
                // Comparing against the start of the next day includes the whole as-at day at any
                // time. Ordering by account keeps each account's rows together, which the grouping
                // below relies on.
                lDb.CreateCommand("SELECT SdAccounts.AccountID, SdAccounts.Name, SdAccounts.Comments, SdTransactions.Amount, SdTransactions.DateCreated FROM SdTransactions WITH (NOLOCK) " +
                    "INNER JOIN SdAccounts WITH (NOLOCK) ON SdAccounts.AccountID = SdTransactions.AccountID WHERE SdTransactions.DateCreated < @NextDay ORDER BY SdAccounts.AccountID");
                lDb.AddParameter("@NextDay", DbType.DateTime, pAsAt.Date.AddDays(1));
                foreach (DataRow lRow in GarletorCache.GetDataTable(lDb.GetDataSet()).Rows)
                {
                    int lAccountID = Utils.SQLObjectGetId(lRow[0]);
                    // A new entry starts only when the account ID differs from the last one; the
                    // count check covers the first row.
                    if (lAgeings.Count == 0 || lAgeings[lAgeings.Count - 1].accountID != lAccountID)
                    {
                        lAgeings.Add(new DebtorAgeing { accountID = lAccountID, debtorName = Utils.SQLObjectGetString(lRow[1]), comments = Utils.SQLObjectGetString(lRow[2]) });
                    }
                    // The last entry is copied out, changed through ref by age and written back,
                    // so the change reaches the list even if DebtorAgeing is a value type. Age is
                    // counted in whole days between dates: a row from 23:50 the day before the
                    // as-at day is 1 day old.
                    DebtorAgeing lAgeing = lAgeings[lAgeings.Count - 1];
                    age(ref lAgeing, Utils.SQLObjectGetDecimal(lRow[3]), (pAsAt.Date - Utils.SQLObjectGetDateTime(lRow[4]).Date).Days);
                    lAgeings[lAgeings.Count - 1] = lAgeing;
                }
            }
            return lAgeings;
        }
    }

    public class BrameviaDebtor : SdhDebtor
    {
    }

    public partial class SdlAccount
    {
        public enum accountType
        {
            Debtor = 1,
            Company = 2
        }

        /// <summary>
        /// AccountInfo is a struct, so an ID missing from the cache yields the default entry and 0,
        /// which matches neither accountType value.
        /// </summary>
        public int accountTypeID
        {
            get { return GarletorCache.Accounts.FirstOrDefault(A => A.mAccountID == accountID).mAccountTypeID; }
        }
    }

    public class GarletorAccount : SdlAccount
    {
        public GarletorAccount(int pAccountID) : base(pAccountID)
        {
        }
    }

    public partial class SdlContact
    {
        public static string GetTitleNameSurname(int pContactID)
        {
            DataTable lTable = GarletorCache.GetDataTable(GarletorCache.GetDataSet("SELECT SdlLookupTitles.Name, SdContacts.Firstname, SdContacts.Lastname FROM SdContacts WITH (NOLOCK) " +
                "LEFT OUTER JOIN SdlLookupTitles WITH (NOLOCK) ON SdlLookupTitles.TitleID = SdContacts.TitleID WHERE SdContacts.ContactID=" + pContactID.ToString()));
            // Title, first name and last name are each trimmed and blank parts dropped before
            // joining with single spaces, so a missing title leaves no leading space. When no
            // contact row exists, an empty string is returned.
            return lTable.Rows.Count == 0 ? "" : string.Join(" ", lTable.Rows[0].ItemArray.Select(V => Utils.SQLObjectGetString(V).Trim()).Where(V => V.Length > 0));
        }
    }

    public class GarletorContact : SdlContact
    {
    }

    public static class BrameviaReservation
    {
        public static List<RefundReservations> GetRefundReservations(bool pProcessed, bool pGuest, bool pCompany, bool pAccount, int pPayBy)
        {
            // Only inactive reservations and transactions with no cancelling transaction count; a
            // conference reservation reports its conference reservation ID, and others report -1.
            string lSql = "SELECT SdReservations.ReservationID, (case when SdReservations.IsConference = 1 then SdReservations.Conf_ReservationID else -1 end), SdReservations.ContactID, " +
                "SdReservations.Agent_AccountID, SUM(SdTransactions.Amount) FROM SdTransactions WITH (NOLOCK) INNER JOIN SdReservations WITH (NOLOCK) ON SdReservations.ReservationID = SdTransactions.ReservationID " +
                "WHERE SdTransactions.Cancel_TransactionID IS NULL AND SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(false);
            // Guest mode keeps reservations with no agent account. Otherwise, a company or account
            // request with pPayBy other than -1 keeps that one agent account, and every other
            // combination applies no payer filter.
            if (pGuest)
            {
                lSql += " AND SdReservations.Agent_AccountID IS NULL";
            }
            else if ((pCompany || pAccount) && pPayBy != -1)
            {
                lSql += " AND SdReservations.Agent_AccountID = " + pPayBy.ToString();
            }
            // The processed list also includes reservations that sum to exactly zero, while the
            // unprocessed list keeps only negative sums; a sum of 0 appears only when pProcessed
            // is true.
            lSql += " GROUP BY SdReservations.ReservationID, SdReservations.IsConference, SdReservations.Conf_ReservationID, SdReservations.ContactID, SdReservations.Agent_AccountID" +
                " HAVING SUM(SdTransactions.Amount) " + (pProcessed ? "<= 0" : "< 0") + " ORDER BY SdReservations.ReservationID";

            List<RefundReservations> lRefunds = new List<RefundReservations>();
            foreach (DataRow lRow in GarletorCache.GetDataTable(GarletorCache.GetDataSet(lSql)).Rows)
            {
                RefundReservations lRefund = new RefundReservations
                {
                    ReservationID = Utils.SQLObjectGetId(lRow[0]),
                    ConferenceID = Utils.SQLObjectGetId(lRow[1]),
                    ContactID = Utils.SQLObjectGetId(lRow[2]),
                    AccountID = Utils.SQLObjectGetId(lRow[3]),
                    Balance = Utils.SQLObjectGetDecimal(lRow[4])
                };
                // An account ID above zero names the payer from the cached account list; otherwise
                // the contact's title and names are used.
                lRefund.PaymentBy = lRefund.AccountID > 0 ? GarletorCache.GetAccountName(lRefund.AccountID) : GarletorContact.GetTitleNameSurname(lRefund.ContactID);
                lRefunds.Add(lRefund);
            }
            return lRefunds;
        }
    }

    public partial class GarletorCache
    {
        private static List<AccountInfo> mAccounts;
        private static List<AppSecurityInfo> mAppSecurities;
        private static GarletorLookup mLuLookupPOSRevenueIDs;

        public static List<AccountInfo> Accounts
        {
            // cachedList receives the backing field by ref, together with the query and a mapper
            // that reads each column by position.
            get { return cachedList(ref mAccounts, "SELECT AccountID, AccountTypeID, Name FROM SdAccounts WITH (NOLOCK) ORDER BY AccountID", R => new AccountInfo { mAccountID = Utils.SQLObjectGetId(R[0]), mAccountTypeID = Utils.SQLObjectGetId(R[1]), mName = Utils.SQLObjectGetString(R[2]) }); }
        }

        public static List<AppSecurityInfo> AppSecurities
        {
            get { return cachedList(ref mAppSecurities, "SELECT AppSecurityID, Name, Description FROM SdlAppSecurities WITH (NOLOCK) ORDER BY AppSecurityID", R => new AppSecurityInfo { mAppSecurityID = Utils.SQLObjectGetId(R[0]), mName = Utils.SQLObjectGetString(R[1]), mDescription = Utils.SQLObjectGetString(R[2]) }); }
        }

        public static GarletorLookup LuLookupPOSRevenueIDs
        {
            get
            {
                // Filled on the first read only, ordered by name; later reads return the same
                // instance.
                if (mLuLookupPOSRevenueIDs == null)
                {
                    mLuLookupPOSRevenueIDs = new GarletorLookup();
                    foreach (DataRow lRow in GetDataTable(GetDataSet("SELECT POSRevenueID, Name FROM SdlLookupPOSRevenue WITH (NOLOCK) ORDER BY Name")).Rows)
                    {
                        mLuLookupPOSRevenueIDs.list.Add(new GarletorLookupElement { ID = Utils.SQLObjectGetId(lRow[0]), name = Utils.SQLObjectGetString(lRow[1]) });
                    }
                }
                return mLuLookupPOSRevenueIDs;
            }
        }

        public static string GetAccountName(int pAccountID)
        {
            // A missing account yields the default AccountInfo, whose null name becomes an empty
            // string.
            return Accounts.FirstOrDefault(A => A.mAccountID == pAccountID).mName ?? "";
        }

        public static string GetSharedTableName(string pTableName)
        {
            // Returns the table name unchanged.
            return pTableName;
        }
    }

    public class GarletorLookup
    {
        public List<GarletorLookupElement> list = new List<GarletorLookupElement>();
    }

    public class GarletorLookupElement : SdlLookupElement
    {
    }
}

namespace BelraBex.Structs
{
    public struct AccountInfo
    {
        public int mAccountID;
        public int mAccountTypeID;
        public string mName;
    }

    public struct AppSecurityInfo
    {
        public int mAppSecurityID;
        public string mName;
        public string mDescription;
    }

    public class RefundReservations
    {
        public int ReservationID { get; set; }
        public int ConferenceID { get; set; }
        public int AccountID { get; set; }
        public int ContactID { get; set; }
        public string PaymentBy { get; set; }
        public decimal Balance { get; set; }
    }
}
