/*
 * Repeats a block of template HTML once per data row. The text between the dataset's opening and
 * closing tags is copied for each row, the markers are stripped from every copy, and the nested
 * tags are pointed at the copy being filled. A caller drives it through First, which sets up the
 * first row or blanks the block when there are no rows, then calls Next for each further row;
 * Produce itself writes nothing. Positions of nested tags, including nested datasets, are rebuilt
 * from their offsets relative to the block start.
 */
using JaldaRex.Reporting.Interfaces;
using JaldaRex.Reporting.ReportingApp.Html.BaseTags;

namespace JaldaRex.Reporting.ReportingApp.Html.Tags
{
    class HtmlDataset : HtmlGroup, ITagDataset, ITagTemplateEntity
    {
        #region Fields

        /// <summary>
        /// _RowCount is the number of copies wanted and RowNo the zero-based index of the copy now
        /// being filled.
        /// </summary>
        private int _RowCount; private int RowNo;

        /// <summary>
        /// The tags found between this dataset's opening and closing tags.
        /// </summary>
        private JaldaRex.Reporting.Interfaces.TagList HTMLTags
        {
            get { return Tags; }
        }
        #endregion
        #region Methods

        override protected void Produce()
        {

            //All the sub-elements are generated, tag management occurs during First and Next
        }
        override protected void PrepareOutput()
        {
            //Do nothing
        }

        override protected void PostPrepareOutput()
        {
            //Do nothing
        }
        override protected void FinalizeOutput()
        {
            //Do nothing
        }

        protected ITemplateEntity GetTemplateEntity()
        {
            // The entity comes from the closing tag, while Get_DataSet reads the opening tag's
            // entity.
            return this.HtmlTagEntityEnd.TemplateEntity;
        }

        void ITagDataset.First(int RowCount)
        {
            First(RowCount);
        }

        void ITagDataset.Next()
        {
            Next();
        }

        public void First(int RowCount)
        {
            _RowCount = RowCount;
            RowNo = 0;
            // PositionEndCurrent is the inclusive last character of the current copy; for example,
            // start 100 with 50 characters gives 149.
            this.PositionEndCurrent = this.PositionStartCurrent + this.TextHtml.Length - 1;

            RefreshPosition((RowCount == 0));
            if (RowCount == 0)
            {//No row, no output
                WriteHtml("", this.PositionStartCurrent, this.TextHtml.Length);
            }
            else
            {
                RemoveTag();
            }
        }

        public void RefreshPosition(bool Reset)
        {
            //Reset = reinitialize the elements of the group to avoid writing them when removing upper tag
            for (int i = 0; i < HTMLTags.Count; i++)
            {
                // Reset sets child positions to 0; otherwise each child starts at this block's
                // start plus its PositionRelative.
                if (Reset)
                {
                    (HTMLTags[i] as HtmlTag).PositionStartCurrent = 0;
                }
                else
                {
                    (HTMLTags[i] as HtmlTag).PositionStartCurrent = this.PositionStartCurrent + (HTMLTags[i] as HtmlTag).HtmlTagEntity.PositionRelative;
                }
                if (HTMLTags[i] as HtmlTag is HtmlDataset)
                {
                    (HTMLTags[i] as HtmlDataset).RefreshPosition(Reset);
                }
            }
            return;
        }
        public void RemoveTag()
        {
            int PositionEnd = PositionStartCurrent + TextHtml.Length - HtmlTagEntityEnd.PositionLength;
            int PositionStart = PositionStartCurrent;
            // The closing marker is removed before the opening one, so the earlier removal cannot
            // move the position of the later one.
            WriteHtml("", PositionEnd, HtmlTagEntityEnd.PositionLength);
            WriteHtml("", PositionStart, HtmlTagEntity.PositionLength);
        }

        public void Next()
        {
            RowNo++;
            if (RowNo < _RowCount)
            {
                // Inserts a fresh copy right after the current one (length 0 replaces nothing),
                // then moves the window onto it: if the current copy spans 100 to 149, the next
                // spans 150 to 199.
                WriteHtml(TextHtml, this.PositionEndCurrent+1, 0);
                this.PositionStartCurrent = this.PositionEndCurrent + 1;
                this.PositionEndCurrent = this.PositionStartCurrent + this.TextHtml.Length - 1;

                RefreshPosition(false);
                RemoveTag();
            }
        }

        protected IDataDataset Get_DataSet()
        {
            return this.HtmlTagEntity.TemplateEntity.As<ITemplateDataset>().DataDataset;
        }
        #endregion
        #region ITagTemplateEntity Members

        ITemplateEntity ITagTemplateEntity.TemplateEntity
        {
            get { return GetTemplateEntity(); }
        }

        #endregion

        #region ITagDataset Members

        ITemplateEntity ITagDataset.TemplateEntity
        {
            get { return GetTemplateEntity(); }
        }

        IDataDataset ITagDataset.Dataset
        {
            get { return Get_DataSet(); }
        }
        #endregion
    }
}
