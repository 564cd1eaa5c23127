/*
 * Keeps 32-bit ARGB pixels in a managed Int32 array that stays pinned, so its fixed address can go
 * to native copies and to a System.Drawing Bitmap without copying. An instance is filled with one
 * colour, refilled from native memory through Replace, or taken from Blank, which hands every
 * caller one shared white array. A width times height of zero or less leaves the instance with no
 * array and no pin.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Engine.Navigator.SelneTro.SDK.ImageUtils
{
    internal class BitmapBuffer
    {
        /// <summary>
        /// Serialises growing and refilling the shared white array inside Blank.
        /// </summary>
        private static readonly Object WhiteBufferLock = new Object();
		private static Int32[] _whiteBuffer;

        private Int32 _width;
        private Int32 _height;
        private Int32 _length;
        private Int32[] _buffer;
        /// <summary>
        /// Pins _buffer while allocated; Scan0, GetBitmap and Replace all read its address through
        /// it.
        /// </summary>
        private GCHandle _bufferHandle;

        public static BitmapBuffer Blank(Int32 width, Int32 height)
        {
            var length = width*height;

            if (length <= 0)
                return new BitmapBuffer(_whiteBuffer, width, height);

            lock (WhiteBufferLock)
            {
                // The shared array only grows, so it can be longer than width*height, and readers
                // use only the first length entries. Array.Resize stores a new array in the field,
                // so earlier instances stay pinned to the old one.
                if (_whiteBuffer == null || _whiteBuffer.Length < length)
                {
                    Array.Resize(ref _whiteBuffer, length);
                    ImageHelper.MemSet(_whiteBuffer, Color.White.ToArgb());
                }
            }

            return new BitmapBuffer(_whiteBuffer, width, height);
        }

        protected BitmapBuffer(Int32[] buffer, Int32 width, Int32 height)
        {

			_width = width;
            _height = height;
            _length = _width*_height;

            if (_length <= 0)
            {
                _buffer = null;
                return;
            }

            _buffer = buffer;
            // Each instance takes its own pin, even when Blank gives several instances the same
            // shared array.
            _bufferHandle = GCHandle.Alloc(_buffer, GCHandleType.Pinned);
        }

        protected BitmapBuffer(Color color, Int32 width, Int32 height)
        {
            _width = width;
            _height = height;
            _length = _width*_height;

            if (_length <= 0)
            {
                _buffer = null;
                return;
            }

            _buffer = new Int32[_length];

            var c = color.ToArgb();
            ImageHelper.MemSet(_buffer, c);

            _bufferHandle = GCHandle.Alloc(_buffer, GCHandleType.Pinned);
        }

        protected BitmapBuffer(IntPtr buffer, Int32 width, Int32 height)
        {
            // Fields start at zero, so any non-zero size makes Replace allocate and pin a fresh
            // array before copying.
            Replace(buffer, width, height);
        }

        ~BitmapBuffer()
        {
            Dispose();
        }

        public Int32 Width
        {
            get { return _width; }
        }

        public Int32 Height
        {
            get { return _height; }
        }

        public Int32 PixelCount
        {
            get { return _length; }
        }

        public Int32 ByteCount
        {
            // Four bytes per Int32 pixel: 100x50 gives 5000 pixels and 20000 bytes.
            get { return PixelCount*4; }
        }

        public IntPtr Scan0
        {
            get { return _bufferHandle.AddrOfPinnedObject(); }
        }

        protected void Dispose()
        {
            _buffer = null;

            if (_bufferHandle.IsAllocated)
                _bufferHandle.Free();

            GC.SuppressFinalize(this);
        }

        protected void Replace(IntPtr buffer, Int32 width, Int32 height)
        {
            if ((width != _width) || (height != _height))
            {
                if (_bufferHandle.IsAllocated)
                    _bufferHandle.Free();

                _width = width;
                _height = height;
                _length = _width*_height;

                if (_length <= 0)
                {
                    _buffer = null;
                    return;
                }

                // With a null _buffer, Array.Resize creates a new array of this length.
                Array.Resize(ref _buffer, _length);

                _bufferHandle = GCHandle.Alloc(_buffer, GCHandleType.Pinned);
            }

            // Copies the array's full byte length from the source, e.g. 640x480 is 1228800 bytes,
            // so the source must hold at least that many.
            ImageHelper.MemCpy(_bufferHandle.AddrOfPinnedObject(), buffer, Buffer.ByteLength(_buffer));
        }

        public Bitmap GetBitmap()
        {
            // The Bitmap reads the pinned array in place with a stride of width*4, so this
            // instance must stay alive and undisposed while the Bitmap is in use.
            return new Bitmap(_width, _height, _width*4, PixelFormat.Format32bppArgb, _bufferHandle.AddrOfPinnedObject());
        }

        public Color GetPixel(Int32 x, Int32 y)
        {
            // Row-major index: width 10, x 3, y 2 gives 23.
            var offset = y*_width + x;
            return Color.FromArgb(_buffer[offset]);
        }
    }
}
