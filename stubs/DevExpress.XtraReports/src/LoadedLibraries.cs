// Stands in for one type of each DevExpress library that the PixelPerfect app names only to make the
// runtime load that library (Constants.DummyTypes). Here all of them live in this one assembly; the
// types carry no behaviour because nothing calls them.
using System;

namespace DevExpress.XtraReports.Extensions { public class ResponseInfo { } }
namespace DevExpress.UserSkins { public class BonusSkins { } }
namespace DevExpress.Charts.Model { public class AreaSeries { } }
namespace DevExpress.CodeParser { public class AccessDeclaration { } }
namespace DevExpress.Data { public class AsyncListDataControllerHelper { } }
namespace DevExpress.DataAccess { public class ConfigureDataConnectionEventArgs : EventArgs { } }
namespace DevExpress.DataAccess.UI { public class WaitFormActivatorDesignTime { } }
namespace DevExpress.Office { public class AzureCompatibility { } }
namespace DevExpress.PivotGrid { public class BaseCalculationCreator { } }
namespace DevExpress.Export { public class DataAwareExportOptionsFactory { } }
namespace DevExpress.XtraRichEdit { public class Argument { } }
namespace DevExpress.Sparkline { public class AreaSparklineView { } }
namespace DevExpress.Utils { public class AboutForm12 { } }
namespace DevExpress.Utils.UI { public class CollectionEditor { } }
namespace DevExpress.Xpo { public class AggregatedAttribute : Attribute { } }
namespace DevExpress.XtraBars { public class Bar { } }
namespace DevExpress.XtraCharts { public class Title { } }
namespace DevExpress.XtraCharts.Design { public class AnchorPointSeriesPointEditor { } }
namespace DevExpress.XtraCharts.Wizard { public class AnnotationPageTabCollection { } }
namespace DevExpress.XtraEditors { public class AfterInitializationFormShowStrategy { } }
namespace DevExpress.XtraGauges.Base { public class GaugeCollection { } }
namespace DevExpress.XtraGauges.Presets.Localization { public class GaugesPresetsLocalizer { } }
namespace DevExpress.XtraGauges.Win { public class ColorScheme { } }
namespace DevExpress.XtraGrid { public class GridColumnSummaryItem { } }
namespace DevExpress.XtraLayout { public class AllowSetIsModifiedHelper { } }
namespace DevExpress.XtraNavBar { public class Collection { } }
namespace DevExpress.XtraPivotGrid { public class AdomdMetaGetter { } }
namespace DevExpress.XtraPrinting { public class Accessor { } }
namespace DevExpress.XtraReports { public class BandKindAttribute : Attribute { } }
namespace DevExpress.XtraRichEdit.UI { public class ChangeTableBorderColorItem { } }
namespace DevExpress.XtraTreeList { public class AppearanceName { } }
namespace DevExpress.XtraVerticalGrid { public class BandInfo { } }
namespace DevExpress.XtraWizard { public class AppearanceName { } }
