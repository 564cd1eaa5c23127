/*
 * Base for objects tied to one Report. It passes that report's App up to AppObject and keeps the
 * report read-only.
 */
using JaldaRex.Reporting.ReportingApp.PixelPerfect.Base;

namespace JaldaRex.Reporting.ReportingApp.PixelPerfect
{
    internal abstract class ReportObject : AppObject<ReportingApp>
    {
        public ReportObject(Report report)
            : base(report.App)
        {
            Report = report;
        }

        public Report Report
        {
            get;
            private set;
        }
    }
}
