/*
 * Plain data holders: a purchase order detail line, a transaction display amount, a named and
 * typed query parameter used by DBServer.GetDataSet2, and one row of CRM report data.
 */
using System;
using System.Data;

namespace SdlBase.SemperWCF.Structs
{
    public class PurchaseOrderDetailsStruct
    {
        public int ProductID { get; set; }
        public decimal UnitsOrdered { get; set; }
        public decimal PriceIncl { get; set; }
        public bool ExcludeTax { get; set; }
        public string Remarks { get; set; }
    }

    public struct sTransDispInfo
    {
        public decimal mAmount;
    }

    public class DBParam
    {
        public string Name { get; set; }
        public DbType DBType { get; set; }
        /// <summary>
        /// AddParameter sends a null Value as SQL NULL.
        /// </summary>
        public object Value { get; set; }
    }

    public class CRMReportData
    {
        public string Firstname { get; set; }
        public string Lastname { get; set; }
        public string Email { get; set; }
        public string Bookedby { get; set; }
        public int RoomNights { get; set; }
        /// <summary>
        /// NoOfRes is held as text, unlike the numeric RoomNights.
        /// </summary>
        public string NoOfRes { get; set; }
        public decimal TotalSpent { get; set; }
        public DateTime DateArrival { get; set; }
        public DateTime DateDepart { get; set; }
        public int ContactID { get; set; }
    }
}
