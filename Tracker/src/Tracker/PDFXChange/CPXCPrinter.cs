namespace Tracker.PDFXChange
{
/// <summary>
/// The printer coclass as the wrapper uses it: the printer's dispatch interface together with its
/// events.
/// </summary>
public interface CPXCPrinter : IPXCPrinter, _IPXCPrinterEvents_Event
{
}
}
