/*
 * Holds the text of an HTML page and turns it into a tree of tags. GetTags scans for "%%name%%"
 * markers whose names are template entities and creates one tag per marker through TagCreate. A
 * column or cell marker inside a table row is wrapped in a row group that collects the row's
 * markers, and a dataset marker collects everything up to its "%%/name%%" marker. The cursor and
 * marker positions are fields shared by the recursive TagSearch calls, so each caller continues
 * where a nested call stopped. Tags later rewrite HtmlText, and SaveTo writes it after moving
 * generated images next to the output file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using JaldaRex.Reporting.Interfaces;
using JaldaRex.Reporting.ReportingApp.Html;
using JaldaRex.Reporting.ReportingApp.Html.Commons;
using JaldaRex.Reporting.ReportingApp.Html.HtmlApp;
using JaldaRex.Reporting.ReportingApp.Html.Tags;
using JaldaRex.Reporting.ReportingApp.Html.BaseTags;
using JaldaRex.Reporting.Support;
using Telmerio.NET.DelphiInterop;
using JaldaRex.Reporting.ReportingApp.Html.Properties;
namespace JaldaRex.Reporting.ReportingApp.Html.File
{
    public class HtmlFile : MarshalByRefObject, JaldaRex.Reporting.Interfaces.IReportingFile
    {
        /// <summary>
        /// Every tag created for this file; each tag receives this same list so position shifts
        /// reach all of them.
        /// </summary>
        private List<HtmlTag> AllTags = new List<HtmlTag>();
        private Html.HtmlApp.HtmlApp _HtmlApp;
        private int iEnd;
        /// <summary>
        /// 1-based position from which TagSearch looks for the next marker; shared by all nested
        /// calls.
        /// </summary>
        private int iPos;
        /// <summary>
        /// iStart and iEnd are the 1-based positions of the opening and closing "%%" of the current
        /// marker, or 0 when not found.
        /// </summary>
        private int iStart;
        private int iLengthTr;
        private int iStartTr;
        private int iEndTr;
        private int iStartTrTmp;
        private int iEndTrTmp;
        private string sTag;
        /// <summary>
        /// Upper-case snapshot taken in GetTags for case-insensitive "&lt;TR" searches; it matches
        /// HtmlText only while the text is unchanged during the scan.
        /// </summary>
        private string HtmlTextUpperCase;
        private string ImageOutputPath;
        /// <summary>
        /// Count of images, numbered from 1, that UpdateImageReference moves; ExtImage is appended
        /// to their file names.
        /// </summary>
        public int ProgImage { get; set; }
        public string TemporaryPath { get; set; }
        public string ExtImage { get; set; }
        public string HtmlText { get; set; }

        /// <summary>
        /// A new file starts from a minimal empty page.
        /// </summary>
        public HtmlFile(Html.HtmlApp.HtmlApp Controller)
        {
            _HtmlApp = Controller;
            SetTemporaryPath();
            HtmlText = "<html>\r\n<body>\r\n\r\n</body>\r\n</html>";
            ExtImage = "";
        }
        public HtmlFile(Html.HtmlApp.HtmlApp Controller, string Filename) : this(Controller)
        {
            // A missing file leaves the empty default page in place.
            if (System.IO.File.Exists(Filename))
            {
                HtmlText = System.IO.File.ReadAllText(Filename);
            }

        }

        /// <summary>
        /// A non-empty temporary path gets a trailing backslash so file names can be appended. An
        /// empty one turns off image moving in UpdateImageReference.
        /// </summary>
        private void SetTemporaryPath()
        {
            TemporaryPath = Constants.ReportingApp.GetTemporaryPath();
            if (TemporaryPath.Length > 0 &&
                (TemporaryPath[TemporaryPath.Length - 1] != '\\'))
            {
                TemporaryPath += "\\";
            }
            ImageOutputPath = "";
        }

        /// <summary>
        /// Copies images 1..ProgImage into a "&lt;name&gt;_files" folder next to Filename and
        /// returns the page text with "JaldaRex_Image_" rewritten to that folder. Example: for
        /// "C:\out\rep.html" the second image becomes "C:\out\rep_files\rep_Image_2" plus ExtImage.
        /// HtmlText itself is left unchanged.
        /// </summary>
        private string UpdateImageReference(string Filename)
        {
            string sFullFilename;
            string sTemporaryTmp = "";
            string sFilename;
            string sFilenameTmp, sFilenameTmpFull;
            string sImageFilename;
            string sHtmlTextTmp = HtmlText;
            if ((Filename != "") && (TemporaryPath != ""))
            {
                sFullFilename = System.IO.Path.GetDirectoryName(Filename) + "\\";
                sFilenameTmp = System.IO.Path.GetFileName(Filename);
                sFilenameTmp = Regex.Replace(sFilenameTmp, System.IO.Path.GetExtension(Filename), "");

                for (int i = 1; i <= ProgImage; i++)
                {
                    // ImageOutputPath is empty until a save completes. After that, images are
                    // taken from the previous save's folder, e.g. "C:\out\rep_files\rep_Image_2"
                    // plus ExtImage, and left in place there. Images taken from the temporary path
                    // are deleted after copying.
                    if (ImageOutputPath == "")
                    {
                        sTemporaryTmp = "JaldaRex_Image_" + i + ExtImage;
                        sFilename = System.IO.Path.Combine(TemporaryPath, sTemporaryTmp);
                    }
                    else
                    {
                        sFilename = ImageOutputPath + sTemporaryTmp + i + ExtImage;
                    }
                    sImageFilename = sFilenameTmp + "_Image_" + i + ExtImage;
                    sFilenameTmpFull = sFullFilename + sFilenameTmp + "_files";
                    System.IO.Directory.CreateDirectory(sFilenameTmpFull);
                    sFilenameTmpFull = sFullFilename + sFilenameTmp + "_files" + "\\" + sImageFilename;
                    // Images whose source file is missing are skipped; an existing copy in the
                    // target folder is replaced.
                    if (System.IO.File.Exists(sFilename))
                    {
                        if (System.IO.File.Exists(sFilenameTmpFull))
                        {
                            System.IO.File.Delete(sFilenameTmpFull);
                        }
                        if (!System.IO.File.Exists(sFilenameTmpFull))
                        {
                            System.IO.File.Copy(sFilename, sFilenameTmpFull);
                            if (ImageOutputPath == "")
                            {
                                System.IO.File.Delete(sFilename);
                            }
                        }
                    }
                }
                // Remembered so the next save takes the images from this folder.
                ImageOutputPath = sFullFilename + sFilenameTmp + "_files" + "\\" + sFilenameTmp + "_Image_";
                // The page refers to each image by a path relative to the page, with '/' as
                // separator, e.g. "rep_files/rep_Image_2".
                sHtmlTextTmp = Regex.Replace(sHtmlTextTmp, "JaldaRex_Image_", sFilenameTmp + "_files" + "/" + sFilenameTmp + "_Image_");
            }
            return sHtmlTextTmp;
        }



        public IReportingFile Clone()
        {
            // The copy gets only the text: it has a fresh tag list and temporary path, ProgImage 0
            // and an empty ExtImage.
            return new HtmlFile(_HtmlApp) { HtmlText = this.HtmlText } as IReportingFile;
        }

        /// <summary>
        /// Chooses the tag class from the entity: no template entity means a table-row group;
        /// otherwise the first matching interface, in this order, decides. The new tag starts at
        /// the marker's original position, shares AllTags and is registered in it.
        /// </summary>
        private HtmlTag TagCreate(HtmlTagEntity _HtmlTagEntity, HtmlTag Parent)
        {
            HtmlTag NewTag = null;
            if (_HtmlTagEntity.TemplateEntity == null)
            {
                NewTag = new HtmlGroupTable();
            }
            else if (_HtmlTagEntity.TemplateEntity.UnknownIs<ITemplateImage>())
            {
                NewTag = new HtmlImage(this);
            }
            else if (_HtmlTagEntity.TemplateEntity.UnknownIs<ITemplateTable>())
            {
                NewTag = new HtmlTable();
            }
            else if (_HtmlTagEntity.TemplateEntity.UnknownIs<ITemplateColumn>())
            {
                NewTag = new HtmlColumn();
            }
            else if (_HtmlTagEntity.TemplateEntity.UnknownIs<ITemplateCell>())
            {
                NewTag = new HtmlCell();
            }
            else if (_HtmlTagEntity.TemplateEntity.UnknownIs<ITemplateDataset>())
            {
                NewTag = new HtmlDataset();
            }
            else if (_HtmlTagEntity.TemplateEntity.UnknownIs<ITemplateSingleValue>())
            {
                NewTag = new HtmlSingleValue();
            }
            else if (_HtmlTagEntity.TemplateEntity.UnknownIs<ITemplateField>())
            {
                NewTag = new HtmlField();
            }
            NewTag.HtmlTagEntity = _HtmlTagEntity;
            NewTag.PositionStartCurrent = _HtmlTagEntity.PositionStartOriginal;
            NewTag.AllTags = AllTags;
            // Top-level tags keep a null parent.
            if (Parent != null)
            {
                NewTag.Parent = Parent;
            }
            AllTags.Add(NewTag);
            return NewTag;
        }

        public JaldaRex.Reporting.Interfaces.TagList GetTags(ITemplateEntityList TemplateEntities)
        {
            JaldaRex.Reporting.Interfaces.TagList Tags = new JaldaRex.Reporting.Support.TagList();
            // Each call restarts the scan at the first character and refreshes the upper-case
            // copy.
            iPos = 1;
            HtmlTextUpperCase = HtmlText.ToUpper();
            TagSearch(Tags, null, TemplateEntities, null);
            return Tags;
        }


        /// FConsideraTag - Le o tamanho da Tag Informada no %%
        bool SearchEndOfTag(ITemplateEntityList TemplateEntities)
        {
            // Finds the closing "%%" after the marker opening at iStart, sets iEnd and sTag, and
            // returns whether sTag names a known template entity. When more '%' characters follow
            // the closing pair, names ending in '%' are tried first, longest first. For "%%A%%%B"
            // the closing pair is found at 4 and one extra '%' follows, so "A%" is tried (moving
            // iEnd to 5) before "A".
            bool bSearchEndOfTag = false;
            iEnd = HtmlText.IndexOf("%%", (iStart + "%%".Length - 1)) + 1;
            if ((iEnd != 0) && ((iEnd + "%%".Length - 1) < HtmlText.Length) &&
                (HtmlText.Substring((iEnd + "%%".Length - 1), 1) == "%"))
            {
                bSearchEndOfTag = false;
                int ib = 1;
                while ((iEnd + "%%".Length + ib) <= HtmlText.Length)
                {
                    if (HtmlText.Substring((iEnd + "%%".Length + ib - 1), 1) == "%")
                    {
                        ib = ib + 1;
                    }
                    else
                    {
                        break;
                    }
                }
                for (int ic = ib; ic >= 0; ic--)
                {
                    sTag = HtmlText.Substring((iStart + "%%".Length - 1), (iEnd - (iStart + "%%".Length)) + (ic));
                    if (TemplateEntities[sTag] != null)
                    {
                        iEnd += ic;
                        bSearchEndOfTag = true;
                        break;
                    }
                }
            }
            else
            {
                // With no closing pair iEnd is 0, the length is negative and the name becomes
                // empty.
                if ((iEnd - (iStart + "%%".Length)) >= 0)
                {
                    sTag = HtmlText.Substring((iStart + "%%".Length - 1), (iEnd - (iStart + "%%".Length)));
                }
                else
                {
                    sTag = "";
                }
                if (TemplateEntities[sTag] != null)
                {
                    bSearchEndOfTag = true;
                }
            }
            return bSearchEndOfTag;
        }



        void TagSearch(JaldaRex.Reporting.Interfaces.TagList TagList, HtmlGroup HtmlGroupParent, ITemplateEntityList TemplateEntities, HtmlTag Parent)
        {
            iStart = 0;
            iEnd = 0;
            sTag = "";
            bool bBreakLoop = false;
            while (!bBreakLoop)
            {
                // IndexOf is 0-based, so adding 1 gives a 1-based position and turns not found
                // into 0.
                iStart = HtmlText.IndexOf("%%", (iPos - 1)) + 1;
                if (iStart != 0)
                {
                    if (!SearchEndOfTag(TemplateEntities))
                    {
                        // An unknown name starting with '%' means the opening run has more than
                        // two '%'. iStart moves to the last two of the run and the end is searched
                        // again. Example: in "%%%A%%" iStart moves from 1 to 2, so the name read
                        // is "A".
                        if (HtmlText.Substring((iStart + "%%".Length - 1), 1) == "%")
                        {
                            while (iStart <= HtmlText.Length)
                            {
                                iStart = iStart + 1;
                                if (HtmlText.Substring((iStart + "%%".Length - 1), 1) != "%")
                                {
                                    break;
                                }
                            }
                        }
                        SearchEndOfTag(TemplateEntities);
                    }
                }
                else
                {
                    iEnd = 0;
                }

                iLengthTr = 0;
                // A "<TR" between the cursor and the marker means the marker lies in a table row.
                iStartTr = HtmlTextUpperCase.IndexOf("<TR", iPos - 1) + 1;
                iEndTr = HtmlTextUpperCase.IndexOf("</TR", iPos - 1) + 1;
                if ((iStartTr > 0) && (iStart != 0) && (iStartTr < iStart))
                {
                    // Moves to the last "<TR" before the marker, which is the row holding it.
                    while (true)
                    {
                        iStartTrTmp = HtmlTextUpperCase.IndexOf("<TR", (iStartTr + 3 - 1)) + 1;
                        if ((iStartTrTmp > 0) && (iStartTrTmp < iStart))
                        {
                            iStartTr = iStartTrTmp;
                        }
                        else
                        {
                            break;
                        }
                    }
                    // iLengthTr spans from "<TR" through the '>' of the row's "</TR". Example: in
                    // "<tr><td>%%A%%</td></tr>" the row starts at 1, "</tr" starts at 19 and its
                    // '>' is at 23. iEndTrTmp therefore ends at 24, and the length is 23, the
                    // whole string.
                    iEndTrTmp = HtmlTextUpperCase.IndexOf("</TR", iStartTr - 1) + 1;
                    if (iEndTrTmp != 0)
                    {
                        for (int iCont = iEndTrTmp; iCont <= HtmlTextUpperCase.Length; iCont++)
                        {
                            iEndTrTmp = iEndTrTmp + 1;
                            if (HtmlTextUpperCase.Substring(iCont - 1, 1) == ">")
                            {
                                break;
                            }
                        }
                        iLengthTr = iEndTrTmp - iStartTr;
                    }

                    // iEndTr is the first row end after the cursor, moved past its '>'. At top
                    // level, a row end lying before the row start is replaced by the one after it.
                    if (iEndTr != 0)
                    {
                        if ((iEndTr < iStartTr) && (HtmlGroupParent == null))
                        {
                            iEndTr = HtmlTextUpperCase.IndexOf("</TR", iStartTr - 1) + 1;
                        }
                        if (iEndTr != 0)
                        {
                            for (int iCont = iEndTr; iCont <= HtmlTextUpperCase.Length; iCont++)
                            {
                                iEndTr = iEndTr + 1;
                                if (HtmlTextUpperCase.Substring(iCont - 1, 1) == ">")
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
                else
                {
                    iStartTr = 0;
                }
                // A row end is kept only when it comes before the closing marker, or when no
                // marker is left.
                if ((iEndTr == 0) || ((iEndTr >= iEnd) && (iEnd != 0)))
                {
                    iEndTr = 0;
                }


                // Inside a row group, a row end before the next marker ends this nested call, and
                // the caller resumes from that row end.
                if ((iEndTr != 0) && (HtmlGroupParent != null) && (HtmlGroupParent is HtmlGroupTable))
                {
                    bBreakLoop = true;
                    iPos = iEndTr;
                }

                if (!bBreakLoop)
                {
                    if ((iStart != 0) && (iEnd != 0))
                    {
                        // The cursor moves past the closing "%%" before the name is handled, so
                        // unknown names are simply passed over.
                        iPos = iEnd + "%%".Length;
                        sTag = HtmlText.Substring(iStart + "%%".Length - 1, (iEnd - (iStart + "%%".Length)));
                        // A "%%/name%%" marker matching the enclosing dataset closes it. The
                        // dataset gets an end entity, its TextHtml runs from its opening marker
                        // through this one, and PositionEndCurrent is its last character. Example:
                        // an opening at 10 and "%%/D%%" at 30 give iEnd 34, a text length of 34 -
                        // 10 + 2 = 26 and an end position of 35.
                        if ((HtmlGroupParent != null) && (HtmlGroupParent is HtmlDataset) &&
                            (sTag.ToUpper() == "/" + ((HtmlDataset)HtmlGroupParent).HtmlTagEntity.Tag.ToUpper()))
                        {
                            HtmlTagEntity _HtmlTagEntity = new HtmlTagEntity();
                            _HtmlTagEntity.TemplateEntity = ((HtmlDataset)HtmlGroupParent).HtmlTagEntity.TemplateEntity;
                            _HtmlTagEntity.Tag = sTag;
                            _HtmlTagEntity.PositionStartOriginal = iStart;
                            _HtmlTagEntity.PositionLength = iEnd - iStart + "%%".Length;
                            ((HtmlDataset)HtmlGroupParent).HtmlTagEntityEnd = _HtmlTagEntity;
                            HtmlGroupParent.TextHtml = HtmlText.Substring(((HtmlDataset)HtmlGroupParent).HtmlTagEntity.PositionStartOriginal - 1, iEnd - ((HtmlDataset)HtmlGroupParent).HtmlTagEntity.PositionStartOriginal + "%%".Length);
                            ((HtmlDataset)HtmlGroupParent).PositionEndCurrent = ((HtmlDataset)HtmlGroupParent).PositionStartCurrent + HtmlGroupParent.TextHtml.Length - 1;
                            bBreakLoop = true;
                        }


                        if (!bBreakLoop)
                        {
                            ITemplateEntity TemplateEntity = TemplateEntities[sTag];
                            if (TemplateEntity != null)
                            {
                                // Entities that carry a data object are used only when that object
                                // is set.
                                if ((!(TemplateEntity.UnknownIs<ITemplateDataObjEntity>())) ||
                                    (TemplateEntity.UnknownAs<ITemplateDataObjEntity>().DataObj != null))
                                {
                                    // A column or cell inside a row makes the whole row a group
                                    // tag with no template entity. The cursor goes back to just
                                    // after "<TR", so the nested search finds this marker again,
                                    // along with every other marker of the row, as children of the
                                    // group.
                                    if ((iStartTr > 0) && ((TemplateEntity.UnknownIs<ITemplateColumn>()) || (TemplateEntity.UnknownIs<ITemplateCell>())))
                                    {
                                        HtmlTagEntity _HtmlTagEntity = new HtmlTagEntity();
                                        _HtmlTagEntity.TemplateEntity = null;
                                        _HtmlTagEntity.Tag = "TR";
                                        _HtmlTagEntity.PositionStartOriginal = iStartTr;
                                        _HtmlTagEntity.PositionLength = iLengthTr;

                                        if (HtmlGroupParent != null)
                                        {
                                            // PositionRelative is measured from the enclosing
                                            // group's original start, or from the page start at
                                            // top level.
                                            _HtmlTagEntity.PositionRelative = _HtmlTagEntity.PositionStartOriginal - HtmlGroupParent.HtmlTagEntity.PositionStartOriginal;
                                        }
                                        else
                                        {
                                            _HtmlTagEntity.PositionRelative = _HtmlTagEntity.PositionStartOriginal;
                                        }

                                        HtmlGroupTable HtmlTag = TagCreate(_HtmlTagEntity, Parent) as HtmlGroupTable;
                                        HtmlTag.TextHtml = HtmlText.Substring(iStartTr - 1, iLengthTr);
                                        TagList.Add(HtmlTag);
                                        iPos = iStartTr + 3;
                                        TagSearch(HtmlTag.Tags.UnknownAs<JaldaRex.Reporting.Interfaces.TagList>(), HtmlTag, TemplateEntities, HtmlTag);
                                    }
                                    else
                                    {
                                        HtmlTagEntity _HtmlTagEntity = new HtmlTagEntity();
                                        _HtmlTagEntity.TemplateEntity = TemplateEntity;
                                        _HtmlTagEntity.Tag = sTag;
                                        _HtmlTagEntity.PositionStartOriginal = iStart;
                                        _HtmlTagEntity.PositionLength = iEnd - iStart + "%%".Length;
                                        if (HtmlGroupParent != null)
                                        {
                                            _HtmlTagEntity.PositionRelative = _HtmlTagEntity.PositionStartOriginal - HtmlGroupParent.HtmlTagEntity.PositionStartOriginal;
                                        }
                                        else
                                        {
                                            _HtmlTagEntity.PositionRelative = _HtmlTagEntity.PositionStartOriginal;
                                        }
                                        if (_HtmlTagEntity.TemplateEntity == null)
                                        {
                                            continue;
                                        }
                                        if (_HtmlTagEntity.TemplateEntity.UnknownIs<ITemplateDataset>())
                                        {
                                            HtmlDataset HtmlTag = TagCreate(_HtmlTagEntity, Parent) as HtmlDataset;
                                            TagList.Add(HtmlTag);
                                            // Markers up to the dataset's closing marker become
                                            // its children; without one, the nested search runs to
                                            // the end of the page.
                                            TagSearch(HtmlTag.Tags.UnknownAs<JaldaRex.Reporting.Interfaces.TagList>(), HtmlTag, TemplateEntities, HtmlTag);
                                        }
                                        else
                                        {
                                            TagList.Add(TagCreate(_HtmlTagEntity, Parent));
                                        }
                                    }
                                }
                                else
                                {
                                    // A data entity without data is skipped, but the cursor goes
                                    // back to just after its opening "%%", so its closing "%%" is
                                    // examined as a possible opening marker.
                                    iPos = iStart + "%%".Length;
                                }
                            }
                        }
                    }
                    else
                    {
                        // No further marker, so this level of the search ends.
                        bBreakLoop = true;
                    }
                }
            }
        }

        /// <summary>
        /// Writes the text returned by UpdateImageReference as UTF-8, so the saved page points to
        /// the copied images.
        /// </summary>
        public void SaveTo(string Filename)
        {
            string HtmlTexTmp = UpdateImageReference(Filename);
            System.IO.File.WriteAllText(Filename, HtmlTexTmp, Encoding.UTF8);

        }

        /// <summary>
        /// Format and properties are not used; every call saves HTML the same way.
        /// </summary>
        public void SaveToEx(string OutputName, IFileFormat OutputFormat, IFileFormatProperties Properties)
        {
            this.SaveTo(OutputName);
        }
    }
}
