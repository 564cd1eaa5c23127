/*
 * Declares the dispatch interface through which the printer component calls back for each job
 * stage: document and page start and end, file saved or sent, errors and spooling. Every callback
 * carries the job id.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Tracker.PDFXChange
{
/// <summary>
/// InterfaceIsIDispatch routes calls by DispId, so these DispIds must match the component's.
/// </summary>
[ComImport, Guid("3A5C8949-679E-4E2B-BA27-59AD6B1DBE40"), TypeIdentifier, InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
public interface _IPXCPrinterEvents
{
	/// <summary>
	/// PreserveSig keeps each method's void signature as declared instead of translating an
	/// HRESULT.
	/// </summary>
	[MethodImpl(MethodImplOptions.PreserveSig), DispId(1)]
	void OnStartDoc([In] int JobID, [In][MarshalAs(UnmanagedType.BStr)] string lpszDocName, [In][MarshalAs(UnmanagedType.BStr)] string lpszAppName);

	[DispId(2), MethodImpl(MethodImplOptions.PreserveSig)]
	void OnStartPage([In] int JobID, [In] int nPageNumber);

	[DispId(3), MethodImpl(MethodImplOptions.PreserveSig)]
	void OnEndPage([In] int JobID, [In] int nPageNumber);

	[DispId(4), MethodImpl(MethodImplOptions.PreserveSig)]
	void OnEndDoc([In] int JobID, [In] int nResult);

	[DispId(5), MethodImpl(MethodImplOptions.PreserveSig)]
	void OnFileSaved([In] int JobID, [In][MarshalAs(UnmanagedType.BStr)] string lpszFileName);

	[DispId(6), MethodImpl(MethodImplOptions.PreserveSig)]
	void OnFileSent([In] int JobID, [In][MarshalAs(UnmanagedType.BStr)] string lpszFileName);

	[MethodImpl(MethodImplOptions.PreserveSig), DispId(7)]
	void OnError([In] int JobID, [In] int dwErrorCode);

	[DispId(8), MethodImpl(MethodImplOptions.PreserveSig)]
	void OnDocSpooled([In] int JobID, [In][MarshalAs(UnmanagedType.BStr)] string lpszDocName, [In][MarshalAs(UnmanagedType.BStr)] string lpszAppName);
}
}
