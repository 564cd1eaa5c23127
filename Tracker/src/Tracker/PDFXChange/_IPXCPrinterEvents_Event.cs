/*
 * Exposes the printer callbacks as .NET events; ComEventInterface ties each event to the
 * same-named method of _IPXCPrinterEvents, and the runtime connects handlers to the component as
 * they are added.
 */
using System.Runtime.InteropServices;

namespace Tracker.PDFXChange
{
[ComImport, TypeIdentifier("0A8E6A2C-43A6-48FE-953C-4668DC9F0352", "Tracker.PDFXChange._IPXCPrinterEvents_Event"), ComEventInterface(typeof(_IPXCPrinterEvents), typeof(_IPXCPrinterEvents)), Guid("1C0BE346-C08E-3DBD-B9FA-8B25255C8F45")]
public interface _IPXCPrinterEvents_Event
{
	event _IPXCPrinterEvents_OnStartDocEventHandler OnStartDoc;

	event _IPXCPrinterEvents_OnStartPageEventHandler OnStartPage;

	event _IPXCPrinterEvents_OnEndPageEventHandler OnEndPage;

	event _IPXCPrinterEvents_OnEndDocEventHandler OnEndDoc;

	event _IPXCPrinterEvents_OnFileSavedEventHandler OnFileSaved;

	event _IPXCPrinterEvents_OnFileSentEventHandler OnFileSent;

	event _IPXCPrinterEvents_OnErrorEventHandler OnError;

	event _IPXCPrinterEvents_OnDocSpooledEventHandler OnDocSpooled;
}
}
