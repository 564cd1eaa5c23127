/*
 * Maps quality level strings to resolutions, with one table for rendered output and one for
 * printers. Matching is exact and case-sensitive, so an unknown, misspelled or null level gets the
 * Normal value.
 */
namespace Garvovex.Reporting.Engine.Messages {

    public static class AdvancedSettingsResources {
        public const string QualityProperty = "quality";
        public const string QualityNormal = "Normal";
        public const string QualityHigh = "High";
        public const string QualityVeryHigh = "Veryhigh";

        /// <summary>
        /// Example: "High" gives 192, but "high" matches no case and gives 96.
        /// </summary>
        public static int GetDpiFromQualityString(string qualityLevel) {
            switch (qualityLevel) {
                case QualityNormal:
                default:
                    return 96;
                case QualityHigh:
                    return 192;
                case QualityVeryHigh:
                    return 384;
            }
        }

        /// <summary>
        /// Printer table: 300, 600 and 900 for the three levels, and 300 for anything else.
        /// </summary>
        public static int GetPrinterDpiFromQualityString(string qualityLevel) {
            switch (qualityLevel) {
                case QualityNormal:
                default:
                    return 300;
                case QualityHigh:
                    return 600;
                case QualityVeryHigh:
                    return 900;
            }
        }
    }
}
