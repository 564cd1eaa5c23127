/*
 * Root tag of the tag tree, built with no parent. It owns a lazily created SimpleDataSource, which
 * it attaches to the output report. It wraps preparation in BeginUpdate in PrepareOutput and
 * EndUpdate in PostPrepareOutput, so the two must run as a pair. Its own production, finalization
 * and group reset steps do nothing.
 */
using JaldaRex.Reporting.ReportingApp.PixelPerfect.Support;

namespace JaldaRex.Reporting.ReportingApp.PixelPerfect
{
    internal class ReportTagReport : ReportTagRecordGroup
    {
        #region Private section

        private SimpleDataSource.CacheRecord currentCache;
        private SimpleDataSource dataSource;

        #endregion

        #region Constructors

        public ReportTagReport(Report templateReport)
            : base(templateReport, null, false)
        {
        }

        #endregion

        #region Execution section

        protected override void PrepareOutput()
        {
            // Clears cached records before the data source is attached, so the new output does not
            // start from earlier results.
            DataSource.ClearCache();
            Output.XtraReport.BeginUpdate();
            Output.XtraReport.DataSource = DataSource;
        }

        protected override void PostPrepareOutput()
        {
            Output.XtraReport.EndUpdate();
        }

        protected override void Produce()
        {
            return;
        }

        protected override void FinalizeOutput()
        {
            return;
        }

        protected override void ResetGroupProduction()
        {
            return;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Created on first access and then reused, so every caller shares one instance.
        /// </summary>
        public override SimpleDataSource DataSource
        {
            get { return dataSource ?? (dataSource = new SimpleDataSource()); }
        }

        /// <summary>
        /// Element 0 of the data source, read through IList on first access and kept; later calls
        /// return that same record even if the list changes.
        /// </summary>
        public override SimpleDataSource.CacheRecord CurrentCache
        {
            get { return currentCache ?? (currentCache = (SimpleDataSource.CacheRecord)((System.Collections.IList)DataSource)[0]); }
        }

        #endregion
    }

}
