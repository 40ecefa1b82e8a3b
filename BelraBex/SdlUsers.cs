/*
 * Static helpers for users, the activity log, expense types, the alternative currency and payment
 * QR codes. Each builds its SQL text by concatenation and runs it through GarletorCache. Numeric
 * arguments go into the SQL as digits, and the one free-text value has its quotes doubled. Lookups
 * return an empty string when no row is found, and the QR helper returns a bitmap that the caller
 * owns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using BelraBex.Enums;
using QRCoder;
using SBase;

namespace BelraBex
{
    public static class SdlUsers
    {
        public static string getUserFirstLastName(int pUserID)
        {
            return GarletorCache.UserDisplayName(pUserID);
        }
    }

    public static class SdlActivityLog
    {
        public static bool AddActivity(string pDescription, ActivityCategory pCategory, int pReferenceID, int pUserID)
        {
            // Doubling single quotes turns a description like it's into 'it''s' inside the
            // literal, and a null pDescription throws at Replace. The method returns true when at
            // least one row was inserted. DateCreated comes from the database server's clock.
            return GarletorCache.ExecuteNonQuery("INSERT INTO SdActivityLog (Description, ActivityCategoryID, ReferenceID, UserID, DateCreated) VALUES ('" + pDescription.Replace("'", "''") + "', " +
                ((int)pCategory).ToString() + ", " + pReferenceID.ToString() + ", " + pUserID.ToString() + ", GETDATE())") > 0;
        }
    }

    public static class SdlExpenseTypes
    {
        public static string GetExpenseTypeName(int pExpenseTypeID)
        {
            // NOLOCK reads without waiting on other writers' locks, so an uncommitted name can
            // appear. An unknown ID gives an empty string.
            DataTable lTable = GarletorCache.GetDataTable(GarletorCache.GetDataSet("SELECT Name FROM SdlExpenseTypes WITH (NOLOCK) WHERE ExpenseTypeID=" + pExpenseTypeID.ToString()));
            return lTable.Rows.Count > 0 ? Utils.SQLObjectGetString(lTable.Rows[0][0]) : "";
        }
    }

    public static class SdhCurrencies
    {
        public static string GetAltCurr(decimal pAmount, bool pWithSymbol)
        {
            // There is no ORDER BY, so if several currencies are flagged as alternative, the row
            // the database returns first is used.
            DataTable lTable = GarletorCache.GetDataTable(GarletorCache.GetDataSet("SELECT Symbol, ExchangeRate FROM SdlCurrencies WITH (NOLOCK) WHERE IsAlternative=1"));
            if (lTable.Rows.Count == 0)
            {
                return "";
            }
            // The amount is multiplied by the stored rate and formatted to two decimals in the
            // current culture, so 200 at rate 0.05 gives "10.00". With pWithSymbol, the symbol and
            // a space go in front.
            string lAmount = (pAmount * Utils.SQLObjectGetDecimal(lTable.Rows[0][1])).ToString("0.00");
            return pWithSymbol ? Utils.SQLObjectGetString(lTable.Rows[0][0]) + " " + lAmount : lAmount;
        }
    }

    public static class SdlImage
    {
        public static Image GetZapperQRCode(List<SdhTransaction> pTrans, decimal pAmount, long pSiteID)
        {
            // The payload is site, tab and amount joined by bars, with the tab taken from the
            // first transaction only, or 0 for an empty list. For example, site 12, tab 345 and
            // 99.5 give "12|345|99.50".
            string lPayload = pSiteID.ToString() + "|" + (pTrans.Count > 0 ? pTrans[0].PosTabID : 0).ToString() + "|" + pAmount.ToString("0.00");
            using (QRCodeGenerator lGenerator = new QRCodeGenerator())
            using (QRCodeData lData = lGenerator.CreateQrCode(lPayload, QRCodeGenerator.ECCLevel.M))
            using (QRCode lCode = new QRCode(lData))
            {
                // GetGraphic(4) draws each QR module as 4 by 4 pixels. The bitmap outlives the
                // disposed generator, data and code objects, and the caller must dispose it.
                return lCode.GetGraphic(4);
            }
        }
    }
}
