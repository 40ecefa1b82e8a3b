/*
 * Builds cash-up figures from the transaction and cash-up tables for display. Cashup supplies two
 * SQL pieces that its own loaders and CashupPayments splice into their queries. The first is a
 * filter fragment matching either one cash-up or every cash-up grouped under a consolidated
 * number. The second is a posted-flag column expression, which CashupManagement also reuses. Each
 * loader runs its query through GarletorCache, reads the columns by position with the Utils
 * converters and returns plain model objects, keeping nothing between calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using BelraBex.Structs;
using SBase;

namespace BelraBex
{
    public class Cashup
    {
        /// <summary>
        /// Top of the nested shape the cash-up loader returns: the content model holds drop-down
        /// items, which hold a sales list and a posted-sales list of items.
        /// </summary>
        public class CashUpContentModel
        {
            public CashUpDropDownItems DropDownItems { get; set; }
        }

        public class CashUpDropDownItems
        {
            public CashUpItems Sales { get; set; }
            public CashUpItems PostedSales { get; set; }
        }

        public class CashUpItems
        {
            public List<CashUpItem> Item { get; set; }
        }

        public class CashUpItem
        {
            /// <summary>
            /// Set to 'Levies' for levy rows; otherwise it is the joined category name, or empty
            /// when the transaction has no category.
            /// </summary>
            public string Category { get; set; }
            public decimal Amount { get; set; }
        }

        /// <summary>
        /// Returns a WHERE fragment that begins with the bare column name, so callers can put an
        /// alias such as 'T.' in front of it. Consolidated mode matches every cash-up listed under
        /// the consolidated number in SxConsCashup; otherwise it matches one number, e.g. (12,
        /// false) gives 'CashUpNumber=12'.
        /// </summary>
        internal static string CashUpFilter(int pCashupNumber, bool pConsolidated)
        {
            return pConsolidated ? "CashUpNumber IN (SELECT CashUpNumber FROM SxConsCashup WITH (NOLOCK) WHERE ConsCashUpNumber=" + pCashupNumber.ToString() + ")" : "CashUpNumber=" + pCashupNumber.ToString();
        }

        /// <summary>
        /// Yields 1 when the transaction is linked to an account or a reservation, and 0 otherwise;
        /// readers treat the value 1 as posted.
        /// </summary>
        internal const string mPostedColumn = "(CASE WHEN AccountID IS NOT NULL OR ReservationID IS NOT NULL THEN 1 ELSE 0 END)";

        /// <summary>
        /// MAX gives the latest date among the matched cash-ups, which matters in consolidated mode
        /// where several can match. As an aggregate without GROUP BY it returns one row even when
        /// nothing matches, so Rows[0] exists and then holds a database null.
        /// </summary>
        public static DateTime GetCashUpDate(int pCashupNumber, bool pConsolidated)
        {
            DataTable lTable = GarletorCache.GetDataTable(GarletorCache.GetDataSet("SELECT MAX(CashUpDate) FROM SXCashUps WITH (NOLOCK) WHERE " + CashUpFilter(pCashupNumber, pConsolidated)));
            return Utils.SQLObjectGetDateTime(lTable.Rows[0][0]);
        }

        /// <summary>
        /// Returns one user's sale lines for a cash-up, with posted lines also copied into
        /// PostedSales. The query keeps product rows other than product 2 (the product the per-user
        /// cash-up counts as a gratuity), package rows and levy rows, in transaction order.
        /// </summary>
        public static CashUpContentModel LoadCashUpTransNew(int pUserID, int pCashupNumberID, bool pConsolidated)
        {
            List<CashUpItem> lSales = new List<CashUpItem>();
            List<CashUpItem> lPosted = new List<CashUpItem>();
            string lSql = "SELECT (CASE WHEN T.LevyID > 0 THEN 'Levies' ELSE ISNULL(C.Name, '') END), T.Amount, " + mPostedColumn + " FROM SdTransactions T WITH (NOLOCK) " +
                "LEFT OUTER JOIN SdlCategories C WITH (NOLOCK) ON C.CategoryID=T.CategoryID WHERE T." + CashUpFilter(pCashupNumberID, pConsolidated) + " AND T.UserID=" + pUserID.ToString() +
                " AND (((T.ProductID > 0 AND T.ProductID <> 2) OR T.PackageID > 0 OR T.LevyID > 0)) ORDER BY T.TransactionID";
            foreach (DataRow lRow in GarletorCache.GetDataTable(GarletorCache.GetDataSet(lSql)).Rows)
            {
                // The same item instance goes into both lists, so PostedSales is a subset of Sales
                // sharing references; a change made through one list shows in the other.
                CashUpItem lItem = new CashUpItem { Category = Utils.SQLObjectGetString(lRow[0]), Amount = Utils.SQLObjectGetDecimal(lRow[1]) };
                lSales.Add(lItem);
                if (Utils.SQLObjectGetId(lRow[2]) == 1)
                {
                    lPosted.Add(lItem);
                }
            }
            return new CashUpContentModel { DropDownItems = new CashUpDropDownItems { Sales = new CashUpItems { Item = lSales }, PostedSales = new CashUpItems { Item = lPosted } } };
        }
    }

    public class CashupManagement
    {
        /// <summary>
        /// One entry per cash-up; every money figure is pre-formatted text with two decimals, in
        /// the current culture's number format.
        /// </summary>
        public struct ManagementUsersData
        {
            public int CashupNumberID { get; set; }
            public int UserID { get; set; }
            public string Sales { get; set; }
            public string Expenses { get; set; }
            public string Revenue { get; set; }
            public string Posting { get; set; }
            public string PostedExpenses { get; set; }
            public string Cash { get; set; }
            public string CreditCard { get; set; }
            public string Transfer { get; set; }
            public string OtherTotalPayment { get; set; }
            public string TotalPayments { get; set; }
            public string PostedPayments { get; set; }
            public string Grautities { get; set; }
            public string GratuitiesPosted { get; set; }
            public string Balance { get; set; }
            public string EmployeeCommissions { get; set; }
            public string floatReceived { get; set; }
        }

        // payment types: 1 cash, 2 credit card, 4 transfer, 20 payout; 8, 9 and 17 are not takings; the rest are other payments
        public static List<ManagementUsersData> LoadPerUserCashUp(int pUserID, string pSearch, DateTime pDate, List<int> pUserIDs)
        {
            // Returns one summary per cash-up of the listed users whose date falls on pDate. A
            // null or empty user list returns an empty list without querying, which also keeps the
            // IN list from being empty.
            List<ManagementUsersData> lResult = new List<ManagementUsersData>();
            if (pUserIDs == null || pUserIDs.Count == 0)
            {
                return lResult;
            }
            string lSql = "SELECT CashUpNumber, UserID, CashUpDate, FloatReceived, EmployeeCommissions FROM SXCashUps WITH (NOLOCK) WHERE UserID IN (" + string.Join(",", pUserIDs) + ") ORDER BY CashUpNumber";
            foreach (DataRow lCashUp in GarletorCache.GetDataTable(GarletorCache.GetDataSet(lSql)).Rows)
            {
                // Compares date parts only, so a cash-up at any time of day on pDate qualifies;
                // cash-ups of other days are skipped here rather than in the query.
                if (Utils.SQLObjectGetDateTime(lCashUp[2]).Date != pDate.Date)
                {
                    continue;
                }
                int lCashUpNumber = Utils.SQLObjectGetId(lCashUp[0]);
                decimal lSales = 0, lPosting = 0, lExpenses = 0, lPostedExpenses = 0, lGratuities = 0, lGratuitiesPosted = 0;
                decimal lCash = 0, lCard = 0, lTransfer = 0, lOther = 0, lPostedPayments = 0;
                // Each matching cash-up's transactions are fetched with a separate query and
                // summed into the buckets below.
                string lTransSql = "SELECT ProductID, PackageID, LevyID, ExpenseTypeID, PaymentTypeID, Amount, " + Cashup.mPostedColumn + " FROM SdTransactions WITH (NOLOCK) WHERE CashUpNumber=" + lCashUpNumber.ToString();
                foreach (DataRow lTran in GarletorCache.GetDataTable(GarletorCache.GetDataSet(lTransSql)).Rows)
                {
                    int lProductID = Utils.SQLObjectGetId(lTran[0]);
                    int lExpenseTypeID = Utils.SQLObjectGetId(lTran[3]);
                    int lPaymentTypeID = Utils.SQLObjectGetId(lTran[4]);
                    decimal lAmount = Utils.SQLObjectGetDecimal(lTran[5]);
                    bool lPosted = Utils.SQLObjectGetId(lTran[6]) == 1;
                    // Order matters: this gratuity test runs first, so a product 2 row lands here
                    // and not in sales, even though its product ID is above zero. Rows that match
                    // no branch are ignored.
                    if (lProductID == 2 || lExpenseTypeID == 26)
                    {
                        lGratuities += lAmount;
                        lGratuitiesPosted += lPosted ? lAmount : 0;
                    }
                    else if (lProductID > 0 || Utils.SQLObjectGetId(lTran[1]) > 0 || Utils.SQLObjectGetId(lTran[2]) > 0)
                    {
                        lSales += lAmount;
                        lPosting += lPosted ? lAmount : 0;
                    }
                    else if (lExpenseTypeID > 0)
                    {
                        lExpenses += lAmount;
                        lPostedExpenses += lPosted ? lAmount : 0;
                    }
                    else if (lPaymentTypeID > 0 && !new[] { 8, 9, 17, 20 }.Contains(lPaymentTypeID))
                    {
                        // Payment amounts are negated so that money taken counts up: a cash row of
                        // -150 adds 150 to lCash and, if posted, to lPostedPayments. Types other
                        // than 1, 2 and 4 that pass the exclusion list fall to other.
                        decimal lTaken = -lAmount;
                        if (lPaymentTypeID == 1)
                        {
                            lCash += lTaken;
                        }
                        else if (lPaymentTypeID == 2)
                        {
                            lCard += lTaken;
                        }
                        else if (lPaymentTypeID == 4)
                        {
                            lTransfer += lTaken;
                        }
                        else
                        {
                            lOther += lTaken;
                        }
                        lPostedPayments += lPosted ? lTaken : 0;
                    }
                }
                // Covers the four payment buckets only; gratuities and expenses are kept apart.
                decimal lTotalPayments = lCash + lCard + lTransfer + lOther;
                // Balance is the unposted remainder: unposted sales, expenses and gratuities minus
                // unposted payments. For example, sales of 500 with 200 posted, no expenses or
                // gratuities, and 300 cash taken unposted give 300 - 300 = 0.00. Revenue is sales
                // plus expenses as stored, with no posted split.
                lResult.Add(new ManagementUsersData
                {
                    CashupNumberID = lCashUpNumber,
                    UserID = Utils.SQLObjectGetId(lCashUp[1]),
                    Sales = lSales.ToString("0.00"),
                    Expenses = lExpenses.ToString("0.00"),
                    Revenue = (lSales + lExpenses).ToString("0.00"),
                    Posting = lPosting.ToString("0.00"),
                    PostedExpenses = lPostedExpenses.ToString("0.00"),
                    Cash = lCash.ToString("0.00"),
                    CreditCard = lCard.ToString("0.00"),
                    Transfer = lTransfer.ToString("0.00"),
                    OtherTotalPayment = lOther.ToString("0.00"),
                    TotalPayments = lTotalPayments.ToString("0.00"),
                    PostedPayments = lPostedPayments.ToString("0.00"),
                    Grautities = lGratuities.ToString("0.00"),
                    GratuitiesPosted = lGratuitiesPosted.ToString("0.00"),
                    Balance = ((lSales - lPosting) + (lExpenses - lPostedExpenses) + (lGratuities - lGratuitiesPosted) - (lTotalPayments - lPostedPayments)).ToString("0.00"),
                    EmployeeCommissions = Utils.SQLObjectGetDecimal(lCashUp[4]).ToString("0.00"),
                    floatReceived = Utils.SQLObjectGetDecimal(lCashUp[3]).ToString("0.00")
                });
            }
            return lResult;
        }
    }

    public static class CashupPayments
    {
        public static List<UserCashupPayments> LoadUserCashPayments(int pCashupID, bool pConsolidated)
        {
            // Sums cash-up payments per payment type across every matched cash-up. The name comes
            // from the payment-type table or, when there is no match there, from the payment row's
            // own name. Grouping is by ID and that resolved name, so one type ID yields several
            // rows when unmatched rows carry different names.
            string lSql = "SELECT P.PaymentTypeID, ISNULL(PT.Name, P.Name), SUM(P.Amount) FROM SxCashUpPayments P WITH (NOLOCK) LEFT OUTER JOIN SdlPaymentTypes PT WITH (NOLOCK) ON PT.PaymentTypeID=P.PaymentTypeID " +
                "WHERE P." + Cashup.CashUpFilter(pCashupID, pConsolidated) + " GROUP BY P.PaymentTypeID, ISNULL(PT.Name, P.Name) ORDER BY P.PaymentTypeID";
            return GarletorCache.GetDataTable(GarletorCache.GetDataSet(lSql)).Rows.Cast<DataRow>()
                .Select(R => new UserCashupPayments { PaymentTypeID = Utils.SQLObjectGetId(R[0]), Name = Utils.SQLObjectGetString(R[1]), Amount = Utils.SQLObjectGetDecimal(R[2]) }).ToList();
        }
    }
}
