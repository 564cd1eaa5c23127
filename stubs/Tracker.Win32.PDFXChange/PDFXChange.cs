// Stands in for the 32-bit COM interop types of the PDF printer driver (a device installed on
// Windows). Declarations only, the members Tracker's 32-bit printer wrapper calls; the driver's
// control object is created from its CLSID, which no machine here registers, so nothing here is
// ever reached at run time.
using System.Runtime.InteropServices;

namespace Tracker.Win32.PDFXChange
{
    /// <summary>
    /// Declares print events, event delegates and three interfaces: an empty stream, a printer with
    /// option, watermark, bookmark and print calls plus its events, and a control object indexed by
    /// server, printer, key and code.
    /// </summary>
    public enum PrintEvent
    {
        event_None = 0,
        event_StartDoc = 1,
        event_StartPage = 2,
        event_EndPage = 3,
        event_EndDoc = 4,
        event_DocumentSaved = 5,
        event_DocumentSent = 6
    }

    /// <summary>
    /// The COM IStream's interop declaration carries Read, Write, Seek and the other stream
    /// methods; this one declares none, so its values can only be passed on.
    /// </summary>
    [ComImport, Guid("0000000C-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IStream
    {
    }

    public delegate void _IPXCPrinterEvents_OnStartDocEventHandler(int JobID, string lpszDocName, string lpszAppName);
    public delegate void _IPXCPrinterEvents_OnStartPageEventHandler(int JobID, int nPageNumber);
    public delegate void _IPXCPrinterEvents_OnEndPageEventHandler(int JobID, int nPageNumber);
    public delegate void _IPXCPrinterEvents_OnEndDocEventHandler(int JobID, int nResult);
    public delegate void _IPXCPrinterEvents_OnFileSavedEventHandler(int JobID, string lpszFileName);
    public delegate void _IPXCPrinterEvents_OnFileSentEventHandler(int JobID, string lpszFileName);
    public delegate void _IPXCPrinterEvents_OnErrorEventHandler(int JobID, int dwErrorCode);
    public delegate void _IPXCPrinterEvents_OnDocSpooledEventHandler(int JobID, string lpszDocName, string lpszAppName);

    public interface CPXCPrinter
    {
        object get_Option(string c);
        string Name { get; }
        void SetRegInfo(string pRegKey, string pDevCode);
        void ResetDefaults();
        void ApplyOptions(int dwFlags);
        PrintEvent LastPrintEvent { get; }
        void PrintDocument(string documentFileName, int waitForFinish);
        void WaitForPrintEvent(PrintEvent @event, int timeOut);
        int AddBookmarkItem(int nParent, int dwDetectFlags, string sDet_FontName, int nDet_FontStyle, int nDet_Size, int nDet_SizeDelta, int nDet_TextColor, int dwDisplayFlags, int dwDisplayColor);
        void AddTextWatermark(string sName, string sText, string sFontName, int dwFontWeight, int bItalic, int bOutline, int nFontSize, int nLineWidth, int nTextColor, int dwAlign, int xOffset, int yOffset, int nAngle, int dwOpacity, int dwFlags, int dwPlaceType, string sRange);
        void AddImageWatermark(string sName, string sImageFileName, int dwTransColor, int dwWidth, int dwHeight, int dwAlign, int xOffset, int yOffset, int nAngle, int dwOpacity, int dwFlags, int dwPlaceType, string sRange);
        void StorePrinterOptions(IStream pStream);
        void ReStorePrinterOptions(IStream pStream);
        void SetAsDefaultPrinter();
        void RestoreDefaultPrinter();
        void AddSMTPServer(string sName, int nPort, int bNeedAuth, string sUser, string sPassword, int bSecureConnection);
        void ShowSettings(uint hParent, out bool bOK);
        int AddBookmakrkItem(int nParent, int dwDetectFlags, string sDet_FontName, int nDet_FontStyle, int nDet_Size, int nDet_SizeDelta, int nDet_TextColor, int dwDisplayFlags, int dwDisplayColor);

        event _IPXCPrinterEvents_OnStartDocEventHandler OnStartDoc;
        event _IPXCPrinterEvents_OnStartPageEventHandler OnStartPage;
        event _IPXCPrinterEvents_OnEndPageEventHandler OnEndPage;
        event _IPXCPrinterEvents_OnEndDocEventHandler OnEndDoc;
        event _IPXCPrinterEvents_OnFileSavedEventHandler OnFileSaved;
        event _IPXCPrinterEvents_OnFileSentEventHandler OnFileSent;
        event _IPXCPrinterEvents_OnErrorEventHandler OnError;
        event _IPXCPrinterEvents_OnDocSpooledEventHandler OnDocSpooled;
    }

    public interface CPXCControlEx
    {
        object this[string pServerName, string pPrinterName, string pRegKey, string pDevCode] { get; }

        void RemoveOrphanPrinters(string pServerName, string pPrinterName);
    }
}
