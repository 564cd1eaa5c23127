/*
 * Base for tags that own child tags: it holds the child list, cascades production resets down the
 * tree and runs post-prepare callbacks registered through IReportTagGroup before the subclass's
 * own post-prepare step.
 */
using DevExpress.XtraReports.UI;
using JaldaRex.Reporting.Interfaces;
using JaldaRex.Reporting.ReportingApp.PixelPerfect.Support;
using System.Collections.Generic;


namespace JaldaRex.Reporting.ReportingApp.PixelPerfect
{
    abstract class ReportTagGroup : ReportTag, ITagGroup, IReportTagGroup
    {
        /// <summary>
        /// Callbacks added through AddPostPrepareOutput, run in insertion order with the output's
        /// XtraReport.
        /// </summary>
        private readonly List<PrepareOutput> postPrepareOutputs = new List<PrepareOutput>();

        protected ReportTagGroup(Report report, string dataMember, bool bindUnderParent)
            : base(report, dataMember, bindUnderParent)
        {
            Tags = new ReportTagList<ReportingApp>(App);
        }

        protected ReportTagGroup(ReportTagGroup parent, string dataMember, bool bindUnderParent)
            : base(parent, dataMember, bindUnderParent)
        {
            Tags = new ReportTagList<ReportingApp>(App);
        }

        public TagList Tags { get; private set; }

        /// <summary>
        /// Resets this group's own state first, then each direct child; child groups repeat this,
        /// so one call clears the whole subtree.
        /// </summary>
        public override void ResetProduction()
        {
            ResetGroupProduction();
            ResetChildrenProduction();
        }

        protected void ResetChildrenProduction()
        {
            // Each child must be a ReportTag, otherwise the cast throws.
            int count = ((ITagList)Tags).Count;
            for (int i = 0; i < count; i++)
                ((ReportTag)((ITagList)Tags)[i]).ResetProduction();
        }

        void ITagGroup.FinalizeOutput()
        {
            FinalizeOutput();
        }

        void ITagGroup.PostPrepareOutput()
        {
            // Callbacks run before the subclass hook, so the hook sees any changes they made to
            // the report.
            foreach (var prepareOutput in postPrepareOutputs)
                prepareOutput(this.Output.XtraReport);

            PostPrepareOutput();
        }

        protected abstract void PostPrepareOutput();
        protected abstract void FinalizeOutput();
        protected abstract void ResetGroupProduction();

        void IReportTagGroup.AddPostPrepareOutput(PrepareOutput prepareOutput)
        {
            if (prepareOutput != null)
                postPrepareOutputs.Add(prepareOutput);
        }
    }
}
