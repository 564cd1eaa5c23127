/*
 * Represents a template table as a tag group whose production state is a lazily built array of
 * cache records that column tags fill. Creating one registers its data member as a dataset in the
 * data source and adds the tag to the store. The lifecycle hooks are empty, and resetting drops
 * the array so the next TableData read builds a new one.
 */
using JaldaRex.Reporting.ReportingApp.PixelPerfect.Support;
using JaldaRex.Reporting.Interfaces;
using DevExpress.XtraReports.UI;
using static JaldaRex.Reporting.ReportingApp.PixelPerfect.SimpleDataSource;
using JaldaRex.Reporting.ReportingApp.PixelPerfect.Base;


namespace JaldaRex.Reporting.ReportingApp.PixelPerfect
{
    class ReportTagTable : ReportTagGroup, IReportTagTemplateEntity<ITemplateTable>
    {
        private CacheRecordArray tableData;

        static ReportTagTable()
        {
            ReportTagStore.RegisterTagInfo<ReportTagTable>(true);
        }

        public ReportTagTable(ReportTagStore tagStore, ReportTagRecordGroup parent, ITemplateTable templateTable)
            : base(parent, templateTable.Name, true)
        {    
            TemplateEntity = templateTable;
            DataSource.AddDataset(DataMember, typeof(ITemplateTable), cacheKey);
            tagStore.AddTag(this);
        }

        public new ReportTagRecordGroup Parent { get { return (ReportTagRecordGroup)base.Parent; } }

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
            tableData = null;
        }

        public CacheRecordArray TableData
        {
            get
            {
                // Creates the array on first access and attaches it to the parent record group's
                // current cache under this table's key on every read.
                return Parent.GenerateChildCache(cacheKey, ref tableData, () => new CacheRecordArray());
            }
        }

        public ITemplateTable TemplateEntity { get; private set; }
        ITemplateEntity IReportTagTemplateEntity.TemplateEntity { get { return TemplateEntity; } }
    }
}
