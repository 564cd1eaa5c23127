/*
 * Presents a COM IStream as a readable, writable, seekable .NET Stream by forwarding each call to
 * the IStream methods. Counts and positions that IStream returns through pointers are read from
 * small unmanaged buffers freed after each call.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Telmerio.NET.DelphiInterop
{
    internal sealed class StreamIStreamWrapper : Stream
    {
        private IStream mSource;

        internal StreamIStreamWrapper(IStream source)
        {
            this.mSource = source;
        }

        /// <summary>
        /// Flushes only when disposing from code, releases the runtime callable wrapper if the
        /// source is a COM object, and always clears mSource so the release happens once.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (this.mSource != null)
                {
                    if (disposing)
                        Flush();

                    if (Marshal.IsComObject(this.mSource))
                        Marshal.ReleaseComObject(this.mSource);
                }
            }
            finally
            {
                this.mSource = null;
                base.Dispose(disposing);
            }
        }

        public override bool CanRead => true;

        public override bool CanSeek => true;

        public override bool CanWrite => true;

        /// <summary>
        /// Commit with flag 0 asks the IStream to commit its pending changes.
        /// </summary>
        public override void Flush()
            => this.mSource.Commit(0);

        public override long Length
        {
            get
            {
                mSource.Stat(out var stats, 1);
                return stats.cbSize;
            }
        }

        public override long Position
        {
            get => this.Seek(0, SeekOrigin.Current);
            set => this.Seek(value, SeekOrigin.Begin);
        }

        /// <summary>
        /// IStream.Read fills the array from index 0, so a non-zero offset reads into a temporary
        /// array and copies only the bytes actually read; that count comes back as a 32-bit value.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            var lResult = Marshal.AllocCoTaskMem(8);
            try
            {
                if (offset == 0)
                {
                    this.mSource.Read(buffer, count, lResult);
                    return Marshal.ReadInt32(lResult);
                }
                else // (offset > 0)
                {
                    var local = new byte[count];
                    this.mSource.Read(local, count, lResult);

                    var bytesRead = Marshal.ReadInt32(lResult);
                    Array.Copy(local, 0, buffer, offset, bytesRead);
                    return bytesRead;
                }
            }
            finally
            {
                Marshal.FreeCoTaskMem(lResult);
            }
        }

        /// <summary>
        /// The new absolute position comes back as a 64-bit value; Position's getter gets it with a
        /// zero seek from Current.
        /// </summary>
        public override long Seek(long offset, SeekOrigin origin)
        {
            var lResult = Marshal.AllocCoTaskMem(8);
            try
            {
                mSource.Seek(offset, (int)origin, lResult);
                return Marshal.ReadInt64(lResult);
            }
            finally
            {
                Marshal.FreeCoTaskMem(lResult);
            }
        }

        public override void SetLength(long value)
            => this.mSource.SetSize(value);

        /// <summary>
        /// As in Read, a non-zero offset goes through a temporary array; IntPtr.Zero means the
        /// written count is not reported.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            if (offset == 0)
            {
                this.mSource.Write(buffer, count, IntPtr.Zero);
            }
            else // (offset > 0)
            {
                var local = new byte[count];
                Array.Copy(buffer, offset, local, 0, count);
                this.mSource.Write(local, count, IntPtr.Zero);
            }
        }
    }
}
