// Stands in for the IxroRa BI host's COM interop assembly: the dispatch interfaces of its type library
// (documents, sheets, sheet objects, fields, variables and their property bags), with the members the
// JaldaRex IxroRa adapter implements or calls. The shapes are read from the adapter's own code.
using System;

namespace Garvovex.IxroRa11
{
    public partial interface Global
    {
        Doc ActiveDocument();
        bool AvqInitServer(string _view, object _onRepaint);
        Doc CreateDoc();
        IReport CreateEmptyReport();
        int DeleteEfsFiles(string _BundleFileName, string _EmbeddedFileMask);
        void DisableCtlBrk();
        void EnableCtlBrk();
        int GetAffinity(int _CoreNo);
        int GetCachePercentage();
        double GetCommittedMemory();
        double GetCpuMilliseconds();
        object GetDocumentInfo(string _Path);
        IReturn13 GetDocumentThumbNailEx(string _Path, string _EmbeddedFile);
        IReturn11 GetEfsToc(string _BundleFileName, string _SearchMask);
        double GetElapsedMilliseconds();
        IRect GetEmptyRect();
        string GetMajorVersionDate();
        int GetProcessId();
        IApplicationProperties GetProperties();
        short GetRunLevel();
        IArrayOfDocListEntry GetServerDocList(string _Server);
        IColorAreaDef GetSolidColorArea(short _Red, short _Green, short _Blue);
        double GetTotalPhysicalMemory();
        IUserPreferences GetUserPreferences();
        string InputBox(string _Label, string _DefaultValue);
        string InputBoxEx(string _Label, string _DefaultValue);
        bool Launch(string _Application, string _Parameters);
        bool LoadNewerDoc();
        int MsgBox(string _str, int _Type);
        string OSName();
        string OSVersion();
        Doc OpenDoc(string _DocName, string _UserName, string _Password, string _Serial);
        Doc OpenDocEx(string _DocName, short _AccessMode, bool _AllowDialog, string _UserName, string _Password, string _Serial, bool _NoData, bool _UseDocStartState);
        bool PerformLef();
        bool PerformRegistration();
        string QTProduct();
        void Quit(int _ExitCode);
        string QvVersion();
        IReturn12 ReadEfsFile(string _BundleFileName, string _EmbeddedFile);
        void Refresh();
        int RemoveAllBuffers();
        void RevokeClassObjects();
        int ScreenHeight();
        int ScreenWidth();
        int SetAffinity(int _CoreNo, int _Mode);
        void SetCachePercentage(int _Percentage);
        void SetProperties(IApplicationProperties _Properties);
        void SetUserPreferences(IUserPreferences _Preferences);
        void ShowBookmarksBar(int _Mode);
        void ShowDesignBar(int _Mode);
        void ShowMenuBar(int _Mode);
        void ShowNavigationBar(int _Mode);
        bool ShowSelectionWindow(bool _Show);
        void ShowSheetsBar(int _Mode);
        void ShowStandardBar(int _Mode);
        void ShowStatusBar(bool _Show);
        void Sleep(int _MilliSec);
        bool WaitForIdle(int _MilliSecTimeout);
        bool WriteEfsFile(string _BundleFileName, string _EmbeddedFile, object _Content_ArrayOfByte);
        string XmlUpdate(string _cmd);
    }

    public partial interface Sheet
    {
        void Activate();
        void ActivateAll();
        void AdjustOffScreenObjects();
        void ApplyTheme(string _FileName);
        void ApplyZoomToAllSheets();
        bool CalanvaLix();
        bool CanResizeMove();
        void Close();
        bool CopyBitmapToClipboard(bool _DrawBackground);
        Graph CreateBarChart();
        BookmarkObject CreateBookmarkObject();
        Button CreateButton();
        Graph CreateComboChart();
        Container CreateContainer();
        CurrentSelection CreateCurrentSelectionBox();
        CustomObject CreateCustomObject();
        Graph CreateGaugeChart();
        Graph CreateGridChart();
        InputBox CreateInputBox();
        LineArrow CreateLineArrowObject();
        Graph CreateLineChart();
        ListBox CreateListBox();
        MultiBox CreateMultiBox();
        void CreateObjectFromXmlPropertiesFile(string _FileName);
        Graph CreatePieChart();
        PivotTableBox CreatePivotTable();
        Graph CreateRadarChart();
        Graph CreateScatterChart();
        SearchObject CreateSearchObject();
        Slider CreateSlider();
        StatisticsBox CreateStatisticsBox();
        StraightTableBox CreateStraightTable();
        PivotTableBox CreateSystemTable();
        TableBox CreateTableBox();
        TextObject CreateTextObject();
        void DeactivateAll();
        void Demote();
        bool DialogPrint();
        bool DialogProperties(int _Page);
        bool ExportBitmapToFile(string _FileName, bool _DrawBackground);
        void FitZoomToWindow();
        object GetActiveSheetObjects();
        object GetButtons();
        object GetCurrentSelectionBoxes();
        object GetCurrentSelections();
        object GetGraphs();
        object GetInputBoxes();
        object GetLineArrowObjects();
        object GetListBoxes();
        object GetMultiBoxes();
        IArrayOfColorAreaDef GetPalette();
        object GetPivotTableBoxes();
        int GetPosition();
        ISheetProperties GetProperties();
        object GetSheetObjects();
        object GetStatisticsBoxes();
        object GetStraightTableBoxes();
        object GetTableBoxes();
        object GetTextObjects();
        bool IsActive();
        int NoOfSheetObjects();
        bool Print(bool _DrawBackground);
        bool PrintOut(bool _DrawBackground);
        void Promote();
        void RearrangeSheetObjects();
        void Remove();
        void SetFont(IBaseFont _Font);
        void SetLayer(short _z);
        void SetPalette(IArrayOfColorAreaDef _Pal);
        void SetPosition(int _Position);
        void SetProperties(ISheetProperties __Properties);
        bool SetWallpaper(string _Path, int _ShowMode);
        SheetObject SheetObjects(string _NameOrNumber);
    }

    public partial interface GraphBasics
    {
        void Activate();
        void ActivateAlso();
        int AddBarOffsetExpression(string _Definition, int _ParentExp);
        int AddBkgColorExpression(string _Definition, int _ParentExp);
        int AddDimension(string _Name);
        int AddErrorExpression(string _Definition, int _Type, int _ParentExp);
        int AddExpression(string _Definition);
        int AddExpressionGaugeSegment(int _ExpNo, string _Name, string _Value, IColorAreaDef _Color);
        int AddGaugeSegment(string _Name, string _Value, IColorAreaDef _Color);
        int AddGroupDimension(string _Group);
        int AddLineStyleExpression(string _Definition, int _ParentExp);
        int AddPiePopoutExpression(string _Definition, int _ParentExp);
        int AddShowValueExpression(string _Definition, int _ParentExp);
        int AddStockExpression(string _Definition, int _Type, int _ParentExp);
        int AddTextColorExpression(string _Definition, int _ParentExp);
        int AddTextFormatExpression(string _Definition, int _ParentExp);
        int AddVariable(string _Name);
        void ApplyTheme(string _FileName);
        void Attach();
        bool CanPrint();
        bool ClearMemberFields(bool _SoftLock);
        void Close();
        bool CopyBitmapToClipboard();
        bool CopyTableToClipboard(bool _IncludeLabels);
        bool CopyTextToClipboard();
        bool CopyValuesToClipboard();
        IReturn2 DbGetTableData(object _Columns_ArrayOfInt, object _ForceText_ArrayOfBool, int _StartRow, int _NoOfRows);
        IReturn1 DbGetTableInfo();
        bool DbIsTable();
        void Deactivate();
        void Detach();
        bool DialogPrint();
        bool DialogProperties(int _Page);
        void Export(string _FileName, string _Separator, int _CodePage, bool _Append);
        bool ExportBitmapToFile(string _FileName);
        bool ExportEx(string _FileName, int _Mode, bool _Append, string _Separator, int _CodePage);
        void ExportHtml(string _FileName);
        ICaption GetCaption();
        Doc GetDoc();
        IFrame GetFrameDef();
        int GetObjectCalcTime();
        string GetObjectId();
        int GetObjectMemoryUsage();
        short GetObjectType();
        IArrayOfColorAreaDef GetPalette();
        IPrinterOptions GetPrintOptions();
        IRect GetRect();
        object GetRelevantSelections();
        object GetReplacementObject();
        Sheet GetSheet();
        short GetStatus();
        string GetTableAsText(bool _IncludeLabels);
        int GetZedLevel();
        bool IsActive();
        bool IsMaximized();
        bool IsMinimized();
        void Maximize();
        void Minimize();
        bool MoveToSheet_OBSOLETE(string _SheetId);
        bool Print();
        bool PrintEx(string _PrinterName, bool _ShowPrinterDlg);
        bool PrintOut();
        int RemoveDimension(int _index);
        int RemoveExpression(int _index);
        int RemoveVariable(int _index);
        void Restore();
        int SendToExcel();
        void ServerSideExport(string _Path, string _Separator, int _CodePage, bool _Append);
        void ServerSideExportEx(string _Path, string _Separator, int _Mode, int _CodePage, bool _Append);
        void SetBorder(IFrame _Frame);
        bool SetChartType(int _ChartType);
        void SetFont(IBaseFont _Font);
        void SetFrame(IFrame _Frame, bool _RectsAlso, object _Parts_ArrayOfDoChangeIdx);
        void SetFrameDef(IFrame _Frame);
        void SetLayer(short _Level);
        void SetPalette(IArrayOfColorAreaDef _Pal);
        void SetPrintOptions(IPrinterOptions _Opt);
        void SetProperties(IGraphProperties _Properties);
        void SetRect(IRect _WinRect);
        void WriteXmlPropertiesFile(string _FileName);
    }

    public partial interface StraightTableBox
    {
        void Activate();
        void ActivateAlso();
        int AddBarOffsetExpression(string _Definition, int _ParentExp);
        int AddBkgColorExpression(string _Definition, int _ParentExp);
        int AddDimension(string _Name);
        int AddErrorExpression(string _Definition, int _Type, int _ParentExp);
        int AddExpression(string _Definition);
        int AddExpressionGaugeSegment(int _ExpNo, string _Name, string _Value, IColorAreaDef _Color);
        int AddGaugeSegment(string _Name, string _Value, IColorAreaDef _Color);
        int AddGroupDimension(string _Group);
        int AddLineStyleExpression(string _Definition, int _ParentExp);
        int AddPiePopoutExpression(string _Definition, int _ParentExp);
        int AddShowValueExpression(string _Definition, int _ParentExp);
        int AddStockExpression(string _Definition, int _Type, int _ParentExp);
        int AddTextColorExpression(string _Definition, int _ParentExp);
        int AddTextFormatExpression(string _Definition, int _ParentExp);
        int AddVariable(string _Name);
        void AppendExport(string _Path, string _Separator, int _CodePage);
        void ApplyTheme(string _FileName);
        void Attach();
        bool CanPrint();
        bool ClearMemberFields(bool _SoftLock);
        void Close();
        bool CopyBitmapToClipboard();
        bool CopyTableToClipboard(bool _IncludeLabels);
        bool CopyTextToClipboard();
        bool CopyValuesToClipboard();
        IReturn2 DbGetTableData(object _Columns_ArrayOfInt, object _ForceText_ArrayOfBool, int _StartRow, int _NoOfRows);
        IReturn1 DbGetTableInfo();
        bool DbIsTable();
        void Deactivate();
        void Detach();
        bool DialogPrint();
        bool DialogProperties(int _Page);
        void EqualPixWidths(int _RulingColumn);
        void Export(string _FileName, string _Separator, int _CodePage, bool _Append);
        void ExportBiff(string _Path);
        bool ExportBitmapToFile(string _FileName);
        bool ExportEx(string _FileName, int _Mode, bool _Append, string _Separator, int _CodePage);
        void ExportHtml(string _FileName);
        int ExportXml(string _Path, int _CodePage);
        void GeneralSelect(IArrayOfRect _Selection);
        ICalculationLimits GetCalculationLimits();
        ICaption GetCaption();
        IRCCell GetCell(int _Row, int _Column);
        IArrayOfArrayOfRCCell GetCells(IRect _Rect);
        IArrayOfArrayOfRCCell GetCells2(int _Left, int _Top, int _Width, int _Height);
        int GetColumnCount();
        Doc GetDoc();
        Field GetField(int _Col);
        IFrame GetFrameDef();
        int GetNoOfRows();
        int GetObjectCalcTime();
        string GetObjectId();
        int GetObjectMemoryUsage();
        short GetObjectType();
        IArrayOfColorAreaDef GetPalette();
        IPrinterOptions GetPrintOptions();
        IRect GetRect();
        object GetRelevantSelections();
        object GetReplacementObject();
        int GetRowCount();
        Sheet GetSheet();
        short GetStatus();
        string GetTableAsText(bool _IncludeLabels);
        IRCTableInfo GetTableInfo();
        int GetZedLevel();
        bool IsActive();
        bool IsMaximized();
        bool IsMinimized();
        void Maximize();
        void Minimize();
        void MoveColumn(short _Src, short _Dst);
        void MoveDimension(short _Src, short _Dst);
        void MoveExpression(short _Src, short _Dst);
        bool MoveToSheet_OBSOLETE(string _SheetId);
        bool Print();
        bool PrintEx(string _PrinterName, bool _ShowPrinterDlg);
        bool PrintOut();
        int RemoveDimension(int _index);
        int RemoveExpression(int _index);
        int RemoveVariable(int _index);
        void ResetInputFieldValues(short _ResetMode, int _Col, int _Row);
        void Restore();
        int SendToExcel();
        void ServerSideExport(string _Path, string _Separator, int _CodePage, bool _Append);
        void ServerSideExportEx(string _Path, string _Separator, int _Mode, int _CodePage, bool _Append);
        void SetBorder(IFrame _Frame);
        void SetCalculationLimits(ICalculationLimits _CalculationLimits);
        bool SetChartType(int _ChartType);
        void SetFont(IBaseFont _Font);
        void SetFrame(IFrame _Frame, bool _RectsAlso, object _Parts_ArrayOfDoChangeIdx);
        void SetFrameDef(IFrame _Frame);
        void SetInputFieldCell(int _Row, int _Col, string _Value);
        void SetLayer(short _Level);
        void SetPalette(IArrayOfColorAreaDef _Pal);
        void SetPixWidths(int _ColOffset, object _PixWidths_ArrayOfShort);
        void SetPixWidths_Horizontal(bool _Dim, short _PixWidths);
        void SetPrintOptions(IPrinterOptions _Opt);
        void SetProperties(IGraphProperties _Properties);
        void SetRect(IRect _WinRect);
        short SortBy(int _Col);
        void WriteXmlPropertiesFile(string _FileName);
    }

    public partial interface PivotTableBox
    {
        void Activate();
        void ActivateAlso();
        int AddBarOffsetExpression(string _Definition, int _ParentExp);
        int AddBkgColorExpression(string _Definition, int _ParentExp);
        int AddDimension(string _Name);
        int AddErrorExpression(string _Definition, int _Type, int _ParentExp);
        int AddExpression(string _Definition);
        int AddExpressionGaugeSegment(int _ExpNo, string _Name, string _Value, IColorAreaDef _Color);
        int AddGaugeSegment(string _Name, string _Value, IColorAreaDef _Color);
        int AddGroupDimension(string _Group);
        int AddLineStyleExpression(string _Definition, int _ParentExp);
        int AddPiePopoutExpression(string _Definition, int _ParentExp);
        int AddShowValueExpression(string _Definition, int _ParentExp);
        int AddStockExpression(string _Definition, int _Type, int _ParentExp);
        int AddTextColorExpression(string _Definition, int _ParentExp);
        int AddTextFormatExpression(string _Definition, int _ParentExp);
        int AddVariable(string _Name);
        void AppendExport(string _Path, string _Separator, int _CodePage);
        void ApplyTheme(string _FileName);
        void Attach();
        bool CanPrint();
        bool ClearMemberFields(bool _SoftLock);
        void Close();
        void CollapseLeft_OBSOLETE(int _Row, int _Col, bool _All);
        void CollapseTop_OBSOLETE(int _Row, int _Col, bool _All);
        bool CopyBitmapToClipboard();
        bool CopyTableToClipboard(bool _IncludeLabels);
        bool CopyTextToClipboard();
        bool CopyValuesToClipboard();
        IReturn2 DbGetTableData(object _Columns_ArrayOfInt, object _ForceText_ArrayOfBool, int _StartRow, int _NoOfRows);
        IReturn1 DbGetTableInfo();
        bool DbIsTable();
        void Deactivate();
        void Detach();
        bool DialogPrint();
        bool DialogProperties(int _Page);
        void EqualPixWidth(int _RulingColumn);
        void ExpandLeft_OBSOLETE(int _Row, int _Col, bool _All);
        void ExpandTop_OBSOLETE(int _Row, int _Col, bool _All);
        void Export(string _FileName, string _Separator, int _CodePage, bool _Append);
        void ExportBiff(string _Path);
        bool ExportBitmapToFile(string _FileName);
        bool ExportEx(string _FileName, int _Mode, bool _Append, string _Separator, int _CodePage);
        void ExportHtml(string _FileName);
        int ExportXml(string _Path, int _CodePage);
        ICalculationLimits GetCalculationLimits();
        ICaption GetCaption();
        IRCCell GetCell(int _Row, int _Column);
        IArrayOfArrayOfRCCell GetCells(IRect _Rect);
        IArrayOfArrayOfRCCell GetCells2(int _Left, int _Top, int _Width, int _Height);
        int GetColumnCount();
        Doc GetDoc();
        IFrame GetFrameDef();
        int GetObjectCalcTime();
        string GetObjectId();
        int GetObjectMemoryUsage();
        short GetObjectType();
        IArrayOfColorAreaDef GetPalette();
        IReturn3 GetPixWidths(int _ColOffs, int _NoOfColumns);
        IPrinterOptions GetPrintOptions();
        IRect GetRect();
        object GetRelevantSelections();
        object GetReplacementObject();
        int GetRowCount();
        Sheet GetSheet();
        short GetStatus();
        string GetTableAsText(bool _IncludeLabels);
        IRCTableInfo GetTableInfo();
        int GetZedLevel();
        bool IsActive();
        bool IsMaximized();
        bool IsMinimized();
        void Maximize();
        void Minimize();
        bool MoveToSheet_OBSOLETE(string _SheetId);
        bool Print();
        bool PrintEx(string _PrinterName, bool _ShowPrinterDlg);
        bool PrintOut();
        int RemoveDimension(int _index);
        int RemoveExpression(int _index);
        int RemoveVariable(int _index);
        void ResetInputFieldValues(short _ResetMode, int _Col, int _Row);
        void Restore();
        int SendToExcel();
        void ServerSideExport(string _Path, string _Separator, int _CodePage, bool _Append);
        void ServerSideExportEx(string _Path, string _Separator, int _Mode, int _CodePage, bool _Append);
        void SetBorder(IFrame _Frame);
        void SetCalculationLimits(ICalculationLimits _CalculationLimits);
        bool SetChartType(int _ChartType);
        void SetFont(IBaseFont _Font);
        void SetFrame(IFrame _Frame, bool _RectsAlso, object _Parts_ArrayOfDoChangeIdx);
        void SetFrameDef(IFrame _Frame);
        void SetInputFieldCell(int _Row, int _Col, string _Value);
        void SetLayer(short _Level);
        void SetPalette(IArrayOfColorAreaDef _Pal);
        void SetPixWidth(int _Col, short _PixWidth);
        void SetPrintOptions(IPrinterOptions _Opt);
        void SetProperties(IGraphProperties _Properties);
        void SetRect(IRect _WinRect);
        void WriteXmlPropertiesFile(string _FileName);
    }

    public partial interface Graph
    {
        void Activate();
        void ActivateAlso();
        int AddBarOffsetExpression(string _Definition, int _ParentExp);
        int AddBkgColorExpression(string _Definition, int _ParentExp);
        int AddDimension(string _Name);
        int AddErrorExpression(string _Definition, int _Type, int _ParentExp);
        int AddExpression(string _Definition);
        int AddExpressionGaugeSegment(int _ExpNo, string _Name, string _Value, IColorAreaDef _Color);
        int AddFractLine(int _Level, short _Axis, IColorAreaDef _Color);
        int AddGaugeSegment(string _Name, string _Value, IColorAreaDef _Color);
        int AddGroupDimension(string _Group);
        int AddLineStyleExpression(string _Definition, int _ParentExp);
        int AddPiePopoutExpression(string _Definition, int _ParentExp);
        int AddRefLine(string _Definition, short _Axis, IColorAreaDef _Color);
        int AddShowValueExpression(string _Definition, int _ParentExp);
        int AddStockExpression(string _Definition, int _Type, int _ParentExp);
        int AddText(string _Text, int _x, int _y);
        int AddTextColorExpression(string _Definition, int _ParentExp);
        int AddTextFormatExpression(string _Definition, int _ParentExp);
        bool AddTrend(int _ExpIndex, short _Type, short _Order);
        int AddVariable(string _Name);
        void AppendExport(string _Path, string _Separator, int _CodePage);
        void ApplyTheme(string _FileName);
        void Attach();
        bool CanPrint();
        bool CanReference();
        bool ClearMemberFields(bool _SoftLock);
        void ClearReference();
        void Close();
        bool CopyBitmapToClipboard();
        bool CopyTableToClipboard(bool _IncludeLabels);
        bool CopyTextToClipboard();
        bool CopyValuesToClipboard();
        IReturn2 DbGetTableData(object _Columns_ArrayOfInt, object _ForceText_ArrayOfBool, int _StartRow, int _NoOfRows);
        IReturn1 DbGetTableInfo();
        bool DbIsTable();
        void Deactivate();
        void Detach();
        bool DialogPrint();
        bool DialogProperties(int _Page);
        void Export(string _FileName, string _Separator, int _CodePage, bool _Append);
        bool ExportBitmapToFile(string _FileName);
        bool ExportEx(string _FileName, int _Mode, bool _Append, string _Separator, int _CodePage);
        void ExportHtml(string _FileName);
        short GetCalcstatus();
        ICalculationLimits GetCalculationLimits();
        ICaption GetCaption();
        IRCCell GetCell(int _Row, int _Column);
        IArrayOfArrayOfRCCell GetCells(IRect _Rect);
        IArrayOfArrayOfRCCell GetCells2(int _Left, int _Top, int _Width, int _Height);
        int GetColumnCount();
        Doc GetDoc();
        IFrame GetFrameDef();
        int GetObjectCalcTime();
        string GetObjectId();
        int GetObjectMemoryUsage();
        short GetObjectType();
        IArrayOfColorAreaDef GetPalette();
        IPrinterOptions GetPrintOptions();
        IRect GetRect();
        object GetRelevantSelections();
        object GetReplacementObject();
        int GetRowCount();
        Sheet GetSheet();
        short GetStatus();
        string GetTableAsText(bool _IncludeLabels);
        IRCTableInfo GetTableInfo();
        int GetZedLevel();
        bool HasReference();
        bool IsActive();
        bool IsMaximized();
        bool IsMinimized();
        void Maximize();
        void Minimize();
        bool MoveToSheet_OBSOLETE(string _SheetId);
        bool Print();
        bool PrintEx(string _PrinterName, bool _ShowPrinterDlg);
        bool PrintOut();
        int RemoveDimension(int _index);
        int RemoveExpression(int _index);
        int RemoveRefLine(int _index);
        int RemoveText(int _index);
        bool RemoveTrend(int _ExpIndex, short _Type, short _Order);
        int RemoveVariable(int _index);
        void Restore();
        int SendToExcel();
        void ServerSideExport(string _Path, string _Separator, int _CodePage, bool _Append);
        void ServerSideExportEx(string _Path, string _Separator, int _Mode, int _CodePage, bool _Append);
        void SetBorder(IFrame _Frame);
        void SetCalculationLimits(ICalculationLimits _CalculationLimits);
        bool SetChartType(int _ChartType);
        void SetFont(IBaseFont _Font);
        void SetFrame(IFrame _Frame, bool _RectsAlso, object _Parts_ArrayOfDoChangeIdx);
        void SetFrameDef(IFrame _Frame);
        void SetLayer(short _Level);
        void SetPalette(IArrayOfColorAreaDef _Pal);
        void SetPrintOptions(IPrinterOptions _Opt);
        void SetProperties(IGraphProperties _Properties);
        void SetRect(IRect _WinRect);
        void SetReference();
        bool WriteToFile(string _FileName, int _Format);
        void WriteXmlPropertiesFile(string _FileName);
    }

    public partial interface TableBox
    {
        void Activate();
        void ActivateAlso();
        int AddField(string _Name);
        void AppendExport(string _Path, string _Separator, int _CodePage);
        void ApplyTheme(string _FileName);
        bool CanPrint();
        bool ClearMemberFields(bool _SoftLock);
        void Close();
        bool CopyBitmapToClipboard();
        bool CopyTableToClipboard(bool _IncludeLabels);
        bool CopyTextToClipboard();
        bool CopyValuesToClipboard();
        IReturn2 DbGetTableData(object _Columns_ArrayOfInt, object _ForceText_ArrayOfBool, int _StartRow, int _NoOfRows);
        IReturn1 DbGetTableInfo();
        bool DbIsTable();
        void Deactivate();
        bool DialogPrint();
        bool DialogProperties(int _Page);
        void EqualPixWidth(int _RulingColumn);
        void Export(string _Path, string _Separator, int _CodePage, bool _Append);
        void ExportBiff(string _Path);
        bool ExportBitmapToFile(string _FileName);
        void ExportHtml(string _Path);
        int ExportXml(string _Path, int _CodePage);
        void GeneralSelect(IArrayOfRect _Selection);
        ICalculationLimits GetCalculationLimits();
        ICaption GetCaption();
        IRCCell GetCell(int _Row, int _Column);
        IArrayOfArrayOfRCCell GetCells(IRect _Rect);
        IArrayOfArrayOfRCCell GetCells2(int _Left, int _Top, int _Width, int _Height);
        int GetColumnCount();
        Doc GetDoc();
        Field GetField(int _Col);
        IFrame GetFrameDef();
        int GetNoOfRows();
        int GetObjectCalcTime();
        string GetObjectId();
        int GetObjectMemoryUsage();
        short GetObjectType();
        IPrinterOptions GetPrintOptions();
        ITableBoxProperties GetProperties();
        IRect GetRect();
        object GetRelevantSelections();
        object GetReplacementObject();
        int GetRowCount();
        Sheet GetSheet();
        short GetStatus();
        string GetTableAsText(bool _IncludeLabels);
        IRCTableInfo GetTableInfo();
        int GetZedLevel();
        bool IsActive();
        bool IsMaximized();
        bool IsMinimized();
        void Maximize();
        void Minimize();
        bool MoveToSheet_OBSOLETE(string _SheetId);
        bool Print();
        bool PrintEx(string _PrinterName, bool _ShowPrinterDlg);
        bool PrintOut();
        int RemoveField(int _index);
        void ResetInputFieldValues(short _ResetMode, int _Col, int _Row);
        void Restore();
        int SendToExcel();
        void ServerSideExport(string _Path, string _Separator, int _CodePage, bool _Append);
        void ServerSideExportEx(string _Path, string _Separator, int _Mode, int _CodePage, bool _Append);
        void SetBorder(IFrame _Frame);
        void SetCalculationLimits(ICalculationLimits _CalculationLimits);
        void SetFont(IBaseFont _Font);
        void SetFrame(IFrame _Frame, bool _RectsAlso, object _Parts_ArrayOfDoChangeIdx);
        void SetFrameDef(IFrame _Frame);
        void SetInputFieldCell(int _Row, int _Col, string _Value);
        void SetLayer(short _Level);
        void SetPixWidths(int _ColOffset, object _PixWidths_ArrayOfInt);
        void SetPrintOptions(IPrinterOptions _Opt);
        void SetProperties(ITableBoxProperties _Properties);
        void SetRect(IRect _WinRect);
        void SortBy(int _Col);
        void WriteXmlPropertiesFile(string _FileName);
    }

    public partial interface ListBox
    {
        void Activate();
        void ActivateAlso();
        void AppendExport(string _Path, string _Separator, int _CodePage);
        void ApplyTheme(string _FileName);
        bool CanPrint();
        bool Clear();
        bool ClearAllButThis(bool _SoftLock);
        void Close();
        bool CopyBitmapToClipboard();
        bool CopyTableToClipboard(bool _IncludeLabels);
        bool CopyTextToClipboard();
        bool CopyValuesToClipboard();
        IReturn2 DbGetTableData(object _Columns_ArrayOfInt, object _ForceText_ArrayOfBool, int _StartRow, int _NoOfRows);
        IReturn1 DbGetTableInfo();
        bool DbIsTable();
        void Deactivate();
        bool DialogPrint();
        bool DialogProperties(int _Page);
        void Export(string _Path, string _Separator, int _CodePage, bool _Append);
        void ExportBiff(string _Path);
        bool ExportBitmapToFile(string _FileName);
        void ExportHtml(string _Path);
        int ExportXml(string _Path, int _CodePage);
        void GeneralSelect(IArrayOfRect _Selection);
        ICaption GetCaption();
        int GetCardinal();
        IRCCell GetCell(int _Row, int _Column);
        IArrayOfArrayOfRCCell GetCells(IRect _Rect);
        IArrayOfArrayOfRCCell GetCells2(int _Left, int _Top, int _Width, int _Height);
        int GetColumnCount();
        Doc GetDoc();
        Field GetField();
        IFrame GetFrameDef();
        int GetObjectCalcTime();
        string GetObjectId();
        int GetObjectMemoryUsage();
        short GetObjectType();
        object GetPossibleValues(short _Format);
        IPrinterOptions GetPrintOptions();
        IListBoxProperties GetProperties();
        IRect GetRect();
        object GetRelevantSelections();
        object GetReplacementObject();
        int GetRowCount();
        Sheet GetSheet();
        short GetStatus();
        string GetTableAsText(bool _IncludeLabels);
        IRCTableInfo GetTableInfo();
        int GetZedLevel();
        bool IsActive();
        bool IsMaximized();
        bool IsMinimized();
        bool Lock();
        void Maximize();
        void Minimize();
        bool MoveToSheet_OBSOLETE(string _SheetId);
        bool Print();
        bool PrintEx(string _PrinterName, bool _ShowPrinterDlg);
        bool PrintOut();
        void ResetInputFieldValues(short _ResetMode, int _Row);
        void Restore();
        bool SelectAll(bool _SoftLock);
        bool SelectExcluded(bool _SoftLock);
        bool SelectPossible(bool _SoftLock);
        int SendToExcel();
        void ServerSideExport(string _Path, string _Separator, int _CodePage, bool _Append);
        void ServerSideExportEx(string _Path, string _Separator, int _Mode, int _CodePage, bool _Append);
        void SetBorder(IFrame _Frame);
        void SetFont(IBaseFont _Font);
        void SetFrame(IFrame _Frame, bool _RectsAlso, object _Parts_ArrayOfDoChangeIdx);
        void SetFrameDef(IFrame _Frame);
        void SetInputFieldCell(int _Row, string _Value);
        void SetLayer(short _Level);
        void SetPrintOptions(IPrinterOptions _Opt);
        void SetProperties(IListBoxProperties _Properties);
        void SetRect(IRect _WinRect);
        void ShowSearchDialog(bool _FuzzySearch);
        bool Unlock();
        void WriteXmlPropertiesFile(string _FileName);
    }

    public partial interface StatisticsBox
    {
        void Activate();
        void ActivateAlso();
        bool AddMember(int _MemberNumber);
        void ApplyTheme(string _FileName);
        bool CanPrint();
        void Close();
        bool CopyBitmapToClipboard();
        bool CopyTableToClipboard(bool _IncludeLabels);
        bool CopyTextToClipboard();
        bool CopyValuesToClipboard();
        IReturn2 DbGetTableData(object _Columns_ArrayOfInt, object _ForceText_ArrayOfBool, int _StartRow, int _NoOfRows);
        IReturn1 DbGetTableInfo();
        bool DbIsTable();
        void Deactivate();
        bool DialogPrint();
        bool DialogProperties(int _Page);
        void ExportBiff(string _Path);
        bool ExportBitmapToFile(string _FileName);
        ICaption GetCaption();
        IRCCell GetCell(int _Row, int _Column);
        IArrayOfArrayOfRCCell GetCells(IRect _Rect);
        IArrayOfArrayOfRCCell GetCells2(int _Left, int _Top, int _Width, int _Height);
        int GetColumnCount();
        Doc GetDoc();
        Field GetField();
        IFrame GetFrameDef();
        int GetObjectCalcTime();
        string GetObjectId();
        int GetObjectMemoryUsage();
        short GetObjectType();
        IPrinterOptions GetPrintOptions();
        IStatisticsBoxProperties GetProperties();
        IRect GetRect();
        object GetRelevantSelections();
        object GetReplacementObject();
        int GetRowCount();
        Sheet GetSheet();
        short GetStatus();
        string GetTableAsText(bool _IncludeLabels);
        IRCTableInfo GetTableInfo();
        int GetZedLevel();
        bool HasMember(int _MemberNumber);
        bool IsActive();
        bool IsMaximized();
        bool IsMinimized();
        void Maximize();
        void Minimize();
        bool MoveToSheet_OBSOLETE(string _SheetId);
        bool Print();
        bool PrintEx(string _PrinterName, bool _ShowPrinterDlg);
        bool PrintOut();
        bool RemoveMember(int _MemberNumber);
        void Restore();
        int SendToExcel();
        void SetBorder(IFrame _Frame);
        void SetFont(IBaseFont _Font);
        void SetFrame(IFrame _Frame, bool _RectsAlso, object _Parts_ArrayOfDoChangeIdx);
        void SetFrameDef(IFrame _Frame);
        void SetLayer(short _Level);
        void SetPixWidths(short _PixWidthLabel, short _PixWidthValue, short _PixWidthErrValue);
        void SetPrintOptions(IPrinterOptions _Opt);
        void SetProperties(IStatisticsBoxProperties _Properties);
        void SetRect(IRect _WinRect);
        void WriteXmlPropertiesFile(string _FileName);
    }

    public partial interface MultiBox
    {
        void Activate();
        void ActivateAlso();
        int AddField(string _Name);
        int AddVariable(string _Name);
        void ApplyTheme(string _FileName);
        bool CanPrint();
        bool ClearMemberFields(bool _SoftLock);
        void Close();
        bool CopyBitmapToClipboard();
        bool CopyTableToClipboard(bool _IncludeLabels);
        bool CopyTextToClipboard();
        bool CopyValuesToClipboard();
        IReturn2 DbGetTableData(object _Columns_ArrayOfInt, object _ForceText_ArrayOfBool, int _StartRow, int _NoOfRows);
        IReturn1 DbGetTableInfo();
        bool DbIsTable();
        void Deactivate();
        bool DialogPrint();
        bool DialogProperties(int _Page);
        bool ExportBitmapToFile(string _FileName);
        ICaption GetCaption();
        IRCCell GetCell(int _Row, int _Column);
        IArrayOfArrayOfRCCell GetCells(IRect _Rect);
        IArrayOfArrayOfRCCell GetCells2(int _Left, int _Top, int _Width, int _Height);
        int GetColumnCount();
        Doc GetDoc();
        Field GetField(int _Row);
        IFrame GetFrameDef();
        int GetObjectCalcTime();
        string GetObjectId();
        int GetObjectMemoryUsage();
        short GetObjectType();
        IPrinterOptions GetPrintOptions();
        IMultiBoxProperties GetProperties();
        IRect GetRect();
        object GetRelevantSelections();
        object GetReplacementObject();
        int GetRowCount();
        Sheet GetSheet();
        short GetStatus();
        string GetTableAsText(bool _IncludeLabels);
        IRCTableInfo GetTableInfo();
        int GetZedLevel();
        bool IsActive();
        bool IsMaximized();
        bool IsMinimized();
        void Maximize();
        void Minimize();
        bool MoveToSheet_OBSOLETE(string _SheetId);
        bool Print();
        bool PrintEx(string _PrinterName, bool _ShowPrinterDlg);
        bool PrintOut();
        int RemoveField(int _index);
        int RemoveVariable(int _index);
        void Restore();
        int SendToExcel();
        void SetBorder(IFrame _Frame);
        void SetFont(IBaseFont _Font);
        void SetFrame(IFrame _Frame, bool _RectsAlso, object _Parts_ArrayOfDoChangeIdx);
        void SetFrameDef(IFrame _Frame);
        void SetLayer(short _Level);
        void SetPixWidths(short _PixWidthLabel, short _PixWidthData);
        void SetPrintOptions(IPrinterOptions _Opt);
        void SetProperties(IMultiBoxProperties _Properties);
        void SetRect(IRect _WinRect);
        void WriteXmlPropertiesFile(string _FileName);
    }

    public partial interface Button
    {
        void Activate();
        void ActivateAlso();
        int AddField_OBSOLETE(string _Name, bool _MultiValue);
        void ApplyTheme(string _FileName);
        bool CanPrint();
        void Close();
        bool CopyBitmapToClipboard();
        bool CopyTableToClipboard(bool _IncludeLabels);
        bool CopyTextToClipboard();
        bool CopyValuesToClipboard();
        IReturn2 DbGetTableData(object _Columns_ArrayOfInt, object _ForceText_ArrayOfBool, int _StartRow, int _NoOfRows);
        IReturn1 DbGetTableInfo();
        bool DbIsTable();
        void Deactivate();
        bool DialogPrint();
        bool DialogProperties(int _Page);
        bool ExportBitmapToFile(string _FileName);
        ICaption GetCaption();
        IRCCell GetCell(int _Row, int _Column);
        IArrayOfArrayOfRCCell GetCells(IRect _Rect);
        IArrayOfArrayOfRCCell GetCells2(int _Left, int _Top, int _Width, int _Height);
        int GetColumnCount();
        Doc GetDoc();
        IFrame GetFrameDef();
        int GetObjectCalcTime();
        string GetObjectId();
        int GetObjectMemoryUsage();
        short GetObjectType();
        IPrinterOptions GetPrintOptions();
        IButtonProperties GetProperties();
        IRect GetRect();
        object GetRelevantSelections();
        object GetReplacementObject();
        int GetRowCount();
        Sheet GetSheet();
        short GetState();
        short GetStatus();
        string GetTableAsText(bool _IncludeLabels);
        IRCTableInfo GetTableInfo();
        string GetText();
        int GetZedLevel();
        bool IsActive();
        bool IsMaximized();
        bool IsMinimized();
        void Maximize();
        void Minimize();
        bool MoveToSheet_OBSOLETE(string _SheetId);
        void Press();
        bool Print();
        bool PrintEx(string _PrinterName, bool _ShowPrinterDlg);
        bool PrintOut();
        int RemoveField_OBSOLETE(int _index);
        void Restore();
        int SendToExcel();
        void SetBorder(IFrame _Frame);
        void SetFont(IBaseFont _Font);
        void SetFrame(IFrame _Frame, bool _RectsAlso, object _Parts_ArrayOfDoChangeIdx);
        void SetFrameDef(IFrame _Frame);
        void SetLayer(short _Level);
        void SetPrintOptions(IPrinterOptions _Opt);
        void SetProperties(IButtonProperties _Properties);
        void SetRect(IRect _WinRect);
        void WriteXmlPropertiesFile(string _FileName);
    }

    public partial interface TextObject
    {
        void Activate();
        void ActivateAlso();
        void ApplyTheme(string _FileName);
        bool CanPrint();
        void Close();
        bool CopyBitmapToClipboard();
        bool CopyTableToClipboard(bool _IncludeLabels);
        bool CopyTextToClipboard();
        bool CopyValuesToClipboard();
        IReturn2 DbGetTableData(object _Columns_ArrayOfInt, object _ForceText_ArrayOfBool, int _StartRow, int _NoOfRows);
        IReturn1 DbGetTableInfo();
        bool DbIsTable();
        void Deactivate();
        bool DialogPrint();
        bool DialogProperties(int _Page);
        IReturn4 Evaluate(string _Expression);
        bool ExportBitmapToFile(string _FileName);
        ICaption GetCaption();
        IRCCell GetCell(int _Row, int _Column);
        IArrayOfArrayOfRCCell GetCells(IRect _Rect);
        IArrayOfArrayOfRCCell GetCells2(int _Left, int _Top, int _Width, int _Height);
        int GetColumnCount();
        Doc GetDoc();
        IFrame GetFrameDef();
        int GetObjectCalcTime();
        string GetObjectId();
        int GetObjectMemoryUsage();
        short GetObjectType();
        IPrinterOptions GetPrintOptions();
        ITextObjectProperties GetProperties();
        IRect GetRect();
        object GetRelevantSelections();
        object GetReplacementObject();
        int GetRowCount();
        Sheet GetSheet();
        short GetStatus();
        string GetTableAsText(bool _IncludeLabels);
        IRCTableInfo GetTableInfo();
        string GetText();
        int GetZedLevel();
        bool IsActive();
        bool IsMaximized();
        bool IsMinimized();
        void Maximize();
        void Minimize();
        bool MoveToSheet_OBSOLETE(string _SheetId);
        bool Print();
        bool PrintEx(string _PrinterName, bool _ShowPrinterDlg);
        bool PrintOut();
        void Restore();
        int SendToExcel();
        void SetBorder(IFrame _Frame);
        void SetFont(IBaseFont _Font);
        void SetFrame(IFrame _Frame, bool _RectsAlso, object _Parts_ArrayOfDoChangeIdx);
        void SetFrameDef(IFrame _Frame);
        void SetLayer(short _Level);
        void SetPrintOptions(IPrinterOptions _Opt);
        void SetProperties(ITextObjectProperties _Properties);
        void SetRect(IRect _WinRect);
        void SetText(string _s);
        void Subscribe(string _Expressions);
        void WriteXmlPropertiesFile(string _FileName);
    }

    public partial interface CurrentSelection
    {
        void Activate();
        void ActivateAlso();
        void AppendExport(string _Path, string _Separator, int _CodePage);
        void ApplyTheme(string _FileName);
        bool CanPrint();
        void Close();
        bool CopyBitmapToClipboard();
        bool CopyTableToClipboard(bool _IncludeLabels);
        bool CopyTextToClipboard();
        bool CopyValuesToClipboard();
        IReturn2 DbGetTableData(object _Columns_ArrayOfInt, object _ForceText_ArrayOfBool, int _StartRow, int _NoOfRows);
        IReturn1 DbGetTableInfo();
        bool DbIsTable();
        void Deactivate();
        bool DialogPrint();
        bool DialogProperties(int _Page);
        void Export(string _Path, string _Separator, int _CodePage, bool _Append);
        bool ExportBitmapToFile(string _FileName);
        void ExportHtml(string _Path);
        ICaption GetCaption();
        IRCCell GetCell(int _Row, int _Column);
        IArrayOfArrayOfRCCell GetCells(IRect _Rect);
        IArrayOfArrayOfRCCell GetCells2(int _Left, int _Top, int _Width, int _Height);
        int GetColumnCount();
        Doc GetDoc();
        IFrame GetFrameDef();
        int GetNoOfRows();
        int GetObjectCalcTime();
        string GetObjectId();
        int GetObjectMemoryUsage();
        short GetObjectType();
        IPrinterOptions GetPrintOptions();
        ICurrentSelectionProperties GetProperties();
        IRect GetRect();
        object GetRelevantSelections();
        object GetReplacementObject();
        int GetRowCount();
        Sheet GetSheet();
        short GetStatus();
        string GetTableAsText(bool _IncludeLabels);
        IRCTableInfo GetTableInfo();
        int GetZedLevel();
        bool IsActive();
        bool IsMaximized();
        bool IsMinimized();
        void Maximize();
        void Minimize();
        bool MoveToSheet_OBSOLETE(string _SheetId);
        bool Print();
        bool PrintEx(string _PrinterName, bool _ShowPrinterDlg);
        bool PrintOut();
        void Restore();
        int SendToExcel();
        void ServerSideExport(string _Path, string _Separator, int _CodePage, bool _Append);
        void ServerSideExportEx(string _Path, string _Separator, int _Mode, int _CodePage, bool _Append);
        void SetBorder(IFrame _Frame);
        void SetFont(IBaseFont _Font);
        void SetFrame(IFrame _Frame, bool _RectsAlso, object _Parts_ArrayOfDoChangeIdx);
        void SetFrameDef(IFrame _Frame);
        void SetLayer(short _Level);
        void SetPixWidths(object _PixWidths_ArrayOfShort);
        void SetPrintOptions(IPrinterOptions _Opt);
        void SetProperties(ICurrentSelectionProperties _Properties);
        void SetRect(IRect _WinRect);
        void WriteXmlPropertiesFile(string _FileName);
    }

    public partial interface InputBox
    {
        void Activate();
        void ActivateAlso();
        int AddVariable(string _Name);
        void ApplyTheme(string _FileName);
        bool CanPrint();
        void Close();
        bool CopyBitmapToClipboard();
        bool CopyTableToClipboard(bool _IncludeLabels);
        bool CopyTextToClipboard();
        bool CopyValuesToClipboard();
        IReturn2 DbGetTableData(object _Columns_ArrayOfInt, object _ForceText_ArrayOfBool, int _StartRow, int _NoOfRows);
        IReturn1 DbGetTableInfo();
        bool DbIsTable();
        void Deactivate();
        bool DialogPrint();
        bool DialogProperties(int _Page);
        bool ExportBitmapToFile(string _FileName);
        ICaption GetCaption();
        IRCCell GetCell(int _Row, int _Column);
        IArrayOfArrayOfRCCell GetCells(IRect _Rect);
        IArrayOfArrayOfRCCell GetCells2(int _Left, int _Top, int _Width, int _Height);
        int GetColumnCount();
        Doc GetDoc();
        IFrame GetFrameDef();
        object GetMRUList(int _Row);
        int GetNoOfRows();
        int GetObjectCalcTime();
        string GetObjectId();
        int GetObjectMemoryUsage();
        short GetObjectType();
        INumberSeries GetPreDefinedSeries(int _Row);
        object GetPreDefinedValues(int _Row);
        IPrinterOptions GetPrintOptions();
        IInputBoxProperties GetProperties();
        string GetRawContent(int _Row);
        IRect GetRect();
        object GetRelevantSelections();
        object GetReplacementObject();
        int GetRowCount();
        Sheet GetSheet();
        short GetStatus();
        string GetTableAsText(bool _IncludeLabels);
        IRCTableInfo GetTableInfo();
        Variable GetVariable(int _Row);
        int GetZedLevel();
        bool IsActive();
        bool IsMaximized();
        bool IsMinimized();
        void Maximize();
        void Minimize();
        bool MoveToSheet_OBSOLETE(string _SheetId);
        bool Print();
        bool PrintEx(string _PrinterName, bool _ShowPrinterDlg);
        bool PrintOut();
        int RemoveVariable(int _index);
        void Restore();
        int SendToExcel();
        void SetBorder(IFrame _Frame);
        void SetFont(IBaseFont _Font);
        void SetFrame(IFrame _Frame, bool _RectsAlso, object _Parts_ArrayOfDoChangeIdx);
        void SetFrameDef(IFrame _Frame);
        void SetLayer(short _Level);
        void SetPixWidths(short _PixWidthLabel, short _PixWidthData);
        void SetPrintOptions(IPrinterOptions _Opt);
        void SetProperties(IInputBoxProperties _Properties);
        void SetRect(IRect _WinRect);
        bool SetVariableContent(int _Row, string _Content, bool _UpdateMRU);
        void WriteXmlPropertiesFile(string _FileName);
    }

    public partial interface LineArrow
    {
        void Activate();
        void ActivateAlso();
        void ApplyTheme(string _FileName);
        bool CanPrint();
        void Close();
        bool CopyBitmapToClipboard();
        bool CopyTableToClipboard(bool _IncludeLabels);
        bool CopyTextToClipboard();
        bool CopyValuesToClipboard();
        IReturn2 DbGetTableData(object _Columns_ArrayOfInt, object _ForceText_ArrayOfBool, int _StartRow, int _NoOfRows);
        IReturn1 DbGetTableInfo();
        bool DbIsTable();
        void Deactivate();
        bool DialogPrint();
        bool DialogProperties(int _Page);
        bool ExportBitmapToFile(string _FileName);
        ICaption GetCaption();
        Doc GetDoc();
        IFrame GetFrameDef();
        int GetObjectCalcTime();
        string GetObjectId();
        int GetObjectMemoryUsage();
        short GetObjectType();
        IPrinterOptions GetPrintOptions();
        ILineArrowProperties GetProperties();
        IRect GetRect();
        object GetRelevantSelections();
        object GetReplacementObject();
        Sheet GetSheet();
        short GetStatus();
        string GetTableAsText(bool _IncludeLabels);
        int GetZedLevel();
        bool IsActive();
        bool IsMaximized();
        bool IsMinimized();
        void Maximize();
        void Minimize();
        bool MoveToSheet_OBSOLETE(string _SheetId);
        bool Print();
        bool PrintEx(string _PrinterName, bool _ShowPrinterDlg);
        bool PrintOut();
        void Restore();
        int SendToExcel();
        void SetBorder(IFrame _Frame);
        void SetFont(IBaseFont _Font);
        void SetFrame(IFrame _Frame, bool _RectsAlso, object _Parts_ArrayOfDoChangeIdx);
        void SetFrameDef(IFrame _Frame);
        void SetLayer(short _Level);
        void SetPrintOptions(IPrinterOptions _Opt);
        void SetProperties(ILineArrowProperties _Properties);
        void SetRect(IRect _WinRect);
        void WriteXmlPropertiesFile(string _FileName);
    }

    public partial interface Slider
    {
        void Activate();
        void ActivateAlso();
        void ApplyTheme(string _FileName);
        bool CanPrint();
        void Close();
        bool CopyBitmapToClipboard();
        bool CopyTableToClipboard(bool _IncludeLabels);
        bool CopyTextToClipboard();
        bool CopyValuesToClipboard();
        IReturn2 DbGetTableData(object _Columns_ArrayOfInt, object _ForceText_ArrayOfBool, int _StartRow, int _NoOfRows);
        IReturn1 DbGetTableInfo();
        bool DbIsTable();
        void Deactivate();
        bool DialogPrint();
        bool DialogProperties(int _Page);
        bool ExportBitmapToFile(string _FileName);
        ICaption GetCaption();
        Doc GetDoc();
        IFrame GetFrameDef();
        int GetObjectCalcTime();
        string GetObjectId();
        int GetObjectMemoryUsage();
        short GetObjectType();
        IPrinterOptions GetPrintOptions();
        ISliderProperties GetProperties();
        IRect GetRect();
        object GetRelevantSelections();
        object GetReplacementObject();
        Sheet GetSheet();
        short GetStatus();
        string GetTableAsText(bool _IncludeLabels);
        int GetZedLevel();
        bool IsActive();
        bool IsMaximized();
        bool IsMinimized();
        void Maximize();
        void Minimize();
        bool MoveToSheet_OBSOLETE(string _SheetId);
        bool Print();
        bool PrintEx(string _PrinterName, bool _ShowPrinterDlg);
        bool PrintOut();
        void Restore();
        int SendToExcel();
        void SetBorder(IFrame _Frame);
        void SetFont(IBaseFont _Font);
        void SetFrame(IFrame _Frame, bool _RectsAlso, object _Parts_ArrayOfDoChangeIdx);
        void SetFrameDef(IFrame _Frame);
        void SetLayer(short _Level);
        void SetPrintOptions(IPrinterOptions _Opt);
        void SetProperties(ISliderProperties _Properties);
        void SetRect(IRect _WinRect);
        void WriteXmlPropertiesFile(string _FileName);
    }

    public partial interface Container
    {
        void Activate();
        void ActivateAlso();
        void ApplyTheme(string _FileName);
        bool CanPrint();
        void Close();
        bool CopyBitmapToClipboard();
        bool CopyTableToClipboard(bool _IncludeLabels);
        bool CopyTextToClipboard();
        bool CopyValuesToClipboard();
        IReturn2 DbGetTableData(object _Columns_ArrayOfInt, object _ForceText_ArrayOfBool, int _StartRow, int _NoOfRows);
        IReturn1 DbGetTableInfo();
        bool DbIsTable();
        void Deactivate();
        bool DialogPrint();
        bool DialogProperties(int _Page);
        bool ExportBitmapToFile(string _FileName);
        ICaption GetCaption();
        Doc GetDoc();
        IFrame GetFrameDef();
        int GetObjectCalcTime();
        string GetObjectId();
        int GetObjectMemoryUsage();
        short GetObjectType();
        IPrinterOptions GetPrintOptions();
        IContainerProperties GetProperties();
        IRect GetRect();
        object GetRelevantSelections();
        object GetReplacementObject();
        Sheet GetSheet();
        short GetStatus();
        string GetTableAsText(bool _IncludeLabels);
        int GetZedLevel();
        bool IsActive();
        bool IsMaximized();
        bool IsMinimized();
        void Maximize();
        void Minimize();
        bool MoveToSheet_OBSOLETE(string _SheetId);
        bool Print();
        bool PrintEx(string _PrinterName, bool _ShowPrinterDlg);
        bool PrintOut();
        void Restore();
        int SendToExcel();
        void SetBorder(IFrame _Frame);
        void SetFont(IBaseFont _Font);
        void SetFrame(IFrame _Frame, bool _RectsAlso, object _Parts_ArrayOfDoChangeIdx);
        void SetFrameDef(IFrame _Frame);
        void SetLayer(short _Level);
        void SetPrintOptions(IPrinterOptions _Opt);
        void SetProperties(IContainerProperties _Properties);
        void SetRect(IRect _WinRect);
        void WriteXmlPropertiesFile(string _FileName);
    }

    public partial interface SheetObject
    {
        void Activate();
        void ActivateAlso();
        void ApplyTheme(string _FileName);
        bool CanPrint();
        void Close();
        bool CopyBitmapToClipboard();
        bool CopyTableToClipboard(bool _IncludeLabels);
        bool CopyTextToClipboard();
        bool CopyValuesToClipboard();
        IReturn2 DbGetTableData(object _Columns_ArrayOfInt, object _ForceText_ArrayOfBool, int _StartRow, int _NoOfRows);
        IReturn1 DbGetTableInfo();
        bool DbIsTable();
        void Deactivate();
        bool DialogPrint();
        bool DialogProperties(int _Page);
        bool ExportBitmapToFile(string _FileName);
        ICaption GetCaption();
        Doc GetDoc();
        IFrame GetFrameDef();
        int GetObjectCalcTime();
        string GetObjectId();
        int GetObjectMemoryUsage();
        short GetObjectType();
        IPrinterOptions GetPrintOptions();
        IRect GetRect();
        object GetRelevantSelections();
        object GetReplacementObject();
        Sheet GetSheet();
        short GetStatus();
        string GetTableAsText(bool _IncludeLabels);
        int GetZedLevel();
        bool IsActive();
        bool IsMaximized();
        bool IsMinimized();
        void Maximize();
        void Minimize();
        bool MoveToSheet_OBSOLETE(string _SheetId);
        bool Print();
        bool PrintEx(string _PrinterName, bool _ShowPrinterDlg);
        bool PrintOut();
        void Restore();
        int SendToExcel();
        void SetBorder(IFrame _Frame);
        void SetFont(IBaseFont _Font);
        void SetFrame(IFrame _Frame, bool _RectsAlso, object _Parts_ArrayOfDoChangeIdx);
        void SetFrameDef(IFrame _Frame);
        void SetLayer(short _Level);
        void SetPrintOptions(IPrinterOptions _Opt);
        void SetRect(IRect _WinRect);
        void WriteXmlPropertiesFile(string _FileName);
    }

    public partial interface IFieldValue
    {
        void CopyFrom(IFieldValue _From);
        object Default { get; }
        bool IsNumeric { get; set; }
        double Number { get; set; }
        string Text { get; set; }
    }

    public partial interface ICaption
    {
        IStringValue Name { get; }
        object Default { get; }
        bool IsDynamic { get; set; }
    }

    public partial interface Field
    {
        bool CanLock();
        bool CanUnlock();
        bool Clear();
        bool ClearAllButThis(bool _SoftLock);
        void DistributeInputFieldValue(object _Elements_ArrayOfInt, string _Value, IInputDistribution _Dist);
        IArrayOfFieldValue GetAlternativeValues(int _MaxNoOfValues, bool _UseDefaultSortOrder);
        bool GetAndMode();
        int GetCardinal();
        ISortCriteria GetDefaultSortCriteria();
        IFieldDescription GetDescription();
        IArrayOfFieldValue GetDeselectedValues(int _MaxNoOfValues, bool _UseDefaultSortOrder);
        IArrayOfFieldValue GetExcludedSelectedValues(int _MaxNoOfValues, bool _UseDefaultSortOrder);
        IArrayOfFieldValue GetExcludedValues(int _MaxNoOfValues, bool _UseDefaultSortOrder);
        IFieldFlags GetFieldFlags(bool get_backend);
        string GetFractile(double _FractileValue);
        double GetGrandMemberValue(short _MemberId);
        long GetHighestFrequency();
        object GetInfo(object _ElemList_ArrayOfInt);
        object GetInfoPaths(bool _ValueName);
        bool GetLocked();
        string GetLongest(IFieldAttributes _Attr, IBaseFont _Font);
        long GetLowestFrequency();
        string GetMember(short _MemberId);
        string GetMemberErr(short _MemberId);
        double GetMemberValue(short _MemberId);
        IArrayOfFieldValue GetNoValues();
        IArrayOfFieldValue GetOptionalValues(int _MaxNoOfValues, bool _UseDefaultSortOrder);
        IArrayOfFieldValue GetPossibleValues(int _MaxNoOfValues, bool _UseDefaultSortOrder);
        IFieldProperties GetProperties();
        IArrayOfFieldValue GetSelectedValues(int _MaxNoOfValues, bool _UseDefaultSortOrder);
        bool GetSemantic();
        string GetStateName();
        long GetTotalFrequency();
        int GetValueCount(short _State);
        bool HasInfo();
        bool Lock();
        string Name();
        void ParetoSelect(string _Expression, double _Percentage, bool _SelectComplement);
        void ResetInputFieldValues(short _ResetMode, object _Elements_ArrayOfInt);
        object SearchFor(string _Match, bool _IncludeExcluded, int _MaxNoOfMatches);
        bool Select(string _Match, bool toggleMode, int noEvents);
        bool SelectAll(bool _SoftLock);
        bool SelectAndValues(IArrayOfFieldValue _FieldValues, IArrayOfFieldValue _FieldNotValues, bool _SoftLock);
        bool SelectExcluded(bool _SoftLock);
        bool SelectPossible(bool _SoftLock);
        bool SelectValues(IArrayOfFieldValue _FieldValues, bool softLock, bool noEvents);
        void ServerSideExport(string _Path, string _Separator, int _CodePage, bool _Append);
        void ServerSideExportEx(string _Path, string _Separator, int _Mode, int _CodePage, bool _Append);
        void SetDefaultSortCriteria(ISortCriteria _SortCriteria);
        void SetInputFieldValue(int _offset, string _Value);
        void SetProperties(IFieldProperties _Properties);
        void SetRawInputFieldVector(int _offset, IArrayOfFieldValue _Values);
        bool ToggleSelect(string _Match, bool _SoftLock, int _ExcludedValuesMode);
        void TopSelect(string _Expression, int _SelectCount, bool _SelectBottom);
        bool Unlock();
    }

    public partial interface Doc
    {
        void Activate();
        Sheet ActivateSheet(string _SheetNameOrNumber);
        Sheet ActivateSheetById(string _SheetId);
        Sheet ActiveSheet();
        string AddDocReport(IReport _Report);
        string AddUserReport(IReport _Report);
        void ApplyTheme(string _FileName);
        void Back();
        int BackCount();
        IReturn6 CheckAlert(IAlert _Alert, IArrayOfBookmark _Bookmark);
        IReturn6 CheckAlertAndReturnAction_OBSOLETE(string _AlertId);
        void Clear();
        void ClearAll(bool _LockedAlso, string _StateName);
        void ClearBackForward();
        void ClearCache();
        void ClearDocBookmarks();
        void ClearDocReports();
        void ClearUserReports();
        void CloseDoc();
        void CopyCurrentSelectionsToClipboard(string _StateName);
        void CreateDocBookmark(bool _Additive, string _Name, string _Id, short _Type, bool _ExcludeSelections, bool _LayoutState, bool _Hide, bool _ShowPopupInfo, string _InfoMsg, bool _InputFieldValuesFlag);
        Group CreateGroup(string _Name);
        Sheet CreateSheet();
        void CreateUserBookmark(string _Name, bool _LayoutState, bool _Additive, bool _ShowPopupInfo, string _InfoMessage, bool _ExcludeSelections, bool _InputFieldValuesFlag);
        bool CreateVariable(string _Name);
        void DialogAlerts();
        void DialogEditModule();
        void DialogEditScript();
        void DialogMoreBookmarks();
        bool DialogProperties(int _Page);
        void DialogReports();
        bool DoReload(int _Mode, bool _Partial, bool _Debug);
        IReturn10 DynamicUpdateCommand(string _Statements);
        string Evaluate(string _Expression);
        IFieldValue EvaluateEx(string _Expression);
        int ExportBookmarks(string _FileName);
        void ExportLayoutFile(string _FileName, string _CovertScriptPassword, string _ModulePassword);
        void ExportSheetLayoutFile(string _FileName, string _SheetId);
        int ExportUserBookmarks(string _FileName);
        Field Fields(string _Name, string _StateName);
        void FireQvEvent(string _EventCategory, string _EventSource);
        void FireQvUserEvent(string _EventSource);
        void Forward();
        int ForwardCount();
        IReturn8 GetAlert(string _Id);
        IReturn9 GetAlertAndBookmark(string _Id);
        object GetAlertList(short _Mode, short _Event);
        Application GetApplication();
        IReturn7 GetBookmark(string _Id);
        int GetCurrentModuleSecurity();
        IReturn5 GetCurrentSelections(string _StateName);
        object GetDocBookmarkNames();
        IReport GetDocReport(string _Id);
        IArrayOfReportInfo GetDocReportInfo();
        IArrayOfReport GetDocReports();
        Field GetField(string _FieldName, string _StateName = "");
        int GetFieldCount();
        IFieldDescription GetFieldDescription(string _FieldName);
        IArrayOfFieldDescription GetFieldDescriptions();
        Group GetGroup(string _Name);
        IGroupDescription GetGroupDescription(string _GroupName);
        object GetGroups();
        IDocLayout GetLayout();
        int GetLayoutRedoCount();
        int GetLayoutUndoCount();
        ILocaleInfo GetLocaleInfo();
        object GetLooselyCoupledVector();
        object GetMessageBoxTexts();
        bool GetModified();
        IArrayOfColorAreaDef GetPalette();
        string GetPathName();
        IDocumentProperties GetProperties();
        string GetRemoteLoginName();
        IReport GetReport(string _Id);
        Sheet GetSheet(string _SheetNameOrNumber);
        Sheet GetSheetById(string _SheetId);
        SheetObject GetSheetObject(string _ObjectId);
        SheetObject GetSheetObjectByInternalCtlNo(int _InternalCtlNo);
        ISortCriteria GetSortCriteriaFor(IFieldDefEx _FieldDef);
        int GetTableCount();
        string GetTableName(int _Number);
        int GetTableNumber(string _Name);
        object GetUserBookmarkNames();
        IDocumentUserPermissions GetUserPermissions();
        IReport GetUserReport(string _Id);
        IArrayOfReportInfo GetUserReportInfo();
        IArrayOfReport GetUserReports();
        Variable GetVariable(string _Name);
        IArrayOfVariableDescription GetVariableDescriptions();
        bool HasTableOriginOfFields();
        int ImportBookmarks(string _FileName, short _MergeMode);
        void ImportLayoutFile(string _FileName);
        void ImportSheetLayoutFile(string _FileName);
        void LayoutRedo();
        void LayoutUndo();
        void LockAll(string _StateName);
        IArrayOfPerFieldSearchResult MultipleFieldSearch(object _FieldNames_ArrayOfString, object _ExcludedFieldNames_ArrayOfString, string _SearchMask, bool _IncludeExcluded, int _CollapseLimit, short _SearchMode);
        string Name { get; }
        void NextTab();
        int NoOfSheets();
        void PartialReload(int _Mode);
        int PartialReloadEx(int _Mode, int _ControlProgress);
        void PerformAlertAction(IAlertAction _Action);
        void PlaySound(string _file);
        void PrevTab();
        void PrintAllSheets(bool _DrawBackground);
        void PrintDocReport(string _Id, string _PrinterName, bool _ShowPrinterDlg);
        void PrintReport(string _Id, string _PrinterName, bool _ShowPrinterDlg);
        IPrintResponse PrintReportEx(string _ReportId);
        void PrintUserReport(string _Id, string _PrinterName, bool _ShowPrinterDlg);
        IPrintResponse QVBPrintReportEx(string _ReportId, string _ReportDirectory);
        void RecallDocBookmark(string _Name);
        void RecallDocBookmarkById(string _BookmarkId);
        void RecallUserBookmark(string _Name);
        bool ReduceAndSaveAs(string _FileName, string _BookmarkIdOrName, object _DropFieldNames_ArrayOfString);
        void ReduceData(bool _Confirm, object _DropFieldNames_ArrayOfString);
        void Reload(int _Mode);
        int ReloadEx(int _Mode, int _ControlProgress);
        void RememberAndClearSelectionsToReapplyAfterReduce();
        void RemoveAllData(bool _Confirm);
        void RemoveBookmarkById(string _Id);
        void RemoveDocBookmark(string _Name);
        void RemoveDocReport(string _Id);
        void RemoveGroup(string _index);
        void RemoveReport(string _Id);
        int RemoveSheet(string _SheetNameOrNumber);
        int RemoveSheetById(string _SheetId);
        void RemoveUserBookmark(string _Name);
        void RemoveUserReport(string _Id);
        bool RemoveVariable(string _Name);
        void ResetClearState();
        void ResetObjectIDs();
        void Save();
        void SaveAs(string _FileName, short _Format);
        void SaveMemoryStatistics(string _FileName);
        void ScrambleField(string _FieldName, bool _AlphaNum);
        void SetBookmarkAsClearState(string _BookmarkId);
        void SetClearState();
        bool SetCurrentModuleSecurity(int _SecurityLevel);
        bool SetDocBookmarkId(string _OldId, string _NewId);
        void SetErrorMessages(object _Messages_ArrayOfString);
        bool SetLooselyCoupledVector(object _v_ArrayOfByte);
        void SetModified(bool _Modified);
        bool SetOpeningPicture(string _Path);
        bool SetOpeningSound(string _Path);
        void SetPalette(IArrayOfColorAreaDef _Pal);
        void SetProperties(IDocumentProperties _Properties);
        void SetTabOrder(object _SheetIds_ArrayOfString);
        bool SetWallpaper(string _Path, int _ShowMode);
        int SheetHeight();
        int SheetWidth();
        Sheet Sheets(string _SheetNameOrNumber);
        void ShowPopup(string _Text, int _Timeout, int _BkgColorIdx, int _TxtColorIdx, int _IconIdx);
        bool ShowSystemFields();
        bool ShowSystemVariables();
        bool SwapStates(string _State1, string _State2);
        IArrayOfTestInfoContainer TestGetContainers();
        bool TransferState(string _SourceState, string _TargetState);
        void UnlockAll(string _StateName);
        Variable Variables(string _Name);
    }

    public partial interface Group
    {
        void AddField(string _Name);
        void Cycle(int _steps);
        void DrillUp();
        Field GetActiveField();
        IGroupDescription GetDescription();
        IGroupProperties GetProperties();
        void RemoveField(int _index);
        void SetProperties(IGroupProperties _Properties);
    }

    public partial interface IFieldAttributes
    {
        object Default { get; }
        short Type { get; set; }
        void CopyFrom(IFieldAttributes _From);
        string Dec { get; set; }
        string Fmt { get; set; }
        string Thou { get; set; }
        int UseThou { get; set; }
        int nDec { get; set; }
    }

    public partial interface IValueExpr
    {
        object Default { get; }
        void CopyFrom(IValueExpr _From);
    }

    public partial interface IStringExpr
    {
        void CopyFrom(IStringExpr _From);
        object Default { get; }
        string v { get; set; }
    }

    public partial interface ICondExDef
    {
        void CopyFrom(ICondExDef _From);
        object Default { get; }
        short Type { get; set; }
    }

    public partial interface IExpressionData
    {
        int Accumulate { get; set; }
        int AggregationMode { get; set; }
        bool BrutalSum { get; set; }
        void CopyFrom(IExpressionData _From);
        int CycleGroup { get; set; }
        object Default { get; }
        IValueExpr Definition { get; }
        bool Hidden_OBSOLETE { get; set; }
        bool Present { get; set; }
        bool Relative { get; set; }
        ICondExDef Show { get; }
        ISortCriteria SortCriteria { get; }
        bool UsePartialSum { get; set; }
    }

    public partial interface IChartDimensionDataDef
    {
        IAttributeExpressions AttributeExpressions { get; }
        int ColWidth { get; set; }
        IStringExpr Comment { get; }
        void CopyFrom(IChartDimensionDataDef _From);
        object Default { get; }
        short DefaultSearchMode { get; set; }
        IArrayOfCellVariationDef DimCellVariations { get; }
        bool DropdownSelect { get; set; }
        ICondExDef EnableCondition { get; }
        short ExcludedValuesMode { get; set; }
        bool Hidden_OBSOLETE { get; set; }
        ICellImageRepresentation ImageRepresentation { get; }
        short LabelVerticalAdjust { get; set; }
        IValueExpr MaxNumShown { get; }
        int MaxNumberShown_OBSOLETE { get; set; }
        int MaxStringLength { get; set; }
        bool NullSuppression { get; set; }
        IStringExpr OtherString { get; }
        IOtherTotalSpecProp OtherTotalSpec { get; }
        bool OverrideGroupSort { get; set; }
        short PageBreaks { get; set; }
        IFieldDefEx PseudoDef { get; }
        int SelectionStyle { get; set; }
        ICondExDef Show { get; }
        bool ShowAll { get; set; }
        bool ShowLegend { get; set; }
        int ShowPartialSums { get; set; }
        ISortCriteria SortCriteria { get; }
        IDimensionSpacing Spacing { get; }
        IStringExpr Title { get; }
        IStringExpr TotalString { get; }
        short VerticalAdjust { get; set; }
    }

    public partial interface IDocumentProperties
    {
        IArrayOfAlert Alerts { get; }
        bool AllowServerAlerts { get; set; }
        bool AllowServerAnnotation { get; set; }
        bool AllowServerBookmarks { get; set; }
        bool AllowServerObjects { get; set; }
        bool AllowServerReports { get; set; }
        string AppId_OBSOLETE { get; }
        string Author { get; }
        IColorAreaDef BkgColor { get; }
        IImagePresentation BkgImageSettings { get; }
        bool ClearedForNamedUserDocumentCal { get; }
        short ClientGracefulMode { get; set; }
        IArrayOfColorAreaDef ColorMap { get; }
        bool CompatibleFractile { get; set; }
        string Contact { get; }
        void CopyFrom(IDocumentProperties _From);
        string Creator { get; }
        int CurrentCompression { get; }
        int CurrentFileFormat { get; set; }
        object Default { get; }
        IPopupProperties DefaultAlertPopupProperties { get; }
        IPopupLayoutDef DefaultAlertPopup_OBSOLETE { get; }
        IPopupProperties DefaultBookmarkPopupProperties { get; }
        int DefaultExportCharset { get; set; }
        IPopupProperties DefaultHelpPopupProperties { get; }
        IPopupLayoutDef DefaultHelpPopup_OBSOLETE { get; }
        short DefaultTextSearchMode { get; set; }
        string DefaultTheme { get; set; }
        bool DisableF1Help_OBSOLETE { get; set; }
        bool DisableLayoutUndo { get; set; }
        bool DisablePopupMenus { get; set; }
        bool DynamicReduceData { get; set; }
        int ElapsedSecondsBeforeClose { get; set; }
        bool EnableDynamicDataUpdate { get; set; }
        bool EnablePushFromServer { get; set; }
        IBaseFont Font_OBSOLETE { get; }
        int FreeDays { get; }
        bool GenerateLogfile { get; set; }
        bool HasCovertScript_OBSOLETE { get; }
        bool HasWorkingDirectory { get; set; }
        bool HideUnavailableMenuOptions { get; set; }
        int IdleSecondsBeforeClose { get; set; }
        bool IgnoreInfoLost { get; set; }
        bool InhibitAggressiveQvdCleaning { get; set; }
        bool InitialSelection { get; set; }
        double LastReduceTime { get; }
        double LastReloadTime { get; }
        string LastReloadTimeAsString { get; }
        IArrayOfLineageInfo Lineage { get; }
        ILocaleInfo LocaleInfo { get; }
        short LogfileIOMode { get; set; }
        int MaxCachedChartSize_OBSOLETE { get; set; }
        short MinimizedObjectStyle_OBSOLETE { get; set; }
        int ModuleSystemAccessIntended { get; }
        string MyWorkingDirectory { get; set; }
        string NotClearedForNamedUserDocumentCalReason { get; }
        bool OEMProtected { get; }
        object OEM_IDS { get; }
        short ObjectCaptionStyle { get; set; }
        IArrayOfActionItemDef OnActions_1_OBSOLETE { get; }
        IArrayOfActionItemDef OnActions_2_OBSOLETE { get; }
        IArrayOfActionItemDef OnActions_3_OBSOLETE { get; }
        string OnMacro_1_OBSOLETE { get; set; }
        string OnMacro_2_OBSOLETE { get; set; }
        string OnMacro_3_OBSOLETE { get; set; }
        IArrayOfActionItemDef OnOpenActionItems { get; }
        string OnOpenMacro_OBSOLETE { get; set; }
        IArrayOfActionItemDef OnPostReduceDataActionItems { get; }
        string OnPostReduceDataMacro_OBSOLETE { get; set; }
        IArrayOfActionItemDef OnPostReloadActionItems { get; }
        string OnPostReloadMacro_OBSOLETE { get; set; }
        IArrayOfActionItemDef OnSelectionActionItems { get; }
        string OnSelectionMacro_OBSOLETE { get; set; }
        int OpenPicCloseOnClick { get; set; }
        int OpenPicCloseWhenLoaded { get; set; }
        int OpenPicTimeout { get; set; }
        int PreviousFileFormat { get; set; }
        IPrinterOptions PrintSheetSettings { get; }
        bool ProhibitBinaryLoad { get; set; }
        IPublisherSchedule PublisherSchedule { get; }
        bool SaveAsPrim { get; }
        string Script { get; set; }
        int ScriptingEngine { get; set; }
        short SelectionAlpha { get; set; }
        IArrayOfColorAreaDef SelectionBgColor { get; }
        int SelectionColors { get; set; }
        IArrayOfColorAreaDef SelectionFgColor { get; }
        int SelectionStyle { get; set; }
        short ServerGracefulMode { get; set; }
        bool ShowTabRow { get; set; }
        object StateNames { get; set; }
        bool StrictDynamicReduction { get; set; }
        bool SuppressScriptProgressButtons { get; set; }
        IBaseFont TabRowActiveFont { get; }
        IColorAreaDef TabRowBgColor { get; }
        IBaseFont TabRowInactiveFont { get; }
        IPrinterOptions TableViewerPrintSettings { get; }
        short TabrowStyle { get; set; }
        IThumbNailSettings ThumbNailSettings { get; }
        int TimerPollInterval { get; set; }
        IBaseFont TxBuFont { get; }
        bool UseAjaxUI { get; set; }
        bool UseBkgImage { get; set; }
        bool UseMetaSectionAccessNames { get; set; }
        bool UsePassiveFtp { get; set; }
        bool UseWallpaperColor { get; set; }
        IDocumentUserPermissions UserPermissions { get; }
        double UtcLastReloadTime { get; }
        string VBModule { get; set; }
        int WarningDays { get; }
        bool WasSavedAsPrim { get; }
        string WindowTitle { get; set; }
        IArrayOfEditorBreakpoint breakpointList { get; }
    }

    public partial interface ILocaleInfo
    {
        ICalendarStrings CalendarStrings { get; }
        void CopyFrom(ILocaleInfo _From);
        object Default { get; }
    }

    public partial interface ICalendarStrings
    {
        void CopyFrom(ICalendarStrings _From);
        object DayNames { get; set; }
        object Default { get; }
        object LongDayNames { get; set; }
        object LongMonthNames { get; set; }
        object MonthNames { get; set; }
    }

    public partial interface ITableProperties
    {
        bool AllowMenuSort { get; set; }
        bool AllowPivoting { get; set; }
        bool BorderAboveSpacing { get; set; }
        short CellBackgroundAlpha { get; set; }
        short CellBorderAlpha { get; set; }
        object ColWidths { get; set; }
        void CopyFrom(ITableProperties _From);
        object Default { get; }
        ICellVariationDef DefaultDimCellVariation { get; }
        IArrayOfCellVariationDef DefaultExprCellVariations { get; }
        short DimensionVtBorderMode { get; set; }
        object DisplayOrder { get; set; }
        short ExpressionVtBorderMode { get; set; }
        short HeaderMultiLine { get; set; }
        bool Horizontal { get; set; }
        int HorizontalDimWidth { get; set; }
        int HorizontalExpWidth { get; set; }
        bool IndentMode { get; set; }
        object InterFieldSortOrder { get; set; }
        ICellVariationDef LabelCellVariation { get; }
        IValueExpr MaxNumShown { get; }
        int MaxNumberShown_LEGACY { get; set; }
        string MissingSymbol { get; set; }
        short MultiLine { get; set; }
        string NullSymbol { get; set; }
        short NumberOfLeftDimensions { get; set; }
        bool PivotAlwaysFullyExpanded { get; set; }
        short PivotTableTotalPosition { get; set; }
        bool PopulateMissingPivotCells { get; set; }
        ICellVariationDef PseudoDimCellVariation { get; }
        bool ShowSelectIndicators { get; set; }
        bool ShowSortIndicators { get; set; }
        bool StraightShowOthers { get; set; }
        object Striping { get; set; }
        short StyleNumber { get; set; }
        bool SuppressPivotExpandIconsOnPrint { get; set; }
        int TableTotalPosition { get; set; }
        bool UseOnlyFirstDimLabel { get; set; }
        bool UseTotalLabelForStraight { get; set; }
        bool VerticalLabels { get; set; }
    }

    public partial interface IButtonProperties
    {
        IArrayOfActionItemDef ActionItems { get; }
        bool Append_OBSOLETE { get; set; }
        IStringExpr Application_OBSOLETE { get; }
        short BkgAlpha { get; set; }
        IColorAreaDef BkgColor { get; }
        IImagePresentation BkgImageSettings { get; }
        short BtnStyle { get; set; }
        void CopyFrom(IButtonProperties _From);
        object Default { get; }
        IValueExpr EnableCondition { get; }
        IArrayOfStringExpr ErrorMessageOverrides { get; }
        short ExportNumberFormat_OBSOLETE { get; set; }
        bool ExportType_OBSOLETE { get; set; }
        IArrayOfButtolanvaLixField FieldList_OBSOLETE { get; }
        IStringExpr FileName_OBSOLETE { get; }
        IFrame Frame { get; }
        bool KillOnExit_OBSOLETE { get; set; }
        bool Labels_OBSOLETE { get; set; }
        string Macro_OBSOLETE { get; set; }
        ICalculationLimits Memory_OBSOLETE { get; }
        IStringExpr Parameters_OBSOLETE { get; }
        IPrinterOptions PrintSettings { get; }
        string Separator_OBSOLETE { get; set; }
        IFieldDefEx ShortcutField_OBSOLETE { get; }
        short ShortcutFunction { get; set; }
        bool SuppressMissing_OBSOLETE { get; set; }
        IStringExpr Text { get; }
        short TextAdjustHorizontal { get; set; }
        short TextAdjustVertical { get; set; }
        IColorAreaDef TextColor { get; }
        short Type_OBSOLETE { get; set; }
        bool UserSized { get; set; }
        bool UsesText { get; set; }
        IStringExpr WorkDir_OBSOLETE { get; }
    }

    public partial interface IFrameParentDef
    {
        void CopyFrom(IFrameParentDef _From);
        object Default { get; }
        IRect MinimizedRect { get; }
        short ShowMode { get; set; }
        short ZedLevel { get; set; }
        string ObjectId { get; set; }
        IRect Rect { get; }
    }

    public partial interface IMainExpressionData
    {
        void CopyFrom(IMainExpressionData _From);
        IExpressionDataEx Data { get; }
        object Default { get; }
        IArrayOfSubExpressionDataLevel1 SubExpressions { get; }
    }

    public partial interface IFieldProperties
    {
        bool AutoInfo_OBSOLETE { get; set; }
        bool CanAnd { get; }
        bool CanFrequecy { get; }
        object Default { get; }
        bool DefaultMultiColumn { get; set; }
        short DefaultMultiLine { get; set; }
        short DefaultNumAdjust { get; set; }
        bool DefaultOrderByRow { get; set; }
        bool DefaultShowBorders { get; set; }
        short DefaultTextAdjust { get; set; }
        bool IsAnd { get; set; }
        bool IsInputField { get; }
        bool IsNumeric { get; }
        bool IsSemantic { get; }
        long MaxFreq { get; }
        string Name { get; }
        int NoOfValues { get; }
        IFieldAttributes NumberPresentation { get; }
        bool NumberPresentationSurvive { get; set; }
        IArrayOfActionItemDef OnChangeActionItems { get; }
        string OnChangeMacro_OBSOLETE { get; set; }
        IArrayOfActionItemDef OnLockActionItems { get; }
        string OnLockMacro_OBSOLETE { get; set; }
        IArrayOfActionItemDef OnSelectActionItems { get; }
        string OnSelectMacro_OBSOLETE { get; set; }
        IArrayOfActionItemDef OnUnlockActionItems { get; }
        string OnUnlockMacro_OBSOLETE { get; set; }
        bool OneAndOnlyOne { get; set; }
        bool ShowAlternatives { get; set; }
        ISortCriteria SortCriteria { get; }
        void CopyFrom(IFieldProperties _From);
    }

    public partial interface IFieldDescription
    {
        bool AlwaysOneSelected { get; set; }
        bool AndMode { get; set; }
        int Cardinal { get; set; }
        string Comment { get; set; }
        object Default { get; }
        bool DistinctOnly { get; set; }
        bool HasInfo_OBSOLETE { get; set; }
        bool IsHidden { get; set; }
        bool IsLocked { get; set; }
        bool IsNumeric { get; set; }
        bool IsSemantic { get; set; }
        bool IsSystem { get; set; }
        int PossibleCount_OBSOLETE { get; set; }
        object SrcTables { get; set; }
        object Tags { get; set; }
        long TotalCount { get; set; }
    }

    public partial interface IContainerProperties
    {
        IArrayOfContainerItemDef ContainedObjects { get; }
        void CopyFrom(IContainerProperties _From);
        object Default { get; }
        IFrame Frame { get; }
        int GridCellSpacing { get; set; }
        int GridColumns { get; set; }
        object GridHorizontalDividers { get; set; }
        int GridRows { get; set; }
        object GridVerticalDividers { get; set; }
        short Mode { get; set; }
        IPrinterOptions PrintSettings { get; }
        bool ShowObjectTypeIcons { get; set; }
        int SingleObjectActiveIndex { get; set; }
        short SingleObjectMode { get; set; }
        short SingleObjectStyle { get; set; }
        IColorAreaDef TabColor { get; }
        IColorAreaDef TextColor { get; }
    }

    public partial interface IArrayOfContainerItemDef
    {
        void CopyFrom(IArrayOfContainerItemDef _From);
    }

    public partial interface IContainerItemDef
    {
        void CopyFrom(IContainerItemDef _From);
        object Default { get; }
        IStringValue Text { get; }
        string Id_OBSOLETE { get; set; }
        IFrameParentDef Def { get; }
    }

    public partial interface ICurrentSelectionProperties
    {
        void CopyFrom(ICurrentSelectionProperties _From);
        object Default { get; }
        ICurrentSelectionLayout Layout { get; }
        IArrayOfActionItemDef OnSelectActionItems { get; }
        IPrinterOptions PrintSettings { get; }
        IStringExpr Title { get; }
    }

    public partial interface IGraphProperties
    {
        IArrayOfActionItemDef ActionItems { get; }
        bool Cacheable { get; set; }
        IChartProperties ChartProperties { get; }
        void CopyFrom(IGraphProperties _From);
        object CycleExpPos_OBSOLETE { get; set; }
        object Default { get; }
        bool Detached { get; set; }
        IArrayOfChartDimensionDataDef Dimensions { get; }
        IValueExpr EvaluationCondition { get; }
        IArrayOfArrayOfMainExpressionData Expressions { get; }
        IGraphLayout GraphLayout { get; }
        ICalculationLimits Memory { get; }
        IArrayOfActionItemDef OnSelectActionItems { get; }
        IPrinterOptions PrintSettings { get; }
        bool ReadOnly { get; set; }
        bool ShowNumbersOnBarsZeroValues { get; set; }
        short SortByYValue { get; set; }
        bool SuppressMissing { get; set; }
        bool SuppressZero { get; set; }
        ITableProperties TableProperties { get; }
    }

    public partial interface IReturn1
    {
        IArrayOfFieldAttributes ColumnAttrs { get; }
        int Default { get; }
        object ColumnNames { get; }
    }

    public partial interface IExpressionVisualDef
    {
        bool BckAsBar { get; set; }
        bool BckAsLine { get; set; }
        bool BckAsSymbol { get; set; }
        int BorderWidth { get; set; }
        IArrayOfCellVariationDef CellVariations { get; }
        int ColWidth { get; set; }
        IArrayOfColorAreaDef ColorMap_OBSOLETE { get; }
        void CopyFrom(IExpressionVisualDef _From);
        object Default { get; }
        IColorAreaDef EndColor_OBSOLETE { get; }
        short ExpType { get; set; }
        IArrayOfExpressionType ExpressionTypes { get; }
        IGaugeSettingsDef GaugeSettings { get; }
        bool HighlightEndPoint_OBSOLETE { get; set; }
        bool HighlightMaxPoint_OBSOLETE { get; set; }
        bool HighlightMinPoint_OBSOLETE { get; set; }
        bool HighlightStartPoint_OBSOLETE { get; set; }
        ICellImageRepresentation ImageRepresentation { get; }
        bool Invisible { get; set; }
        IStringExpr Label { get; }
        short LabelVerticalAdjust { get; set; }
        short LineMode { get; set; }
        IColorAreaDef MaxColor_OBSOLETE { get; }
        IColorAreaDef MinColor_OBSOLETE { get; }
        IMiniChartCellSettingsDef MiniChartCellSettings { get; }
        IMiniChartSettingsDef_OBSOLETE MiniChartSettings_OBSOLETE { get; }
        IFieldAttributes NumberPresentation { get; }
        bool NumbersOnBars { get; set; }
        bool PrimaryAxis { get; set; }
        bool Searchable { get; set; }
        bool ShowAsBar { get; set; }
        bool ShowAsLine { get; set; }
        bool ShowAsPopup { get; set; }
        bool ShowAsSymbol { get; set; }
        bool ShowAsTextInChart { get; set; }
        bool ShowAsTextOnAxis { get; set; }
        bool ShowAsWhisker_OBSOLETE { get; set; }
        bool ShowExpressionLabel { get; set; }
        bool Smooth_OBSOLETE { get; set; }
        IColorAreaDef StartColor_OBSOLETE { get; }
        short SymbolMode { get; set; }
        short VerticalAdjust { get; set; }
        IVisualCuesDef VisualCues { get; }
    }

    public partial interface IFieldDefEx
    {
        void CopyFrom(IFieldDefEx _From);
        object Default { get; }
        short Type { get; set; }
    }

    public partial interface IExpressionDataEx
    {
        IAttributeExpressions AttributeExpressions { get; }
        IAxisDef AxisData { get; }
        void CopyFrom(IExpressionDataEx _From);
        object Default { get; }
        ICondExDef EnableCondition { get; }
        IExpressionData ExpressionData { get; }
        IExpressionVisualDef ExpressionVisual { get; }
    }

    public partial interface ISheetProperties
    {
        IColorAreaDef BkgColor { get; }
        IImagePresentation BkgImageSettings { get; }
        IArrayOfFrameParentDef ChildObjects { get; }
        IArrayOfColorAreaDef ColorMap { get; }
        object Default { get; }
        IArrayOfActionItemDef OnActivateActionItems { get; }
        IArrayOfActionItemDef OnDeactivateActionItems { get; }
        IBaseFont SheetFont { get; }
        ICondDef Show { get; }
        ITabAttributes TabAttr { get; }
        ISheetPermissions UserPermissions { get; }
        double ZoomFactor { get; set; }
        void CopyFrom(ISheetProperties _From);
    }

    public partial interface IGroupProperties
    {
        object Default { get; }
        IArrayOfFieldDefEx FieldDefs { get; }
        bool IsCyclic { get; set; }
        object Labels { get; set; }
        string Name { get; set; }
        bool Present { get; set; }
        IArrayOfSortCriteria SortCriterias { get; }
        void CopyFrom(IGroupProperties _From);
    }

    public partial interface IVariableDescription
    {
        object Default { get; }
        bool IsConfig { get; set; }
        bool IsReserved { get; set; }
        string RawValue { get; set; }
        IAlfaNumString ShownValue { get; }
    }

    public partial interface IVariableProperties
    {
        string Comment { get; set; }
        short ConstraintsFlag { get; set; }
        object Default { get; }
        bool EnableExpressionEditDlg { get; set; }
        IStringExpr ErrorMessage { get; }
        short IconType { get; set; }
        bool IncludeInBookmark { get; set; }
        string InputConstraint { get; set; }
        short MRUCount { get; set; }
        string Name { get; set; }
        IFieldAttributes NumberPresentation { get; }
        IArrayOfActionItemDef OnChangeActionItems { get; }
        string OnChangeMacro_OBSOLETE { get; set; }
        IArrayOfActionItemDef OnInputActionItems { get; }
        string OnInputMacro_OBSOLETE { get; set; }
        object PreDefinedList { get; set; }
        short StandardType { get; set; }
        bool UseCalendarControl_OBSOLETE { get; set; }
        bool UseMRU { get; set; }
        bool UseMsgOnError { get; set; }
        bool UsePredefListedValues { get; set; }
        bool UsePredefNumberSeries { get; set; }
        bool UseScroll { get; set; }
        bool UseSoundOnError { get; set; }
        double dFrom { get; set; }
        double dStep { get; set; }
        double dTo { get; set; }
        void CopyFrom(IVariableProperties _From);
    }

    public partial interface IReport
    {
        string Comment { get; set; }
        void CopyFrom(IReport _From);
        object Default { get; }
        IStringExpr DynamicName { get; }
        IReportInitialSelection InitialSelection { get; }
        int LastPaperHeightMM { get; set; }
        int LastPaperWidthMM { get; set; }
        IArrayOfReportPage Pages { get; }
        IPrinterOptions PrintOptions { get; }
        ICondDef Show { get; }
        short Type { get; set; }
        string User { get; set; }
        double UtcModifyTime { get; set; }
        IReportBanding Banding { get; }
    }

    public partial interface ITextObjectProperties
    {
        void CopyFrom(ITextObjectProperties _From);
        object Default { get; }
        ITextObjectLayout Layout { get; }
        IPrinterOptions PrintSettings { get; }
        bool UserSized { get; set; }
    }

    public partial interface ITableBoxLayout
    {
        bool AllowDragNDrop { get; set; }
        void CopyFrom(ITableBoxLayout _From);
        object Default { get; }
        IFrame Frame { get; }
        short HeaderMultiLine { get; set; }
        short MultiLine { get; set; }
        bool ReadOnly { get; set; }
        bool ShowSelectIndicators { get; set; }
        bool ShowSortIndicators { get; set; }
        object Striping { get; set; }
        bool VerticalLabels { get; set; }
        IArrayOfLTableColLayout ColLayouts { get; }
    }

    public partial interface ILTableColLayout
    {
        int ColWidth { get; set; }
        void CopyFrom(ILTableColLayout _From);
        object Default { get; }
        short DefaultSearchMode { get; set; }
        IArrayOfCellVariationDef DimCellVariations { get; }
        bool DropdownSelect { get; set; }
        short ExcludedValuesMode { get; set; }
        IFieldDefEx Field { get; }
        ICellImageRepresentation ImageRepresentation { get; }
        IStringExpr Label { get; }
        short LabelVerticalAdjust { get; set; }
        bool NullSuppression { get; set; }
        IFieldAttributes NumberPresentation { get; }
        short Presentation { get; set; }
        int SelectionStyle { get; set; }
        ISortCriteria SortCriteria { get; }
    }

    public partial interface ITableBoxProperties
    {
        short CellBackgroundAlpha { get; set; }
        short CellBorderAlpha { get; set; }
        void CopyFrom(ITableBoxProperties _From);
        object Default { get; }
        IArrayOfStringExpr ErrorMessageOverrides { get; }
        IValueExpr EvaluationCondition { get; }
        object InterFieldSortOrder { get; set; }
        ICellVariationDef LabelCellVariation { get; }
        ITableBoxLayout Layout { get; }
        ICalculationLimits Memory { get; }
        IArrayOfActionItemDef OnSelectActionItems { get; }
        IPrinterOptions PrintSettings { get; }
        int StyleNumber { get; set; }
    }

    public partial interface IListBoxProperties
    {
        IFieldDefEx Def { get; }
        object Default { get; }
        IArrayOfMainExpressionData Expressions { get; }
        IListBoxLayout Layout { get; }
        string MissingSymbol { get; set; }
        IMoreSearchSettings MoreSearchSettings { get; }
        string NullSymbol { get; set; }
        IFieldAttributes NumberPresentation { get; }
        IArrayOfActionItemDef OnSelectActionItems { get; }
        IPrinterOptions PrintSettings { get; }
        ISortCriteria SortCriteria { get; }
        bool SuppressAutoSortByState { get; set; }
        IStringExpr Title { get; }
        void CopyFrom(IListBoxProperties _From);
    }

    public partial interface IMultiBoxProperties
    {
        void CopyFrom(IMultiBoxProperties _From);
        object Default { get; }
        IMultiBoxLayout Layout { get; }
        IArrayOfMultiBoxMemberAttributes MemberAttributes { get; }
        bool MultiColumn_OBSOLETE { get; set; }
        short NumAdjust { get; set; }
        IArrayOfActionItemDef OnSelectActionItems { get; }
        short PreferredTextSearchMode { get; set; }
        IPrinterOptions PrintSettings { get; }
        bool SortByApplicability { get; set; }
        short TextAdjust { get; set; }
    }

    public partial interface IStatisticsBoxProperties
    {
        void CopyFrom(IStatisticsBoxProperties _From);
        object Default { get; }
        IFieldDefEx FieldDef { get; }
        object Labels { get; set; }
        IStatisticsBoxLayout Layout { get; }
        IArrayOfActionItemDef OnSelectActionItems { get; }
        IPrinterOptions PrintSettings { get; }
        IArrayOfStatisticsBoxRow Rows { get; }
        bool ShowBorders { get; set; }
        IStringExpr Title { get; }
    }

    public partial interface ISliderProperties
    {
        void CopyFrom(ISliderProperties _From);
        object Default { get; }
        ISliderLayout Layout { get; }
        IFieldDefEx Name1 { get; }
        IFieldDefEx Name2 { get; }
        IPrinterOptions PrintSettings { get; }
        ISortCriteria SortCriteria { get; }
    }

    public partial interface ILineArrowProperties
    {
        void CopyFrom(ILineArrowProperties _From);
        object Default { get; }
        ILineArrowLayout Layout { get; }
    }

    public partial interface IArrayOfArrayOfMainExpressionData
    {
        IArrayOfMainExpressionData this[int Index] { get; }
    }

    public partial interface IGraphLayout
    {
        void CopyFrom(IGraphLayout _From);
        object Default { get; }
        IArrayOfStringExpr ErrorMessageOverrides { get; }
        IFastChange FastChange { get; }
        IFrame Frame { get; }
        short GraphMode { get; set; }
        bool MiniChartLook { get; set; }
        IStringExpr OtherString_OBSOLETE { get; }
        IStringExpr TotalString_OBSOLETE { get; }
        IStringExpr WindowTitle { get; }
    }

    public partial interface IInputBoxProperties
    {
        void CopyFrom(IInputBoxProperties _From);
        object Default { get; }
        IInputBoxLayout Layout { get; }
        IArrayOfActionItemDef OnSelectActionItems { get; }
        IPrinterOptions PrintSettings { get; }
    }

    public partial interface Document : Doc
    {
    }
}
