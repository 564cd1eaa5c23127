/*
 * Report tags link to a parent group, a data source and a data member, and accept PrepareOutput
 * callbacks that receive an XtraReportEx; groups also accept post-prepare callbacks.
 */
namespace JaldaRex.Reporting.ReportingApp.PixelPerfect
{
    delegate void PrepareOutput(XtraReportEx report);

    interface IReportTag
    {
        IReportTagGroup Parent { get; }
        SimpleDataSource DataSource { get; }
        string DataMember { get; }
        void AddPrepareOutput(PrepareOutput prepareOutput);
    }

    interface IReportTagGroup : IReportTag
    {
        void AddPostPrepareOutput(PrepareOutput prepareOutput);
    }
}
