/*
 * Lets COM code read, write, seek and size a managed Stream through IStream. Each call goes
 * straight to the Stream, and the optional out counts are written through the caller's pointers.
 * Dispose and the finalizer share Release, which clears the reference, so a second release
 * disposes nothing.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Telmerio.NET.DelphiInterop
{
    /// <summary>
    /// COM IStream over a managed Stream. With DisposeOnRelease, releasing the wrapper (Dispose,
    /// or collection once COM has let go of it) also disposes the wrapped Stream.
    /// </summary>
    internal sealed class IStreamStreamWrapper : IStream, IDisposable
    {
        /// <summary>
        /// Storage type code that Stat reports for a stream.
        /// </summary>
        private const int STGTY_STREAM = 2;
        private const int STG_E_INVALIDFUNCTION = unchecked((int)0x80030001);

        private Stream mSource;
        private readonly bool mDisposeOnRelease;

        internal IStreamStreamWrapper(Stream source, bool DisposeOnRelease)
        {
            this.mSource = source;
            this.mDisposeOnRelease = DisposeOnRelease;
        }

        ~IStreamStreamWrapper()
        {
            Release();
        }

        public void Dispose()
        {
            Release();
            GC.SuppressFinalize(this);
        }

        private void Release()
        {
            if (this.mDisposeOnRelease)
                this.mSource?.Dispose();
            this.mSource = null;
        }

        public void Read(byte[] pv, int cb, IntPtr pcbRead)
        {
            int read = 0, n;
            // Stream.Read may return fewer bytes than asked, so reading repeats until cb bytes
            // arrive or the stream ends; with only 10 of 100 requested bytes left, pcbRead gets
            // 10.
            while (read < cb && (n = this.mSource.Read(pv, read, cb - read)) > 0)
                read += n;
            // A zero pointer means the caller does not want the count.
            if (pcbRead != IntPtr.Zero)
                Marshal.WriteInt32(pcbRead, read);
        }

        public void Write(byte[] pv, int cb, IntPtr pcbWritten)
        {
            this.mSource.Write(pv, 0, cb);
            // The written count is cb, since Stream.Write either writes all of it or throws.
            if (pcbWritten != IntPtr.Zero)
                Marshal.WriteInt32(pcbWritten, cb);
        }

        public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition)
        {
            // The COM seek origins 0, 1 and 2 (set, current, end) have the same values as
            // SeekOrigin.Begin, Current and End, so the cast maps them directly.
            var position = this.mSource.Seek(dlibMove, (SeekOrigin)dwOrigin);
            if (plibNewPosition != IntPtr.Zero)
                Marshal.WriteInt64(plibNewPosition, position);
        }

        public void SetSize(long libNewSize)
            => this.mSource.SetLength(libNewSize);

        public void CopyTo(IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten)
        {
            var buffer = new byte[81920];
            long total = 0;
            int n;
            // Copies in chunks of at most 81920 bytes; with cb 100000 it reads 81920 and then
            // 18080, and it stops early if the source ends.
            while (total < cb && (n = this.mSource.Read(buffer, 0, (int)Math.Min(buffer.Length, cb - total))) > 0)
            {
                pstm.Write(buffer, n, IntPtr.Zero);
                total += n;
            }
            if (pcbRead != IntPtr.Zero)
                Marshal.WriteInt64(pcbRead, total);
            // Both counts report the bytes handed to pstm, which equal the bytes read.
            if (pcbWritten != IntPtr.Zero)
                Marshal.WriteInt64(pcbWritten, total);
        }

        public void Commit(int grfCommitFlags)
            => this.mSource.Flush();

        // The wrapped Stream is not transacted, so there is nothing to revert.
        public void Revert()
        {
        }

        public void LockRegion(long libOffset, long cb, int dwLockType)
            => throw new COMException("Region locking is not supported", STG_E_INVALIDFUNCTION);

        public void UnlockRegion(long libOffset, long cb, int dwLockType)
            => throw new COMException("Region locking is not supported", STG_E_INVALIDFUNCTION);

        public void Stat(out System.Runtime.InteropServices.ComTypes.STATSTG pstatstg, int grfStatFlag)
        {
            pstatstg = new System.Runtime.InteropServices.ComTypes.STATSTG
            {
                type = STGTY_STREAM,
                cbSize = this.mSource.Length,
            };
        }

        public void Clone(out IStream ppstm)
            => throw new NotImplementedException();
    }
}
