/*
 * Shared constants and process-wide slots for the PixelPerfect reporting app: settable static
 * references to the app instance, the report format and the save-as list, plus the template and
 * output extension lists. It also holds a private array of types drawn from the DevExpress
 * libraries that the module imports.
 */
using System;
using JaldaRex.Reporting.Interfaces;
using DevExpress.XtraReports.Extensions;
using DevExpress.UserSkins;
using DevExpress.Charts.Model;
using DevExpress.CodeParser;
using DevExpress.Data;
using DevExpress.DataAccess;
using DevExpress.DataAccess.UI;
using DevExpress.Office;
using DevExpress.PivotGrid;
using DevExpress.Export;
using DevExpress.XtraRichEdit;
using DevExpress.Sparkline;
using DevExpress.Utils;
using DevExpress.Utils.UI;
using DevExpress.Xpo;
using DevExpress.XtraBars;
using DevExpress.XtraCharts;
using DevExpress.XtraCharts.Design;
using DevExpress.XtraCharts.Wizard;
using DevExpress.XtraEditors;
using DevExpress.XtraGauges.Base;
using DevExpress.XtraGauges.Presets.Localization;
using DevExpress.XtraGauges.Win;
using DevExpress.XtraGrid;
using DevExpress.XtraLayout;
using DevExpress.XtraNavBar;
using DevExpress.XtraPivotGrid;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports;
using DevExpress.XtraRichEdit.UI;
using DevExpress.XtraTreeList;
using DevExpress.XtraVerticalGrid;
using DevExpress.XtraWizard;

namespace JaldaRex.Reporting.ReportingApp.PixelPerfect.Support
{
    class Constants
    {
        /// <summary>
        /// Static, so one value is shared by all callers in the application domain; these slots
        /// stay null until something assigns them.
        /// </summary>
        public static ReportingApp ReportingApp { get; set; }

        public static IFileFormat ReportFormat { get; set; }

        public static IFileFormatList SaveAsFormats { get; set; }

        /// <summary>
        /// Kept with a leading dot because ReportingApp.CanOpenExtension compares entries directly
        /// with the result of Path.GetExtension.
        /// </summary>
        public static readonly string[] TemplateFormats = { ".npx" };

        public const string ReportFormatExtension = ".npx";

        /// <summary>
        /// Returned unchanged for every template by GetOutputFormats; the last entry equals
        /// PrintFormatExtension.
        /// </summary>
        public static readonly string[] OutputFormats =
            { ".pdf", ".html", ".xls", ".xlsx", ".png", ".gif", ".jpeg", ".tiff", ".print" };

        public const string PrintFormatExtension = ".print";

        public static readonly string TemplateEntityTitle = "_Title";

        /// <summary>
        /// A typeof for one type from each of many DevExpress assemblies makes the build keep
        /// references to those assemblies, and initializing Constants loads them; ResponseInfo and
        /// Argument each appear twice, which adds no further reference. The two AppearanceName
        /// entries are fully qualified because both imported namespaces declare that name, so the
        /// short name would be ambiguous.
        /// </summary>
        private static readonly Type[] DummyTypes =
        {
            typeof(ResponseInfo),
            typeof(BonusSkins),
            typeof(AreaSeries),
            typeof(AccessDeclaration),
            typeof(AsyncListDataControllerHelper),
            typeof(ConfigureDataConnectionEventArgs),
            typeof(WaitFormActivatorDesignTime),
            typeof(AzureCompatibility),
            typeof(BaseCalculationCreator),
            typeof(DataAwareExportOptionsFactory),
            typeof(Argument),
            typeof(AreaSparklineView),
            typeof(AboutForm12),
            typeof(CollectionEditor),
            typeof(AggregatedAttribute),
            typeof(Bar),
            typeof(Title),
            typeof(AnchorPointSeriesPointEditor),
            typeof(AnnotationPageTabCollection),
            typeof(AfterInitializationFormShowStrategy),
            typeof(GaugeCollection),
            typeof(GaugesPresetsLocalizer),
            typeof(ColorScheme),
            typeof(GridColumnSummaryItem),
            typeof(AllowSetIsModifiedHelper),
            typeof(Collection),
            typeof(AdomdMetaGetter),
            typeof(Accessor),
            typeof(BandKindAttribute),
            typeof(ResponseInfo),
            typeof(Argument),
            typeof(ChangeTableBorderColorItem),
            typeof(DevExpress.XtraTreeList.AppearanceName),
            typeof(BandInfo),
            typeof(DevExpress.XtraWizard.AppearanceName)
        };
    }
}
