/*
 * Represents a template dataset as a tag in the report's tag tree. When it is constructed, it
 * registers its data member as a detail list in the shared data source and adds itself to the tag
 * store. Row iteration is driven from outside through ITagDataset. First builds or reuses an array
 * of RowCount empty cache records under this tag's cache key through the parent, sets the cursor
 * to row 0 and restarts the child tags. Next advances the cursor. CurrentCache hands child tags
 * the record at the cursor, so First must run before any read.
 */
using System;
using System.Linq;
using DevExpress.XtraReports.UI;
using JaldaRex.Reporting.Interfaces;

namespace JaldaRex.Reporting.ReportingApp.PixelPerfect
{
    internal class ReportTagDataset : ReportTagRecordGroup, ITagDataset, ITagTemplateEntity, IReportTagTemplateEntity<ITemplateDataset>
    {
        /// <summary>
        /// Template entity wrapped by this tag; every TemplateEntity accessor returns it, and
        /// ITagDataset.Dataset reads its data-side dataset.
        /// </summary>
        readonly ITemplateDataset dataset;

        /// <summary>
        /// One cache record per row of the current group, set in First and dropped by
        /// ResetGroupProduction.
        /// </summary>
        SimpleDataSource.CacheRecord[] records;

        /// <summary>
        /// Cursor into records: -1 until First sets it to 0, then raised by one on each Next.
        /// </summary>
        int rowIdx = -1;

        public ReportTagDataset(ReportTagStore tagStore, ReportTagRecordGroup parent, ITemplateDataset dataset, string dataMember)
            : base(parent, dataMember, false)
        {
            this.dataset = dataset;
            
            // Registers the data member as a detail list of type ITemplateDataset bound to this
            // tag's cache key, so the schema exists before any rows do.
            DataSource.AddDataset(DataMember, typeof(ITemplateDataset), this.cacheKey);
            tagStore.AddTag(this);
        }

        protected override void PrepareOutput()
        {
        }

        protected override void PostPrepareOutput()
        {
        }

        protected override void Produce()
        {
        }

        protected override void FinalizeOutput()
        {
        }

        protected override void ResetGroupProduction()
        {
            records = null;
        }

        public override SimpleDataSource.CacheRecord CurrentCache
        {
            get
            {
                return this.records[this.rowIdx];
            }
        }

        public ITemplateDataset TemplateEntity
        {
            get
            {
                return this.dataset;
            }
        }

        #region ITagDataset Members

        IDataDataset ITagDataset.Dataset
        {
            get { return dataset.DataDataset; }
        }

        void ITagDataset.First(int RowCount)
        {
            // For a RowCount of 3 the factory builds three new records; a negative RowCount is
            // clamped to 0 and gives an empty array.
            ReportTagRecordGroupHelper.GenerateChildCache(Parent, cacheKey, ref records,
                () => (from i in Enumerable.Range(0,Math.Max(0,RowCount))
                       select new SimpleDataSource.CacheRecord()).ToArray());

            this.rowIdx = 0;
            ResetChildrenProduction();
        }

        void ITagDataset.Next()
        {
            ++this.rowIdx;
            ResetChildrenProduction();
        }

        ITemplateEntity ITagDataset.TemplateEntity
        {
            get
            {
                return TemplateEntity;
            }
        }

        #endregion

        #region ITagTemplateEntity Members

        ITemplateEntity ITagTemplateEntity.TemplateEntity
        {
            get
            {
                return this.TemplateEntity;
            }
        }

        #endregion

        #region IReportTagTemplateEntity Members

        ITemplateEntity IReportTagTemplateEntity.TemplateEntity
        {
            get
            {
                return this.TemplateEntity;
            }
        }

        #endregion
    }
}
