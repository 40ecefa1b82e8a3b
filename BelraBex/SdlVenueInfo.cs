/*
 * Reads one venue's settings from SdVenues into an SdlVenueInfo, mapping columns by position, and
 * hands the filled object to loadAccounting, whose result Load returns. SdlPaymentType is a plain
 * holder of a payment type's ID, name and active flag.
 */
using System.Data;
using SBase;

namespace BelraBex
{
    public partial class SdlVenueInfo
    {
        public int VenueID { get; set; }
        public string Name { get; set; }
        public string CompanyRegNumber { get; set; }
        public string VATRegNo { get; set; }
        public string TelBusiness { get; set; }
        public string TelFax { get; set; }
        public string EmailManager { get; set; }
        public string WebSite { get; set; }
        public string InvoiceHeader { get; set; }
        public bool ActivateForeignCurrency { get; set; }
        public string CurrencySymbol { get; set; }
        public int DefaultTaxID { get; set; }

        public static SdlVenueInfo Load(int pVenueID)
        {
            // The column order of this SELECT must match the indexes 0 to 11 read below, so adding
            // or moving a column shifts every later index.
            DataTable lTable = GarletorCache.GetDataTable(GarletorCache.GetDataSet("SELECT VenueID, Name, CompanyRegNumber, VATRegNo, TelBusiness, TelFax, EmailManager, WebSite, InvoiceHeader, ActivateForeignCurrency, CurrencySymbol, DefaultTaxID FROM SdVenues WITH (NOLOCK) WHERE VenueID=" + pVenueID.ToString()));
            if (lTable.Rows.Count == 0)
            {
                // An unknown venue ID gives callers null, not an empty object.
                return null;
            }
            DataRow lRow = lTable.Rows[0];
            return loadAccounting(new SdlVenueInfo
            {
                VenueID = Utils.SQLObjectGetId(lRow[0]),
                Name = Utils.SQLObjectGetString(lRow[1]),
                CompanyRegNumber = Utils.SQLObjectGetString(lRow[2]),
                VATRegNo = Utils.SQLObjectGetString(lRow[3]),
                TelBusiness = lRow[4] as string,
                TelFax = lRow[5] as string,
                EmailManager = lRow[6] as string,
                WebSite = lRow[7] as string,
                InvoiceHeader = Utils.SQLObjectGetString(lRow[8]),
                ActivateForeignCurrency = GarletorCache.SQLObjectGetBoolean(lRow[9]),
                CurrencySymbol = Utils.SQLObjectGetString(lRow[10]),
                DefaultTaxID = Utils.SQLObjectGetId(lRow[11])
            });
        }
    }

    public class SdlPaymentType
    {
        public int PaymentTypeID { get; set; }
        public string Name { get; set; }
        public bool IsActive { get; set; }
    }
}
