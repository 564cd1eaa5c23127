/*
 * Replaces a column placeholder in the page with one column of a workbook that a subclass exports.
 * When source formats are kept, the column is converted to an HTML table. Inside a table-row
 * group, that table's "<td>…</td>" cells are collected into slValuesForTable for the group;
 * otherwise the table text replaces the placeholder. Without source formats, each cell's display
 * text is written, and the HTML element around the placeholder is repeated around every value.
 * Subclasses choose the workbook, header, encoding and format behaviour through the protected
 * virtual and abstract methods, and Produce needs the file attached by PrepareOutput.
 */
using System;
using System.Collections.Generic;
using JaldaRex.Reporting.ReportingApp.Html;
using JaldaRex.Reporting.Interfaces;
using Garvovex.Cells.Wrapper;
using JaldaRex.Reporting.ReportingApp.Html.Commons;
namespace JaldaRex.Reporting.ReportingApp.Html.BaseTags
{
    abstract class HtmlBaseColumn : HtmlTag, ITagTemplateEntity
    {
        /// <summary>
        /// Values handed to a parent table-row group instead of being written. Produce empties it
        /// at the start of each run, then adds one entry per cell or per "&lt;td&gt;" fragment.
        /// </summary>
        public List<string> slValuesForTable;
        public string sStartText;
        public string sEndText;
        public int iStartLength;
        public int iEndLength;
        public HtmlBaseColumn()
        {
            slValuesForTable = new List<string>();
        }
        public bool HtmlEncode
        {
            get { return this.GetHTMLEncode(); }
        }

        public bool KeepSourceFormats
        {
            get
            {
                return this.GetKeepSourceFormats();
            }
        }
        protected ITemplateEntity GetTemplateEntity()
        {
            return this.HtmlTagEntity.TemplateEntity;
        }

        protected virtual bool GetKeepSourceFormats()
        {
            return true;
        }

        protected virtual bool GetShowHeader()
        {
            return true;
        }

        protected virtual bool GetHTMLEncode()
        {
            return false;
        }

        /// <summary>
        /// Supplies the workbook to read and, through ColumnIndex, the column of its first
        /// worksheet that holds the values; a null workbook makes Produce write nothing.
        /// </summary>
        protected abstract Workbook GetExportedWorkbook(out int ColumnIndex);

        protected override void Produce()
        {
            int iColumnIndex;

            int iCont, iCont1, iCont2, iCont3, iCont4, iLenStart, iLenEnd, iLenSource;
            string sTmp, sTmpCommand, sTmpCommand1, sTmpCommand2, sTmpCommandClosed;
            slValuesForTable.Clear();
            string sHTMLTableTmp, sHTMLTableUpperTmp, sVal;

            var WrappedWorkbook = GetExportedWorkbook(out iColumnIndex);
            if (WrappedWorkbook == null)
            {
                return;
            }
            IWrappedRange WrappedRange;

            bool bKeepSourceFormats = this.GetKeepSourceFormats();
            bool bCommandCloseCapture, bCommandOpenCapture, bIsTable;
            bool bShowHeader = this.GetShowHeader();
            bool bHTMLEncode = this.GetHTMLEncode();

            // Inside a row group the values go to slValuesForTable, and the page is left for the
            // group to rewrite.
            bIsTable = ((this.Parent != null) &&
                    (this.Parent is JaldaRex.Reporting.ReportingApp.Html.Tags.HtmlGroupTable));

            if (bKeepSourceFormats)
            {
                JaldaRex.Reporting.ReportingApp.Html.Commons.HtmlConvertWorkbook HtmlConvertWorkbook = new JaldaRex.Reporting.ReportingApp.Html.Commons.HtmlConvertWorkbook();
                sHTMLTableTmp = HtmlConvertWorkbook.ConvertWorkbookToHTML(WrappedWorkbook, iColumnIndex, bShowHeader, "");
                HtmlConvertWorkbook = null;

                if (bIsTable)
                {
                    sHTMLTableUpperTmp = sHTMLTableTmp.ToUpper();
                    // iCont is a 1-based position; IndexOf results are shifted by one, so 0 means
                    // not found. The upper-case copy makes the search case-insensitive, while
                    // fragments are cut from the original text. Example: for "<td>a</td>" the
                    // first pass finds iCont1 = 1 and iCont2 = 6, takes 6 - 1 + 5 = 10 characters
                    // (the whole cell with its "</td>"), and moves iCont to 11, past the end,
                    // which ends the loop.
                    iCont = 1;
                    do
                    {
                        iCont1 = sHTMLTableUpperTmp.IndexOf("<TD", (iCont - 1)) + 1;
                        iCont2 = sHTMLTableUpperTmp.IndexOf("</TD>", (iCont - 1)) + 1;
                        if ((iCont1 > 0) && (iCont2 > 0))
                        {
                            slValuesForTable.Add(sHTMLTableTmp.Substring(iCont1 - 1, (iCont2 - iCont1 + 5)));
                            iCont = iCont2 + 5;
                        }
                        else
                        {
                            break;
                        }
                    } while (iCont <= sHTMLTableTmp.Length);
                }
                else
                {
                    this.WriteHtml(sHTMLTableTmp);
                }
            }
            else
            {
                // The following steps find the element wrapped around the placeholder so it can be
                // repeated for each value; positions are 1-based.
                iLenStart = 0;
                iLenEnd = 0;
                bCommandCloseCapture = false;
                bCommandOpenCapture = false;
                sTmpCommand = "";
                sTmpCommand1 = "";
                sTmpCommand2 = "";
                sTmpCommandClosed = "";

                // Scans forward from the first character after the placeholder. sTmpCommand1
                // collects everything up to and including the first complete "<...>" tag,
                // sTmpCommand holds just that tag, and iLenEnd counts the characters taken.
                for (iCont4 = (this.PositionStartCurrent + this.HtmlTagEntity.PositionLength); iCont4 <= _HtmlFile.HtmlText.Length; iCont4++)
                {
                    iLenEnd = iLenEnd + 1;
                    sTmpCommand1 += _HtmlFile.HtmlText.Substring((iCont4 - 1), 1);
                    if (_HtmlFile.HtmlText.Substring((iCont4 - 1), 1) == "<")
                    {
                        bCommandCloseCapture = true;
                    }
                    if ((bCommandCloseCapture) && (_HtmlFile.HtmlText.Substring((iCont4 - 1), 1) == ">"))
                    {
                        bCommandOpenCapture = true;
                    }
                    if (bCommandCloseCapture)
                    {
                        sTmpCommand += _HtmlFile.HtmlText.Substring((iCont4 - 1), 1);
                    }
                    if (bCommandOpenCapture)
                    {
                        break;
                    }
                }
                if (sTmpCommand != "")
                {
                    // A closing body or html tag is not repeated, so nothing after the placeholder
                    // is taken.
                    if ((sTmpCommand.Length > 5) &&
                        (sTmpCommand.Substring(0, 6).ToUpper() == "</BODY" || sTmpCommand.Substring(0, 6).ToUpper() == "</HTML"))
                    {
                        iLenEnd = 0;
                        sTmpCommand = "";
                        sTmpCommand1 = "";
                    }
                    else if (sTmpCommand.Substring(0, 3).ToUpper() != "<BR" && sTmpCommand.Substring(1, 1) == "/")
                    {
                        // For a closing tag other than a line break, the element name is kept:
                        // "</span>" gives Substring(2, 7 - 3) = "span". When the next tag is not a
                        // closing tag, no opening part is searched, but the trailing text and tag
                        // in sTmpCommand1 are still repeated after each value.
                        sTmpCommandClosed = sTmpCommand.Substring(2, sTmpCommand.Length - 3);
                    }
                }
                if (sTmpCommandClosed != "")
                {
                    bCommandCloseCapture = false;
                    bCommandOpenCapture = false;
                    // Walks backward from the character before the placeholder, prepending each
                    // character to sTmpCommand2 and counting it in iLenStart. It stops at a '<'
                    // that begins "<" plus the closed name (case-insensitive) once a '>' has been
                    // seen, so sTmpCommand2 holds the opening tag and any text up to the
                    // placeholder.
                    for (iCont3 = (this.PositionStartCurrent - 1); iCont3 >= 1; iCont3--)
                    {
                        iLenStart = iLenStart + 1;
                        sTmpCommand2 = _HtmlFile.HtmlText.Substring((iCont3 - 1), 1) + sTmpCommand2;
                        if (_HtmlFile.HtmlText.Substring((iCont3 - 1), 1) == ">")
                        {
                            bCommandCloseCapture = true;
                        }
                        if ((bCommandCloseCapture) && (_HtmlFile.HtmlText.Substring((iCont3 - 1), 1) == "<") &&
                           (_HtmlFile.HtmlText.Substring((iCont3 - 1), (sTmpCommandClosed.Length + 1)).ToUpper() == "<" + sTmpCommandClosed.ToUpper()))
                        {
                            bCommandOpenCapture = true;
                        }
                        if (bCommandOpenCapture)
                        {
                            break;
                        }
                    }
                }

                // If either side contains another "%%" marker, repeating it would copy or swallow
                // a neighbouring placeholder, so both sides are dropped and only the placeholder
                // itself is replaced.
                if ((sTmpCommand2.IndexOf("%%") > -1) || (sTmpCommand1.IndexOf("%%") > -1))
                {
                    iLenEnd = 0;
                    iLenStart = 0;
                    sTmpCommand1 = "";
                    sTmpCommand2 = "";
                }

                sTmp = "";
                if (WrappedWorkbook != null)
                {
                    // The row count is one more than the last data row index; when it comes to 0,
                    // the placeholder is replaced with an empty string.
                    iLenSource = WrappedWorkbook.Worksheets[0].Cells.MaxDataRow + 1;
                    if (iLenSource != 0)
                    {
                        WrappedRange = WrappedWorkbook.Worksheets[0].Cells.CreateRange(0, iColumnIndex, iLenSource, 1);
                        // Row 0 is the header; hiding it starts the loop at row 1.
                        if (bShowHeader == false)
                        {
                            iCont = 1;
                        }
                        else
                        {
                            iCont = 0;
                        }
                        for (; iCont < iLenSource; iCont++)
                        {
                            if (bHTMLEncode)
                            {
                                sVal = JaldaRex.Reporting.ReportingApp.Html.Commons.Constants.HTMLEscapeCarrigeReturn(WrappedRange[iCont, 0].DisplayStringValue);
                            }
                            else
                            {
                                sVal = WrappedRange[iCont, 0].DisplayStringValue;
                            }
                            if (bIsTable)
                            {
                                this.slValuesForTable.Add(sVal);
                            }
                            else
                            {
                                // Example: "<b>%%X%%</b>" with values A and B gives
                                // "<b>A</b><b>B</b>".
                                sTmp += sTmpCommand2 + sVal + sTmpCommand1;
                            }
                        }
                    }
                }
                if (!bIsTable)
                {
                    // The replaced range starts iLenStart characters before the placeholder and is
                    // iLenStart + iLenEnd characters longer, so the captured opening and closing
                    // parts are replaced too.
                    this.WriteHtml(sTmp, (PositionStartCurrent - iLenStart), (this.HtmlTagEntity.PositionLength + iLenStart + iLenEnd));
                }
            }
        }

        ITemplateEntity ITagTemplateEntity.TemplateEntity
        {
            get { return this.GetTemplateEntity(); }
        }
    }
}
