/*
 * Loads a contact's name, phone and home address by ID and formats the address as one
 * comma-separated line, looking up the country name through GarletorCache.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SBase;

namespace BelraBex
{
    public partial class SdlContact
    {
        public int ContactID { get; set; }
        public int TitleID { get; set; }
        public string Firstname { get; set; }
        public string Lastname { get; set; }
        public string TelNumberCell { get; set; }
        public string AddressHomeAddress { get; set; }
        public string AddressHomeCity { get; set; }
        public string AddressHomeProv { get; set; }
        public string AddressHomeCode { get; set; }
        public int AddressHomeCntryID { get; set; }

        public static SdlContact getContact(int pContactID)
        {
            DataTable lTable = GarletorCache.GetDataTable(GarletorCache.GetDataSet("SELECT ContactID, TitleID, Firstname, Lastname, TelNumberCell, AddressHomeAddress, AddressHomeCity, AddressHomeProv, AddressHomeCode, " +
                "AddressHomeCntryID FROM SdContacts WITH (NOLOCK) WHERE ContactID=" + pContactID.ToString()));
            if (lTable.Rows.Count == 0)
            {
                // An unknown contact ID gives null.
                return null;
            }
            DataRow lRow = lTable.Rows[0];
            return new SdlContact
            {
                ContactID = Utils.SQLObjectGetId(lRow[0]),
                TitleID = Utils.SQLObjectGetId(lRow[1]),
                Firstname = Utils.SQLObjectGetString(lRow[2]),
                Lastname = Utils.SQLObjectGetString(lRow[3]),
                TelNumberCell = Utils.SQLObjectGetString(lRow[4]),
                AddressHomeAddress = Utils.SQLObjectGetString(lRow[5]),
                AddressHomeCity = Utils.SQLObjectGetString(lRow[6]),
                AddressHomeProv = Utils.SQLObjectGetString(lRow[7]),
                AddressHomeCode = Utils.SQLObjectGetString(lRow[8]),
                AddressHomeCntryID = Utils.SQLObjectGetId(lRow[9])
            };
        }

        public string GetFullHomeAddress()
        {
            // Parts go in the order address, city, province, country, postal code. The country is
            // queried only for an ID above zero, and afresh each time this method runs.
            List<string> lParts = new List<string> { AddressHomeAddress, AddressHomeCity, AddressHomeProv, AddressHomeCntryID > 0 ? GarletorCache.GetCountryString(AddressHomeCntryID) : "", AddressHomeCode };
            // Null or empty parts are dropped before trimming. For example, 1 Main St, Town, an
            // empty province, country 0 and 1234 give "1 Main St, Town, 1234".
            return string.Join(", ", lParts.Where(P => !string.IsNullOrEmpty(P)).Select(P => P.Trim()));
        }
    }
}
