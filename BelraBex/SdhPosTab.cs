/*
 * Loads point-of-sale tab data from the database: a tab's header, its cover count, its return
 * details and its delivery record. Helpers here also format a table name, total levy lines and
 * update an invoice's print count. Each read builds SQL for one ID, goes through
 * GarletorCache.GetDataSet and uses only the first row returned.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SBase;

namespace BelraBex
{
    // TableTypeID 2 is a sale, 3 a take-out, 4 a delivery
    public class SdhPosTab
    {
        public int PosTabID { get; set; }
        public string Name { get; set; }
        public int Covers { get; set; }
        public int TableTypeID { get; set; }
        public int ContactID { get; set; }
        public int DocketPrintCount { get; set; }
        public DateTime DateCreated { get; set; }
        public int OnlineOrderID { get; set; }
        public string BuyerRegName { get; set; }
        public string BuyerTPIN { get; set; }
        public string BuyerLPONumber { get; set; }
        public string BuyerTaxAccName { get; set; }
        public string BuyerAddress { get; set; }
        public int CNOrigPosTabID { get; set; }

        /// <summary>
        /// Returns false and leaves the properties unchanged when no tab has this ID; otherwise
        /// every property is set from the first row.
        /// </summary>
        public bool Load(int pPosTabID)
        {
            DataTable lTable = GarletorCache.GetDataTable(GarletorCache.GetDataSet("SELECT PosTabID, Name, Covers, TableTypeID, ContactID, DocketPrintCount, DateCreated, OnlineOrderID, BuyerRegName, BuyerTPIN, " +
                "BuyerLPONumber, BuyerTaxAccName, BuyerAddress, CNOrigPosTabID FROM SdPosTabs WITH (NOLOCK) WHERE PosTabID=" + pPosTabID.ToString()));
            if (lTable.Rows.Count == 0)
            {
                return false;
            }
            DataRow lRow = lTable.Rows[0];
            PosTabID = Utils.SQLObjectGetId(lRow[0]);
            Name = Utils.SQLObjectGetString(lRow[1]);
            Covers = Utils.SQLObjectGetId(lRow[2]);
            TableTypeID = Utils.SQLObjectGetId(lRow[3]);
            ContactID = Utils.SQLObjectGetId(lRow[4]);
            DocketPrintCount = Utils.SQLObjectGetId(lRow[5]);
            DateCreated = Utils.SQLObjectGetDateTime(lRow[6]);
            OnlineOrderID = Utils.SQLObjectGetId(lRow[7]);
            BuyerRegName = Utils.SQLObjectGetString(lRow[8]);
            BuyerTPIN = Utils.SQLObjectGetString(lRow[9]);
            BuyerLPONumber = Utils.SQLObjectGetString(lRow[10]);
            BuyerTaxAccName = Utils.SQLObjectGetString(lRow[11]);
            BuyerAddress = Utils.SQLObjectGetString(lRow[12]);
            CNOrigPosTabID = Utils.SQLObjectGetId(lRow[13]);
            return true;
        }

        public static int GetPOSCovers(int pPosTabID)
        {
            DataTable lTable = GarletorCache.GetDataTable(GarletorCache.GetDataSet("SELECT Covers FROM SdPosTabs WITH (NOLOCK) WHERE PosTabID=" + pPosTabID.ToString()));
            // Gives 0 when the tab is not found.
            return lTable.Rows.Count > 0 ? Utils.SQLObjectGetId(lTable.Rows[0][0]) : 0;
        }

        public static string GetPOSTableName(string pTableName)
        {
            // Null becomes empty and spaces are trimmed, and a purely numeric name is prefixed. So
            // " 12 " gives Table 12, -5 gives Table -5, and Bar stays Bar.
            string lName = (pTableName ?? "").Trim();
            int lNumber;
            return int.TryParse(lName, out lNumber) ? "Table " + lName : lName;
        }

        public static void SummariseLevyTrans(List<SdhTransaction> pTrans, ref List<SdhTransaction> pLevyTrans)
        {
            // Only lines with a positive LevyID count, and each distinct levy appends one summary
            // line to pLevyTrans. That list must not be null and keeps what it already held. For
            // example, amounts 10 and 5 for levy 3 and 2 for levy 4 add levy 3 with 15 and levy 4
            // with 2, each taking the comment of the first line in its group.
            foreach (var lLevy in pTrans.Where(T => T.LevyID > 0).GroupBy(T => T.LevyID))
            {
                pLevyTrans.Add(new SdhTransaction { LevyID = lLevy.Key, Comments = lLevy.First().Comments, Amount = lLevy.Sum(T => T.Amount) });
            }
        }

        public static void GetPosReturnDetails(int pPosTabID, out string pOrigInvCode, out string pOrigInvNumber, out string pReason)
        {
            DataTable lTable = GarletorCache.GetDataTable(GarletorCache.GetDataSet("SELECT OrigInvCode, OrigInvNumber, Reason FROM SdPosReturns WITH (NOLOCK) WHERE PosTabID=" + pPosTabID.ToString()));
            // With no return row, all three out values are empty strings rather than null.
            DataRow lRow = lTable.Rows.Count > 0 ? lTable.Rows[0] : null;
            pOrigInvCode = lRow == null ? "" : Utils.SQLObjectGetString(lRow[0]);
            pOrigInvNumber = lRow == null ? "" : Utils.SQLObjectGetString(lRow[1]);
            pReason = lRow == null ? "" : Utils.SQLObjectGetString(lRow[2]);
        }
    }

    public class PosDelivery
    {
        public int ContactID { get; set; }
        public string SpecialRequirements { get; set; }

        public static PosDelivery Load(int pPosTabID, int pContactID)
        {
            // A contact ID of zero or less drops the contact filter, so the first delivery row of
            // the tab is used. No matching row gives null.
            DataTable lTable = GarletorCache.GetDataTable(GarletorCache.GetDataSet("SELECT ContactID, SpecialRequirements FROM SdPosDeliveries WITH (NOLOCK) WHERE PosTabID=" + pPosTabID.ToString() +
                (pContactID > 0 ? " AND ContactID=" + pContactID.ToString() : "")));
            if (lTable.Rows.Count == 0)
            {
                return null;
            }
            return new PosDelivery { ContactID = Utils.SQLObjectGetId(lTable.Rows[0][0]), SpecialRequirements = Utils.SQLObjectGetString(lTable.Rows[0][1]) };
        }
    }

    public class OnlineOrder
    {
        /// <summary>
        /// Aliases share values: COD equals CardOnDelivery (2), CashCOD equals CashOnDelivery (3)
        /// and POC equals CashOnCollection (4), so comparisons cannot tell them apart.
        /// </summary>
        public enum OnlineOrderPaymentOption
        {
            OnlinePayment = 1,
            CardOnDelivery = 2,
            COD = CardOnDelivery,
            CashOnDelivery = 3,
            CashCOD = CashOnDelivery,
            CashOnCollection = 4,
            POC = CashOnCollection
        }
    }

    public static class SdhInvoice
    {
        public static bool UpdatePrintCount(int pInvoiceID, bool pResetCount = false)
        {
            // IDs of zero or less return false without touching the database.
            if (pInvoiceID <= 0)
            {
                return false;
            }
            // ISNULL treats a missing count as 0, so the first print stores 1, while a reset
            // stores 0. True means at least one invoice row was updated.
            return GarletorCache.ExecuteNonQuery("UPDATE SdInvoices SET PrintCount=" + (pResetCount ? "0" : "(ISNULL(PrintCount, 0) + 1)") + " WHERE InvoiceID=" + pInvoiceID.ToString()) > 0;
        }
    }
}
