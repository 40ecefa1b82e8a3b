/*
 * Produces a one-section report that lists every application security held in the cache and marks
 * whether the employee has it. GetEmployeeReport builds the titled report and its four column
 * headings, then takes the rows from getReportData. getReportData walks the cached securities and
 * checks each ID against pSecurities. Both steps use the same builder kept in mBuilder, and the
 * rows come out in the cache's order.
 */
using System;
using System.Collections.Generic;

using SBase;


namespace TorteBex.Other
{
    public class EmployeeSettingsReport
    {
        /// <summary>
        /// Created once per instance and shared by both methods to make the section, columns, rows
        /// and cells.
        /// </summary>
        private ReportBuilder mBuilder;

        public EmployeeSettingsReport()
        {
            mBuilder = new ReportBuilder();
        }

        public Report GetEmployeeReport(int pUserID, List<int> pSecurities)
        {
            List<string> lReportTitles = new List<string>();
            // The single title line carries the employee's display name, looked up from the cache
            // by pUserID.
            lReportTitles.Add("Security settings for employee : " +  BelraBex.GarletorCache.UserDisplayName(pUserID));

            Report lReport = new Report("Employee Security", new List<string>(), lReportTitles, DateTime.Now, DateTime.Now, false);

            Report.Section lHeaderSection = mBuilder.NewSection();
            lHeaderSection.Columns.Add(mBuilder.NewColumn("Allow", true, false, "", "", 0, 0, 0, 0, ReportBuilder.HorizontalAlignment.left));
            lHeaderSection.Columns.Add(mBuilder.NewColumn("S-ID", true, false, "", "", 0, 0, 0, 0, ReportBuilder.HorizontalAlignment.left));
            lHeaderSection.Columns.Add(mBuilder.NewColumn("Name", true, false, "", "", 0, 0, 0, 0, ReportBuilder.HorizontalAlignment.left));
            lHeaderSection.Columns.Add(mBuilder.NewColumn("Description", true, false, "", "", 0, 0, 0, 0, ReportBuilder.HorizontalAlignment.left));
            // Each row's four cells are added in the same order as these headings: Allow, S-ID,
            // Name, Description.
            lHeaderSection.Rows.AddRange(getReportData(pUserID, pSecurities));
            lReport.AddSection(lHeaderSection);
            
            return lReport;
        }

        private List<Report.Row> getReportData(int pUserID, List<int> pSecurities)
        {
            string lGrant = "";
            List<Report.Row> lReportRows = new List<Report.Row>();

            // There is one row per cached security, granted or not, so the report lists all of
            // them; pSecurities must not be null.
            foreach(BelraBex.Structs.AppSecurityInfo Info in BelraBex.GarletorCache.AppSecurities)
            {
                Report.Row lRow = mBuilder.NewRow(-1, Report.EntityTypeEnum.None, false, false, "", "", 0, 30);
                
                // Find returns the matching ID, or 0 when none matches, so the test is true only
                // for a listed ID above zero. With pSecurities holding 3 and 5, security 5 gives 5
                // > 0 and Yes, while security 4 gives 0 and No.
                if (pSecurities.Find(delegate(int S){ return S == Info.mAppSecurityID; }) > 0)
                    lGrant = "Yes";
                else lGrant = "No";

                lRow.Cells.Add(mBuilder.NewCell(lGrant, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left, "General"));
                lRow.Cells.Add(mBuilder.NewCell(Info.mAppSecurityID.ToString(), -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left, "General"));
                lRow.Cells.Add(mBuilder.NewCell(Info.mName.ToString(), -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left, "General"));
                lRow.Cells.Add(mBuilder.NewCell(Info.mDescription.ToString(), -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left, "General"));

                lReportRows.Add(lRow);
            }

            return lReportRows;
            
        }
      

    }
}
