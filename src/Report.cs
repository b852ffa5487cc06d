using SdlUtils;
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace TorteBex
{
    /// <summary>
    /// Plain data model for a table report: header text, date range, sections, and optional pages
    /// that hold sections. It does no rendering itself.
    /// </summary>
    public class Report
    {
        /// <summary>
        /// Fixed at construction as local time in "dd/MM/yyyy HH:mm:ss", so it is text and does not
        /// update when the report is used later.
        /// </summary>
        public string DateGenerated { get; set; }
        public string Header { get; set; }
        public List<string> SubHeaders { get; set; }
        public List<string> Description { get; set; }
        public List<Section> Sections { get; set; }

        /// <summary>
        /// The earliest date used to generate the report
        /// </summary>
        public string StartDate { get; set; }
        /// <summary>
        /// Large reports can be paginated
        /// </summary>
        public List<Page> Pages { get; set; }
        /// <summary>
        /// The latest date used to generate the report
        /// </summary>
        public string EndDate { get; set; }
        /// <summary>
        /// Flag whether the default report page is displayed or not
        /// </summary>
        public bool HideDefaultPage { get; set; }

        /// <summary>
        /// Constructor to create a new report
        /// </summary>
        /// <param name="pHeader">The main title of the report</param>
        /// <param name="pSubHeaders">Text that appear at the top middle of the report just below the main title</param>
        /// <param name="pDescription">More extenive text about the report that will appear just above the report</param>
        /// <param name="pStartDate">The earliest date used to generate the report</param>
        /// <param name="pEndDate">The latest date used to generate the report</param>
        public Report(string pHeader, List<string> pSubHeaders, List<string> pDescription, DateTime pStartDate,
                      DateTime pEndDate)
        {
            Header = pHeader;
            // The caller's lists are copied item by item, so later changes to pSubHeaders or
            // pDescription do not reach the report. A null argument leaves an empty list, never
            // null.
            SubHeaders = new List<string>();
            if (pSubHeaders != null)
            {
                foreach (var subHeader in pSubHeaders)
                {
                    SubHeaders.Add(subHeader);
                }
            }
            Description = new List<string>();
            if (pDescription != null)
            {
                foreach (var description in pDescription)
                {
                    Description.Add(description);
                }
            }
            DateGenerated = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");
            Sections = new List<Section>();
            // Only the date part is kept, in "dd/MM/yyyy" form. Any time of day in pStartDate or
            // pEndDate is dropped here.
            StartDate = pStartDate.ToString("dd/MM/yyyy");
            EndDate = pEndDate.ToString("dd/MM/yyyy");
        }

        /// <summary>
        /// Add a new table "Section" to the report
        /// </summary>
        /// <param name="pSection">The new table "section" to add</param>
        public void AddSection(Section pSection)
        {
            // The setter is public and could have set Sections to null, so the list is recreated
            // before adding.
            if (Sections == null) { Sections = new List<Section>(); }
            Sections.Add(pSection);
        }
        /// <summary>
        /// Used to separate large reports into multiple pages
        /// </summary>
        /// <param name="pName">The page name that is displayed as a tab at the bottom of the page</param>
        /// <param name="pSection">The report data that is added to the page</param>
        public void AddPage(string pName, Section pSection)
        {
            // Wraps the single section in a new list and uses the list overload, so both overloads
            // follow the same naming rule.
            AddPage(pName, new List<Section> { pSection });
        }
        /// <summary>
        /// Used to separate large reports into multiple pages
        /// </summary>
        /// <param name="pName">The page name that is displayed as a tab at the bottom of the page</param>
        /// <param name="pSections">The report data that is added to the page</param>
        public void AddPage(string pName, List<Section> pSections)
        {
            // Pages stays null until the first page is added. Readers must treat null as "no
            // pages".
            if (Pages == null) { Pages = new List<Page>(); }
            Page tPage = new Page
            {
                Name = string.IsNullOrEmpty(pName) ? "Page" : pName,
                Sections = pSections
            };
            Pages.Add(tPage);
        }

        private void ConvertToExcel()
        {
        }

        #region Structs
        /// <summary>
        /// Page, Section and Row are structs. Copies share their inner lists, but changes to their
        /// own fields on a copy are not seen by the original.
        /// </summary>
        public struct Page
        {
            public string Name { get; set; }
            public List<Section> Sections { get; set; }
        }
        public struct Section
        {
            public List<Column> Columns { get; set; }
            public List<Row> Rows { get; set; }
        }
        public struct Cell
        {
            public int Tag;
            public EntityTypeEnum EntityEnum;
            public CellStyle Style;
            public string Text;
        }
        public struct CellStyle
        {
            public bool Bold;
            public string Alignment;
            public int FontSize;
            public bool Underline;
            public string FontColor;
            public string BackColor;
        }
        public struct ColStyle
        {
            public bool Bold;
            public string Alignment;
            public int FontSize;
            public bool Underline;
            public string FontColor;
            public string BackColor;
            public int Width;
            public int Height;
        }
        public struct Column
        {
            public string Text;
            public ColStyle Style;
        }
        /// <summary>
        /// None is -1 so that it matches the untagged Tag value that ReportBuilder.NewRow uses.
        /// </summary>
        public enum EntityTypeEnum { None = -1, Reservation = 0, Account = 1, Contact = 2 }
        public struct Row
        {
            public int Tag;
            public EntityTypeEnum EntityEnum;
            public RowStyle Style;
            /// <summary>
            /// Represents the report columns in a table
            /// </summary>
            public List<Cell> Cells;
            /// <summary>
            /// Represents subrows in a report table
            /// </summary>
            public List<Row> SubRows;
        }
        public struct RowStyle
        {
            public bool Bold;
            public int FontSize;
            public bool Underline;
            public string FontColor;
            public string BackColor;
            public int Height;
        }
        #endregion
    }
}
