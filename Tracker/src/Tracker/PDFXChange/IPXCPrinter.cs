/*
 * Declares the COM printer interface the wrappers call. It covers reading options and the name,
 * registering, resetting and applying settings, printing a file and waiting for print events. It
 * also covers adding bookmarks, watermarks and SMTP servers, storing options to a stream,
 * switching the system default printer and showing the settings dialog. Each member carries the
 * DispId the component expects, and every string argument is marshaled as a BStr.
 */
using System.Runtime.InteropServices;

namespace Tracker.PDFXChange
{
/// <summary>
/// TypeIdentifier lets this local definition be treated as equivalent to the component's interface
/// with the same Guid.
/// </summary>
[ComImport, Guid("73D6873C-BD16-49E6-A160-81D847A24DF7"), TypeIdentifier]
public interface IPXCPrinter
{
	[DispId(0)]
	object get_Option([In][MarshalAs(UnmanagedType.BStr)] string c);

	string Name
	{
		[DispId(1)][return: MarshalAs(UnmanagedType.BStr)]
		get;
	}

	[DispId(3)]
	void SetRegInfo([In][MarshalAs(UnmanagedType.BStr)] string pRegKey, [In][MarshalAs(UnmanagedType.BStr)] string pDevCode);

	[DispId(4)]
	void ResetDefaults();

	[DispId(5)]
	void ApplyOptions([In] int dwFlags);

	/// <summary>
	/// Latest event reported for the current job; EndPrint polls it until it reads
	/// event_DocumentSaved.
	/// </summary>
	PrintEvent LastPrintEvent
	{
		[DispId(6)]
		get;
	}

	[DispId(7)]
	void PrintDocument([In][MarshalAs(UnmanagedType.BStr)] string documentFileName, [In] int waitForFinish);

	[DispId(8)]
	void WaitForPrintEvent([In] PrintEvent @event, [In] int timeOut);

	[DispId(9)]
	int AddBookmarkItem([In] int nParent, [In] int dwDetectFlags, [In][MarshalAs(UnmanagedType.BStr)] string sDet_FontName, [In] int nDet_FontStyle, [In] int nDet_Size, [In] int nDet_SizeDelta, [In] int nDet_TextColor, [In] int dwDisplayFlags, [In] int dwDisplayColor);

	[DispId(10)]
	void AddTextWatermark([In][MarshalAs(UnmanagedType.BStr)] string sName, [In][MarshalAs(UnmanagedType.BStr)] string sText, [In][MarshalAs(UnmanagedType.BStr)] string sFontName, [In] int dwFontWeight, [In] int bItalic, [In] int bOutline, [In] int nFontSize, [In] int nLineWidth, [In] int nTextColor, [In] int dwAlign, [In] int xOffset, [In] int yOffset, [In] int nAngle, [In] int dwOpacity, [In] int dwFlags, [In] int dwPlaceType, [In][MarshalAs(UnmanagedType.BStr)] string sRange);

	[DispId(11)]
	void AddImageWatermark([In][MarshalAs(UnmanagedType.BStr)] string sName, [In][MarshalAs(UnmanagedType.BStr)] string sImageFileName, [In] int dwTransColor, [In] int dwWidth, [In] int dwHeight, [In] int dwAlign, [In] int xOffset, [In] int yOffset, [In] int nAngle, [In] int dwOpacity, [In] int dwFlags, [In] int dwPlaceType, [In][MarshalAs(UnmanagedType.BStr)] string sRange);

	[DispId(12)]
	void StorePrinterOptions([In][MarshalAs(UnmanagedType.Interface)] IStream pStream);

	[DispId(13)]
	void ReStorePrinterOptions([In][MarshalAs(UnmanagedType.Interface)] IStream pStream);

	[DispId(14)]
	void SetAsDefaultPrinter();

	[DispId(15)]
	void RestoreDefaultPrinter();

	[DispId(16)]
	void AddSMTPServer([In][MarshalAs(UnmanagedType.BStr)] string sName, [In] int nPort, [In] int bNeedAuth, [In][MarshalAs(UnmanagedType.BStr)] string sUser, [In][MarshalAs(UnmanagedType.BStr)] string sPassword, [In] int bSecureConnection);

	/// <summary>
	/// hParent is a window handle; the Win32 wrapper narrows it to uint before calling.
	/// </summary>
	[DispId(17)]
	void ShowSettings([In] ulong hParent, out bool bOK);

	/// <summary>
	/// Same parameters and result as AddBookmarkItem, reached under DispId 110.
	/// </summary>
	[DispId(110)]
	int AddBookmakrkItem([In] int nParent, [In] int dwDetectFlags, [In][MarshalAs(UnmanagedType.BStr)] string sDet_FontName, [In] int nDet_FontStyle, [In] int nDet_Size, [In] int nDet_SizeDelta, [In] int nDet_TextColor, [In] int dwDisplayFlags, [In] int dwDisplayColor);
}
}
