/*
 * Maps rows of the SdTransactions table to SdhTransaction objects and updates POS flags on those
 * rows. One column list, mColumns, is shared by the single-row Load and the multi-row
 * LoadTransactions, and fill reads each row by position in that list. The static helpers mark a
 * tab's lines as printed or plated and read a line's double flag.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using SBase;

namespace BelraBex
{
    // payments are negative, payouts (payment type 20) positive
    public partial class SdhTransaction
    {
        /// <summary>
        /// fill reads these columns by index 0 to 24, so their order here must match it. A new
        /// column belongs at the end, with a matching read added in fill.
        /// </summary>
        private const string mColumns = "TransactionID, CategoryID, PosTabID, InvoiceID, ProductID, PackageID, ExpenseTypeID, PaymentTypeID, LevyID, LevySource_TransactionID, " +
            "Modifier_TransactionID, Quantity, UnitPrice, Amount, Tax1, CashChangeAmount, Comments, POSComment, ProcessMessage, RecipeExclusions, DateCreated, IsPOSDouble, TaxLabel, PayoutReason, Tax1Perc";

        public SdhTransaction()
        {
            // Comments, POSComment and ProcessMessage start empty and the exclusion list starts
            // empty, so a transaction that was never loaded has none of these null.
            Comments = "";
            POSComment = "";
            ProcessMessage = "";
            RecipeExclusions = new List<int>();
        }

        public int TransactionID { get; set; }
        public int CategoryID { get; set; }
        public int PosTabID { get; set; }
        public int InvoiceID { get; set; }
        public int ProductID { get; set; }
        public int PackageID { get; set; }
        public int ExpenseTypeID { get; set; }
        public int PaymentTypeID { get; set; }
        public int LevyID { get; set; }
        public int LevySource_TransactionID { get; set; }
        public int Modifier_TransactionID { get; set; }
        public int Quantity { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal Amount { get; set; }
        public decimal Tax1 { get; set; }
        public decimal CashChangeAmount { get; set; }
        public string Comments { get; set; }
        public string POSComment { get; set; }
        public string ProcessMessage { get; set; }
        public List<int> RecipeExclusions { get; set; }
        public DateTime DateCreated { get; set; }
        public bool IsPOSDouble { get; set; }
        public string TaxLabel { get; set; }
        public string PayoutReason { get; set; }

        public bool Load(int pTransactionID)
        {
            DataTable lTable = GarletorCache.GetDataTable(GarletorCache.GetDataSet("SELECT " + mColumns + " FROM SdTransactions WITH (NOLOCK) WHERE TransactionID=" + pTransactionID.ToString()));
            if (lTable.Rows.Count == 0)
            {
                // No row leaves this object unchanged.
                return false;
            }
            fill(lTable.Rows[0]);
            return true;
        }

        public List<SdhTransaction> LoadTransactions(string pFromSuffix, int pMaxRows, IDatabase pDatabase)
        {
            // pFromSuffix is appended right after the table name, so it must begin with a space,
            // as in " WHERE PosTabID=5". A pMaxRows above zero adds TOP, so 10 gives SELECT TOP 10
            // followed by the columns.
            string lSql = "SELECT " + (pMaxRows > 0 ? "TOP " + pMaxRows.ToString() + " " : "") + mColumns + " FROM SdTransactions" + pFromSuffix;
            return GarletorCache.GetDataTable(GarletorCache.GetDataSet(lSql)).Rows.Cast<DataRow>().Select(R => { SdhTransaction lTran = new SdhTransaction(); lTran.fill(R); return lTran; }).ToList();
        }

        private void fill(DataRow pRow)
        {
            TransactionID = Utils.SQLObjectGetId(pRow[0]);
            CategoryID = Utils.SQLObjectGetId(pRow[1]);
            PosTabID = Utils.SQLObjectGetId(pRow[2]);
            InvoiceID = Utils.SQLObjectGetId(pRow[3]);
            ProductID = Utils.SQLObjectGetId(pRow[4]);
            PackageID = Utils.SQLObjectGetId(pRow[5]);
            ExpenseTypeID = Utils.SQLObjectGetId(pRow[6]);
            PaymentTypeID = Utils.SQLObjectGetId(pRow[7]);
            LevyID = Utils.SQLObjectGetId(pRow[8]);
            LevySource_TransactionID = Utils.SQLObjectGetId(pRow[9]);
            Modifier_TransactionID = Utils.SQLObjectGetId(pRow[10]);
            Quantity = Utils.SQLObjectGetId(pRow[11]);
            UnitPrice = Utils.SQLObjectGetDecimal(pRow[12]);
            Amount = Utils.SQLObjectGetDecimal(pRow[13]);
            Tax1 = Utils.SQLObjectGetDecimal(pRow[14]);
            CashChangeAmount = Utils.SQLObjectGetDecimal(pRow[15]);
            Comments = Utils.SQLObjectGetString(pRow[16]);
            POSComment = Utils.SQLObjectGetString(pRow[17]);
            ProcessMessage = Utils.SQLObjectGetString(pRow[18]);
            // The stored text is a comma list of IDs: "3, 7,,9" gives 3, 7 and 9, with empty
            // entries dropped and spaces trimmed. An entry that is not a number makes
            // Convert.ToInt32 throw.
            RecipeExclusions = Utils.SQLObjectGetString(pRow[19]).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(S => Convert.ToInt32(S.Trim())).ToList();
            DateCreated = Utils.SQLObjectGetDateTime(pRow[20]);
            IsPOSDouble = GarletorCache.SQLObjectGetBoolean(pRow[21]);
            TaxLabel = Utils.SQLObjectGetString(pRow[22]);
            PayoutReason = Utils.SQLObjectGetString(pRow[23]);
            Tax1Perc = Utils.SQLGetDouble(pRow[24]);
        }

        public static bool UpdatePOSPrinted(int pPosTabID, bool pIsVoid)
        {
            // Marks the tab's not-yet-printed lines whose void flag matches pIsVoid, with null
            // flags counting as 0. Already printed lines are skipped, so a second call with
            // nothing new returns false.
            return GarletorCache.ExecuteNonQuery("UPDATE SdTransactions SET POSPrinted=" + DatabaseHandler.SQLBoolean(true) + " WHERE PosTabID=" + pPosTabID.ToString() +
                " AND ISNULL(POSPrinted, 0)=" + DatabaseHandler.SQLBoolean(false) + " AND ISNULL(IsVoid, 0)=" + DatabaseHandler.SQLBoolean(pIsVoid)) > 0;
        }

        public static bool updatePOSPlated(int pPosTabID, List<SdhTransaction> pTransToPlate)
        {
            // A null or empty list returns false without a database call.
            if (pTransToPlate == null || pTransToPlate.Count == 0)
            {
                return false;
            }
            // The IN list is built from the transaction IDs, as in IN (5,8), and the tab ID must
            // match as well. True means at least one row changed.
            return GarletorCache.ExecuteNonQuery("UPDATE SdTransactions SET POSPlated=" + DatabaseHandler.SQLBoolean(true) + " WHERE PosTabID=" + pPosTabID.ToString() +
                " AND TransactionID IN (" + string.Join(",", pTransToPlate.Select(T => T.TransactionID.ToString())) + ")") > 0;
        }

        public static bool IsTransPOSDouble(int pTransactionID)
        {
            DataTable lTable = GarletorCache.GetDataTable(GarletorCache.GetDataSet("SELECT IsPOSDouble FROM SdTransactions WITH (NOLOCK) WHERE TransactionID=" + pTransactionID.ToString()));
            // False when the transaction is not found or its flag is null.
            return lTable.Rows.Count > 0 && GarletorCache.SQLObjectGetBoolean(lTable.Rows[0][0]);
        }
    }
}
