/*
 * Derives DPI from the "quality" entry; a missing or non-string entry passes null to the lookup.
 */
namespace Garvovex.Reporting.Engine.Messages
{
    public class SomethingReportOutputSettings : ReportOutputSettings
    {
        public int? Dpi => AdvancedSettingsResources.GetPrinterDpiFromQualityString(Properties.TryGetValue("quality", out object value) ? value as string : null);
    }
}
