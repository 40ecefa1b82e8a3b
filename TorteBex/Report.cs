using System;
using System.Collections.Generic;

namespace TorteBex
{
    /// <summary>
    /// A report built in code: a title, selection criteria, heading lines, a date range and the
    /// sections in the order they were added.
    /// </summary>
    public class Report
    {
        public enum EntityTypeEnum
        {
            None
        }

        public class Section
        {
            /// <summary>
            /// Cells in each row are matched to Columns by position. Nothing checks that the counts
            /// agree.
            /// </summary>
            public List<Column> Columns { get; } = new List<Column>();
            public List<Row> Rows { get; } = new List<Row>();
        }

        public class Column
        {
            public string Caption { get; set; }
            public bool Visible { get; set; }
            public bool Bold { get; set; }
            public string Format { get; set; }
            public string Tag { get; set; }
            public int Width { get; set; }
            public int FontSize { get; set; }
            public int ColSpan { get; set; }
            public int Indent { get; set; }
            public ReportBuilder.HorizontalAlignment Alignment { get; set; }
        }

        public class Row
        {
            public int EntityID { get; set; }
            public EntityTypeEnum EntityType { get; set; }
            public bool Bold { get; set; }
            public bool Italic { get; set; }
            public string Tag { get; set; }
            public string ToolTip { get; set; }
            public int FontSize { get; set; }
            public int Height { get; set; }
            public List<Cell> Cells { get; } = new List<Cell>();
        }

        public class Cell
        {
            public string Text { get; set; }
            public int EntityID { get; set; }
            public EntityTypeEnum EntityType { get; set; }
            public bool Bold { get; set; }
            public bool Italic { get; set; }
            public string Tag { get; set; }
            public string ToolTip { get; set; }
            public int FontSize { get; set; }
            public int ColSpan { get; set; }
            public ReportBuilder.HorizontalAlignment Alignment { get; set; }
            public string Format { get; set; }
        }

        public string Title { get; private set; }
        public List<string> SelectionCriteria { get; private set; }
        public List<string> Titles { get; private set; }
        public DateTime StartDate { get; private set; }
        public DateTime EndDate { get; private set; }
        public bool Landscape { get; private set; }
        public List<Section> Sections { get; } = new List<Section>();

        /// <summary>
        /// The lists passed in are stored as given, so later changes by the caller show up in the
        /// report.
        /// </summary>
        public Report(string pTitle, List<string> pSelectionCriteria, List<string> pTitles, DateTime pStartDate, DateTime pEndDate, bool pLandscape)
        {
            Title = pTitle;
            SelectionCriteria = pSelectionCriteria;
            Titles = pTitles;
            StartDate = pStartDate;
            EndDate = pEndDate;
            Landscape = pLandscape;
        }

        public void AddSection(Section pSection)
        {
            Sections.Add(pSection);
        }
    }

    /// <summary>
    /// Each factory method copies its arguments into the new object without checking them.
    /// </summary>
    public class ReportBuilder
    {
        /// <summary>
        /// Separate from the System.Windows.Forms HorizontalAlignment used with ExcelView. The
        /// lower-case names are what keep the two apart.
        /// </summary>
        public enum HorizontalAlignment
        {
            left,
            center,
            right
        }

        public Report.Section NewSection()
        {
            return new Report.Section();
        }

        public Report.Column NewColumn(string pCaption, bool pVisible, bool pBold, string pFormat, string pTag, int pWidth, int pFontSize, int pColSpan, int pIndent, HorizontalAlignment pAlignment)
        {
            return new Report.Column { Caption = pCaption, Visible = pVisible, Bold = pBold, Format = pFormat, Tag = pTag, Width = pWidth, FontSize = pFontSize, ColSpan = pColSpan, Indent = pIndent, Alignment = pAlignment };
        }

        public Report.Row NewRow(int pEntityID, Report.EntityTypeEnum pEntityType, bool pBold, bool pItalic, string pTag, string pToolTip, int pFontSize, int pHeight)
        {
            return new Report.Row { EntityID = pEntityID, EntityType = pEntityType, Bold = pBold, Italic = pItalic, Tag = pTag, ToolTip = pToolTip, FontSize = pFontSize, Height = pHeight };
        }

        public Report.Cell NewCell(string pText, int pEntityID, Report.EntityTypeEnum pEntityType, bool pBold, bool pItalic, string pTag, string pToolTip, int pFontSize, int pColSpan,
            HorizontalAlignment pAlignment, string pFormat)
        {
            return new Report.Cell { Text = pText, EntityID = pEntityID, EntityType = pEntityType, Bold = pBold, Italic = pItalic, Tag = pTag, ToolTip = pToolTip, FontSize = pFontSize, ColSpan = pColSpan,
                Alignment = pAlignment, Format = pFormat };
        }
    }
}
