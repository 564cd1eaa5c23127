/*
 * Extension methods that wrap a .NET Stream as a COM IStream or a COM IStream as a Stream;
 * DisposeOnRelease defaults to true.
 */
using System.IO;
using System.Runtime.InteropServices.ComTypes;

namespace Telmerio.NET.DelphiInterop
{
    public static class IStreamExtension
    {
        public static IStream AsIStream(this Stream stream, bool DisposeOnRelease = true)
            => new IStreamStreamWrapper(stream, DisposeOnRelease);

        public static Stream AsStream(this IStream stream)
            => new StreamIStreamWrapper(stream);
    }
}
