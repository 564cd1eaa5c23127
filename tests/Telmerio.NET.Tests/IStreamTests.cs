/*
 * Tests the AsIStream and AsStream extensions, which wrap a .NET Stream as a COM IStream and back
 * again. The round trip must keep length, reading, seeking, writing and SetLength, and releasing
 * the IStream disposes the wrapped stream only when asked.
 */
using System;
using System.IO;
using System.Linq;
using Telmerio.NET.DelphiInterop;
using Xunit;

namespace Telmerio.NET.Tests
{
    public class IStreamTests
    {
        [Fact]
        public void StreamSurvivesTheIStreamWrapperBothWays()
        {
            // 100000 bytes, each i cast to byte, so values repeat 0 to 255 and a shifted offset
            // would show up.
            var bytes = Enumerable.Range(0, 100000).Select(i => (byte)i).ToArray();
            var inner = new MemoryStream();
            inner.Write(bytes, 0, bytes.Length);
            inner.Position = 0;

            using (var outer = inner.AsIStream(false).AsStream())
            {
                Assert.Equal(bytes.Length, outer.Length);
                // The buffer is 10 bytes longer than the data, so the loop keeps reading until
                // Read returns 0 and would catch any extra bytes.
                var read = new byte[bytes.Length + 10];
                var total = 0;
                int n;
                while ((n = outer.Read(read, total, read.Length - total)) > 0)
                    total += n;
                Assert.Equal(bytes, read.Take(total));
                Assert.Equal(bytes.Length, outer.Position);

                outer.Position = 10;
                // Offset 1 and count 2 write {2,3} at positions 10 and 11, leaving the position at
                // 12.
                outer.Write(new byte[] { 1, 2, 3, 4 }, 1, 2);
                Assert.Equal(12, outer.Position);
                // Truncates to 20 bytes, so the expected result is 10 original bytes, {2,3}, then
                // original bytes 12 to 19.
                outer.SetLength(20);
            }
            Assert.Equal(bytes.Take(10).Concat(new byte[] { 2, 3 }).Concat(bytes.Skip(12).Take(8)), inner.ToArray());
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ReleasingTheIStreamDisposesTheStreamOnlyWhenAsked(bool disposeOnRelease)
        {
            var inner = new MemoryStream(new byte[4]);

            ((IDisposable)inner.AsIStream(disposeOnRelease)).Dispose();

            // A disposed MemoryStream reports CanRead false, so CanRead shows whether releasing
            // the IStream disposed it.
            Assert.Equal(!disposeOnRelease, inner.CanRead);
        }
    }
}
