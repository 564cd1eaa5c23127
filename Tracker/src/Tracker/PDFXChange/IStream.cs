using System.Runtime.InteropServices;

namespace Tracker.PDFXChange
{
/// <summary>
/// The COM IStream the printer stores its options in; only passed through.
/// </summary>
[ComImport, Guid("0000000C-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface IStream
{
}
}
