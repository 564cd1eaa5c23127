/*
 * Declares an IUnknown-only COM interface, with no IDispatch access, that wraps a COM IStream as a
 * .NET Stream and a Stream as an IStream, taking a caller-chosen DisposeOnRelease flag.
 */
using System;
using System.IO;
using System.Runtime.InteropServices.ComTypes;

namespace Telmerio.NET.DelphiInterop
{
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    [System.Runtime.InteropServices.Guid("ED3B9C3E-1BFF-41A4-92E5-1B84346B92E3")]
    public interface IComHelper
    {
        Stream CreateStreamFromIStream(IStream source);
        IStream CreateIStreamFromStream(Stream source, bool DisposeOnRelease);
    }
}
