/*
 * Report output settings that derive a DPI from the "quality" entry of Properties, using the
 * rendered-output table.
 */
namespace Garvovex.Reporting.Engine.Messages {
    public class OfficeReportOutputSettings : ReportOutputSettings {
        public int? Dpi {
            // Never null: a missing entry or a non-string value gives 96, the Normal value.
            get {
                object quality;
                if (Properties.TryGetValue(AdvancedSettingsResources.QualityProperty, out quality)) {
                    var strQuality = quality as string;
                    return AdvancedSettingsResources.GetDpiFromQualityString(strQuality);
                }
                return AdvancedSettingsResources.GetDpiFromQualityString(AdvancedSettingsResources.QualityNormal);
            }
        }
    }
}
