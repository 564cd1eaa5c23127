/*
 * Common base for every placeholder tag. It holds the tag's parsed entity, its parent group, its
 * current 1-based start and end positions in the page, and the list of all tags on the same page.
 * ITag.PrepareOutput attaches the HtmlFile and must run before Produce, because WriteHtml edits
 * that file's text.
 */
using System;
using System.Collections.Generic;
using JaldaRex.Reporting.ReportingApp.Html;
using JaldaRex.Reporting.Interfaces;
using JaldaRex.Reporting.ReportingApp.Html.File;
namespace JaldaRex.Reporting.ReportingApp.Html.BaseTags
{
    abstract class HtmlTag : MarshalByRefObject, ITag
    {
        HtmlTag _Parent;
        HtmlTagEntity _HtmlTagEntity;
        protected File.HtmlFile _HtmlFile;

        internal HtmlTag Parent
        {
            get { return _Parent; }
            set { SetParent(value); }
        }

        public int PositionStartCurrent { get; set; }
        public int PositionEndCurrent { get; set; }

        /// <summary>
        /// Shared by every tag of the same file so WriteHtml can move all their positions; it must
        /// be assigned before WriteHtml runs.
        /// </summary>
        public List<HtmlTag> AllTags { get; set; }

        public HtmlTag()
        {
            this.Parent = null;
            this.PositionStartCurrent = 0;
            this.PositionEndCurrent = 0;
        }

        private void SetParent(HtmlTag value)
        {
            _Parent = value;
        }

        void ITag.PrepareOutput(JaldaRex.Reporting.Interfaces.IReportingFile Output)
        {
            // The output must be an HtmlFile; any other IReportingFile fails this cast.
            _HtmlFile = (HtmlFile)Output;
            this.PrepareOutput();
        }

        void ITag.Produce()
        {
            this.Produce();
        }

        protected abstract void PrepareOutput();
        protected abstract void Produce();

        protected void WriteHtml(string sValue)
        {
            WriteHtml(sValue, PositionStartCurrent, _HtmlTagEntity.PositionLength);
        }

        /// <summary>
        /// iStart is 1-based, and a value of 0 or less writes nothing. After the splice, every tag
        /// that starts or ends after iStart is moved by the length change; positions of 0 count as
        /// unset and are left alone. Example: replacing a 5-character placeholder at 10 with "xyz"
        /// moves a tag at 30 to 28.
        /// </summary>
        protected void WriteHtml(string sValue, int iStart, int iLen)
        {
            if (iStart > 0)
            {
                _HtmlFile.HtmlText = _HtmlFile.HtmlText.Remove(iStart - 1, iLen);
                _HtmlFile.HtmlText = _HtmlFile.HtmlText.Insert(iStart - 1, sValue);
                for (int icont = 0; icont < AllTags.Count; icont++)
                {
                    if ((AllTags[icont].PositionStartCurrent > 0) && (iStart < AllTags[icont].PositionStartCurrent))
                    {
                        AllTags[icont].PositionStartCurrent = AllTags[icont].PositionStartCurrent + (sValue.Length - iLen);
                    }
                    if ((AllTags[icont].PositionEndCurrent > 0) && (iStart < AllTags[icont].PositionEndCurrent))
                    {
                        AllTags[icont].PositionEndCurrent = AllTags[icont].PositionEndCurrent + (sValue.Length - iLen);
                    }
                }
            }
        }

        public HtmlTagEntity HtmlTagEntity
        {
            get { return _HtmlTagEntity; }
            set { SetHtmlTagEntity(value); }
        }

        protected virtual void SetHtmlTagEntity(HtmlTagEntity HtmlTagEntity)
        {
            _HtmlTagEntity = HtmlTagEntity;
        }
    }
}
