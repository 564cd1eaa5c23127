namespace Tracker.PDFXChange
{
/// <summary>
/// The driver's control object: hands out a printer by server, name and registration values,
/// and removes orphaned printer instances.
/// </summary>
public interface IPXCControlEx
{
	object this[string pServerName, string pPrinterName, string pRegKey, string pDevCode] { get; }

	void RemoveOrphanPrinters(string pServerName, string pPrinterName);
}

/// <summary>
/// The control coclass created from CLSID 24DFB749-780D-41B4-9BE3-8894D202B944.
/// </summary>
public interface CPXCControlEx : IPXCControlEx
{
}
}
