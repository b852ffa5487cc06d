/*
 * Creates the report table pieces with their collections and style values already filled in, so
 * callers can add to Columns, Rows, Cells and SubRows straight away. A caller makes a section,
 * adds columns, then builds rows from NewRow or NewEmptyRow and fills each row's Cells with
 * NewCell. Null colour strings are turned into empty strings throughout.
 */
using System.Collections.Generic;

namespace TorteBex
{
    public class ReportBuilder
    {
        public Report.Section NewSection()
        {
            return new Report.Section()
            {
                Columns = new List<Report.Column>(),
                Rows = new List<Report.Row>()
            };
        }
        /// <summary>
        /// Starts from NewRow's defaults (tag -1, no entity, height 30) and replaces its cell list
        /// with pColumns blank cells, so NewEmptyRow(3) gives three cells with empty text, and zero
        /// or a negative count gives an empty list.
        /// </summary>
        public Report.Row NewEmptyRow(int pColumns = 0)
        {
            Report.Row tRow = NewRow();
            tRow.Cells = new List<Report.Cell>();
            for (int i = 0; i < pColumns; i++)
            {
                tRow.Cells.Add(new Report.Cell() { Text = "" });
            }
            return tRow;
        }

        /// <summary>
        /// The value's name, such as "right", is what gets stored as the Alignment string of column
        /// and cell styles.
        /// </summary>
        public enum HorizontalAlignment { left, center, right }
        /// <summary>
        /// Column headings default to bold, and zero for font size, height and width is passed
        /// through unchanged as the style value.
        /// </summary>
        public Report.Column NewColumn(string pText, bool pBold = true, bool pUnderline = false, string pFontColor = "",
                                       string pBackColor = "", int pFontSize = 0, int pHeight = 0, int pWidth = 0,
                                       HorizontalAlignment pAlignment = HorizontalAlignment.left)
        {
            return new Report.Column
            {
                Text = pText,
                Style =
                     new Report.ColStyle()
                     {
                         Bold = pBold,
                         Underline = pUnderline,
                         Alignment = pAlignment.ToString(),
                         FontColor = pFontColor ?? "",
                         BackColor = pBackColor ?? "",
                         FontSize = pFontSize,
                         Height = pHeight,
                         Width = pWidth
                     }
            };
        }
        public Report.Row NewRow(int pTag = -1, Report.EntityTypeEnum pEntityEnum = Report.EntityTypeEnum.None,
                                 bool pBold = false, bool pUnderline = false, string pFontColor = "",
                                 string pBackColor = "", int pFontSize = 0, int pHeight = 30)
        {
            // Tag is kept only when it is positive and an entity type is given, and the entity
            // type only when the tag is positive. So NewRow(5, Contact) keeps both, while
            // NewRow(0, Contact) or NewRow(5, None) yields tag -1 and None.
            return new Report.Row
            {
                Tag = pTag > 0 && pEntityEnum != Report.EntityTypeEnum.None ? pTag : -1,
                EntityEnum = (Report.EntityTypeEnum)(pTag > 0 ? (int)pEntityEnum : -1),
                Style =
                 new Report.RowStyle()
                 {
                     Bold = pBold,
                     Underline = pUnderline,
                     FontColor = pFontColor ?? "",
                     BackColor = pBackColor ?? "",
                     FontSize = pFontSize,
                     Height = pHeight
                 },
                Cells = new List<Report.Cell>(),
                SubRows = new List<Report.Row>()
            };
        }
        public Report.Cell NewCell(string pText, int pTag = -1, Report.EntityTypeEnum pEntityEnum = Report.EntityTypeEnum.None, bool pBold = false, bool pUnderline = false,
                                   string pFontColor = "", string pBackColor = "", int pFontSize = 0, HorizontalAlignment pAlignment = HorizontalAlignment.left)
        {
            // Unlike NewRow, the tag and entity type are copied as given, with no check that they
            // belong together.
            return new Report.Cell
            {
                Text = pText,
                Tag = pTag,
                EntityEnum = pEntityEnum,
                Style =
                     new Report.CellStyle()
                     {
                         Bold = pBold,
                         Underline = pUnderline,
                         Alignment = pAlignment.ToString(),
                         FontColor = pFontColor ?? "",
                         BackColor = pBackColor ?? "",
                         FontSize = pFontSize
                     }
            };
        }
    }
}
