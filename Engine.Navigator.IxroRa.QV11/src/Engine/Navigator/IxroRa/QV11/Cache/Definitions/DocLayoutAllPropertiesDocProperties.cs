using System;
using System.Linq;
using System.Xml.Serialization;
using Garvovex.IxroRa11;

namespace Engine.Navigator.IxroRa.QV11.Cache.Definitions
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class DocLayoutAllPropertiesDocProperties : BaseElement, IDocumentProperties {
        
        private string fileNameField;
        
        private DocLayoutAllPropertiesDocPropertiesLocaleInfo localeInfoField;

        public string FileName
        {
            get => fileNameField;
            set => fileNameField = value;
        }

        public DocLayoutAllPropertiesDocPropertiesLocaleInfo LocaleInfo
        {
            get => localeInfoField;
            set => localeInfoField = value;
        }

        IArrayOfAlert IDocumentProperties.Alerts => throw new NotImplementedException();

        bool IDocumentProperties.AllowServerAlerts { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        bool IDocumentProperties.AllowServerAnnotation { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        bool IDocumentProperties.AllowServerBookmarks { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        bool IDocumentProperties.AllowServerObjects { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        bool IDocumentProperties.AllowServerReports { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        string IDocumentProperties.AppId_OBSOLETE => throw new NotImplementedException();

        string IDocumentProperties.Author => throw new NotImplementedException();

        IColorAreaDef IDocumentProperties.BkgColor => throw new NotImplementedException();

        IImagePresentation IDocumentProperties.BkgImageSettings => throw new NotImplementedException();

        bool IDocumentProperties.ClearedForNamedUserDocumentCal => throw new NotImplementedException();

        short IDocumentProperties.ClientGracefulMode { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        IArrayOfColorAreaDef IDocumentProperties.ColorMap => throw new NotImplementedException();

        bool IDocumentProperties.CompatibleFractile { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        string IDocumentProperties.Contact => throw new NotImplementedException();

        void IDocumentProperties.CopyFrom(IDocumentProperties _From)
        {
            throw new NotImplementedException();
        }

        string IDocumentProperties.Creator => throw new NotImplementedException();

        int IDocumentProperties.CurrentCompression => throw new NotImplementedException();

        int IDocumentProperties.CurrentFileFormat { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        object IDocumentProperties.Default => throw new NotImplementedException();

        IPopupProperties IDocumentProperties.DefaultAlertPopupProperties => throw new NotImplementedException();

        IPopupLayoutDef IDocumentProperties.DefaultAlertPopup_OBSOLETE => throw new NotImplementedException();

        IPopupProperties IDocumentProperties.DefaultBookmarkPopupProperties => throw new NotImplementedException();

        int IDocumentProperties.DefaultExportCharset { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        IPopupProperties IDocumentProperties.DefaultHelpPopupProperties => throw new NotImplementedException();

        IPopupLayoutDef IDocumentProperties.DefaultHelpPopup_OBSOLETE => throw new NotImplementedException();

        short IDocumentProperties.DefaultTextSearchMode { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        string IDocumentProperties.DefaultTheme { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        bool IDocumentProperties.DisableF1Help_OBSOLETE { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        bool IDocumentProperties.DisableLayoutUndo { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        bool IDocumentProperties.DisablePopupMenus { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        bool IDocumentProperties.DynamicReduceData { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        int IDocumentProperties.ElapsedSecondsBeforeClose { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        bool IDocumentProperties.EnableDynamicDataUpdate { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        bool IDocumentProperties.EnablePushFromServer { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        IBaseFont IDocumentProperties.Font_OBSOLETE => throw new NotImplementedException();

        int IDocumentProperties.FreeDays => throw new NotImplementedException();

        bool IDocumentProperties.GenerateLogfile { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        bool IDocumentProperties.HasCovertScript_OBSOLETE => throw new NotImplementedException();

        bool IDocumentProperties.HasWorkingDirectory { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        bool IDocumentProperties.HideUnavailableMenuOptions { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        int IDocumentProperties.IdleSecondsBeforeClose { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        bool IDocumentProperties.IgnoreInfoLost { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        bool IDocumentProperties.InhibitAggressiveQvdCleaning { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        bool IDocumentProperties.InitialSelection { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        double IDocumentProperties.LastReduceTime => throw new NotImplementedException();

        double IDocumentProperties.LastReloadTime => throw new NotImplementedException();

        string IDocumentProperties.LastReloadTimeAsString => throw new NotImplementedException();

        IArrayOfLineageInfo IDocumentProperties.Lineage => throw new NotImplementedException();

        ILocaleInfo IDocumentProperties.LocaleInfo => throw new NotImplementedException();

        short IDocumentProperties.LogfileIOMode { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        int IDocumentProperties.MaxCachedChartSize_OBSOLETE { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        short IDocumentProperties.MinimizedObjectStyle_OBSOLETE { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        int IDocumentProperties.ModuleSystemAccessIntended => throw new NotImplementedException();

        string IDocumentProperties.MyWorkingDirectory { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        string IDocumentProperties.NotClearedForNamedUserDocumentCalReason => throw new NotImplementedException();

        bool IDocumentProperties.OEMProtected => throw new NotImplementedException();

        object IDocumentProperties.OEM_IDS => throw new NotImplementedException();

        short IDocumentProperties.ObjectCaptionStyle { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        IArrayOfActionItemDef IDocumentProperties.OnActions_1_OBSOLETE => throw new NotImplementedException();

        IArrayOfActionItemDef IDocumentProperties.OnActions_2_OBSOLETE => throw new NotImplementedException();

        IArrayOfActionItemDef IDocumentProperties.OnActions_3_OBSOLETE => throw new NotImplementedException();

        string IDocumentProperties.OnMacro_1_OBSOLETE { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        string IDocumentProperties.OnMacro_2_OBSOLETE { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        string IDocumentProperties.OnMacro_3_OBSOLETE { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        IArrayOfActionItemDef IDocumentProperties.OnOpenActionItems => throw new NotImplementedException();

        string IDocumentProperties.OnOpenMacro_OBSOLETE { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        IArrayOfActionItemDef IDocumentProperties.OnPostReduceDataActionItems => throw new NotImplementedException();

        string IDocumentProperties.OnPostReduceDataMacro_OBSOLETE { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        IArrayOfActionItemDef IDocumentProperties.OnPostReloadActionItems => throw new NotImplementedException();

        string IDocumentProperties.OnPostReloadMacro_OBSOLETE { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        IArrayOfActionItemDef IDocumentProperties.OnSelectionActionItems => throw new NotImplementedException();

        string IDocumentProperties.OnSelectionMacro_OBSOLETE { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        int IDocumentProperties.OpenPicCloseOnClick { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        int IDocumentProperties.OpenPicCloseWhenLoaded { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        int IDocumentProperties.OpenPicTimeout { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        int IDocumentProperties.PreviousFileFormat { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        IPrinterOptions IDocumentProperties.PrintSheetSettings => throw new NotImplementedException();

        bool IDocumentProperties.ProhibitBinaryLoad { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        IPublisherSchedule IDocumentProperties.PublisherSchedule => throw new NotImplementedException();

        bool IDocumentProperties.SaveAsPrim => throw new NotImplementedException();

        string IDocumentProperties.Script { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        int IDocumentProperties.ScriptingEngine { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        short IDocumentProperties.SelectionAlpha { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        IArrayOfColorAreaDef IDocumentProperties.SelectionBgColor => throw new NotImplementedException();

        int IDocumentProperties.SelectionColors { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        IArrayOfColorAreaDef IDocumentProperties.SelectionFgColor => throw new NotImplementedException();

        int IDocumentProperties.SelectionStyle { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        short IDocumentProperties.ServerGracefulMode { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        bool IDocumentProperties.ShowTabRow { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        object IDocumentProperties.StateNames { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        bool IDocumentProperties.StrictDynamicReduction { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        bool IDocumentProperties.SuppressScriptProgressButtons { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        IBaseFont IDocumentProperties.TabRowActiveFont => throw new NotImplementedException();

        IColorAreaDef IDocumentProperties.TabRowBgColor => throw new NotImplementedException();

        IBaseFont IDocumentProperties.TabRowInactiveFont => throw new NotImplementedException();

        IPrinterOptions IDocumentProperties.TableViewerPrintSettings => throw new NotImplementedException();

        short IDocumentProperties.TabrowStyle { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        IThumbNailSettings IDocumentProperties.ThumbNailSettings => throw new NotImplementedException();

        int IDocumentProperties.TimerPollInterval { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        IBaseFont IDocumentProperties.TxBuFont => throw new NotImplementedException();

        bool IDocumentProperties.UseAjaxUI { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        bool IDocumentProperties.UseBkgImage { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        bool IDocumentProperties.UseMetaSectionAccessNames { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        bool IDocumentProperties.UsePassiveFtp { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        bool IDocumentProperties.UseWallpaperColor { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        IDocumentUserPermissions IDocumentProperties.UserPermissions => throw new NotImplementedException();

        double IDocumentProperties.UtcLastReloadTime => throw new NotImplementedException();

        string IDocumentProperties.VBModule { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        int IDocumentProperties.WarningDays => throw new NotImplementedException();

        bool IDocumentProperties.WasSavedAsPrim => throw new NotImplementedException();

        string IDocumentProperties.WindowTitle { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        IArrayOfEditorBreakpoint IDocumentProperties.breakpointList => throw new NotImplementedException();
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class DocLayoutAllPropertiesDocPropertiesLocaleInfo : BaseElement, ILocaleInfo {
        
        private string decimalSepField;
        
        private string thousandSepField;
        
        private string listSepField;
        
        private string moneyDecimalSepField;
        
        private string moneyThousandSepField;
        
        private int currentYearField;
        
        private string moneyFmtField;
        
        private string timeFmtField;
        
        private string dateFmtField;
        
        private string timestampFmtField;
        
        private DocLayoutAllPropertiesDocPropertiesLocaleInfoCalendarStrings calendarStringsField;

        ICalendarStrings ILocaleInfo.CalendarStrings => CalendarStrings;

        void ILocaleInfo.CopyFrom(ILocaleInfo _From)
        {
            throw new NotImplementedException();
        }

        object ILocaleInfo.Default => throw new NotImplementedException();

        public string DecimalSep
        {
            get => decimalSepField;
            set => decimalSepField = value;
        }

        public string ThousandSep
        {
            get => thousandSepField;
            set => thousandSepField = value;
        }

        public string ListSep
        {
            get => listSepField;
            set => listSepField = value;
        }

        public string MoneyDecimalSep
        {
            get => moneyDecimalSepField;
            set => moneyDecimalSepField = value;
        }

        public string MoneyThousandSep
        {
            get => moneyThousandSepField;
            set => moneyThousandSepField = value;
        }

        public int CurrentYear
        {
            get => currentYearField;
            set => currentYearField = value;
        }

        public string MoneyFmt
        {
            get => moneyFmtField;
            set => moneyFmtField = value;
        }

        public string TimeFmt
        {
            get => timeFmtField;
            set => timeFmtField = value;
        }

        public string DateFmt
        {
            get => dateFmtField;
            set => dateFmtField = value;
        }

        public string TimestampFmt
        {
            get => timestampFmtField;
            set => timestampFmtField = value;
        }

        public DocLayoutAllPropertiesDocPropertiesLocaleInfoCalendarStrings CalendarStrings
        {
            get => calendarStringsField;
            set => calendarStringsField = value;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class DocLayoutAllPropertiesDocPropertiesLocaleInfoCalendarStrings : BaseElement, ICalendarStrings {
        
        private string[] dayNamesField;
        
        private string[] monthNamesField;
        
        private string[] longDayNamesField;
        
        private string[] longMonthNamesField;

        void ICalendarStrings.CopyFrom(ICalendarStrings _From)
        {
            throw new NotImplementedException();
        }

        object ICalendarStrings.DayNames { get => DayNames.ToArray(); set => throw new NotImplementedException(); }
        object ICalendarStrings.Default => throw new NotImplementedException();
        object ICalendarStrings.LongDayNames { get => LongDayNames.ToArray(); set => throw new NotImplementedException(); }
        object ICalendarStrings.LongMonthNames { get => LongMonthNames.ToArray(); set => throw new NotImplementedException(); }
        object ICalendarStrings.MonthNames { get => MonthNames.ToArray(); set => throw new NotImplementedException(); }

        [System.Xml.Serialization.XmlArrayItemAttribute("String", IsNullable=false)]
        public string[] DayNames
        {
            get => dayNamesField;
            set => dayNamesField = value;
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("String", IsNullable=false)]
        public string[] MonthNames
        {
            get => monthNamesField;
            set => monthNamesField = value;
        }

        [System.Xml.Serialization.XmlArrayItemAttribute("String", IsNullable=false)]
        public string[] LongDayNames
        {
            get => longDayNamesField;
            set => longDayNamesField = value;
        }

        [System.Xml.Serialization.XmlArrayItemAttribute("String", IsNullable=false)]
        public string[] LongMonthNames
        {
            get => longMonthNamesField;
            set => longMonthNamesField = value;
        }
    }
}
