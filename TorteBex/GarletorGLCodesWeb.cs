using System.Collections.Generic;

namespace TorteBex
{
    /// <summary>
    /// Holds the rows that ExportGLCodes writes to the spreadsheet, one line per row, in list
    /// order.
    /// </summary>
    public class GarletorGLCodesWeb
    {
        public class Row
        {
            public string Name { get; set; }
            public int PosRevenueID { get; set; }
            public string GLAccount { get; set; }
            public string GLAccountDescription { get; set; }
            public string GLType { get; set; }
        }

        /// <summary>
        /// Starts empty, so an export with no rows writes only the header line.
        /// </summary>
        public List<Row> TableData { get; set; } = new List<Row>();
    }
}
