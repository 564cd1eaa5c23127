/*
 * Handler signature for a printer COM event that passes a job ID and a BSTR file name.
 */
using System.Runtime.InteropServices;

namespace Tracker.PDFXChange
{
[TypeIdentifier("0A8E6A2C-43A6-48FE-953C-4668DC9F0352", "Tracker.PDFXChange._IPXCPrinterEvents_OnFileSavedEventHandler")]
public delegate void _IPXCPrinterEvents_OnFileSavedEventHandler([In] int JobID, [In][MarshalAs(UnmanagedType.BStr)] string lpszFileName);
}
