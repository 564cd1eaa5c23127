/*
 * Exposes the Stream-to-IStream and IStream-to-Stream wrappers as IComHelper interface methods.
 */
using System.IO;
using System.Runtime.InteropServices.ComTypes;

namespace Telmerio.NET.DelphiInterop
{
    class ComHelper : IComHelper
    {
        public Stream CreateStreamFromIStream(IStream source) => source.AsStream();
        public IStream CreateIStreamFromStream(Stream source, bool DisposeOnRelease) => source.AsIStream(DisposeOnRelease);

    }
}
