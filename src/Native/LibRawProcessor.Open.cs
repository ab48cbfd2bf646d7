namespace GalsaFen.LibRawWrapper.Native
{
    using System;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using GalsaFen.LibRawWrapper.Native.Interop;

    public partial class LibRawProcessor
    {
        /// <summary>
        /// The bytes of the last opened stream, pinned for the engine, which reads them in place.
        /// </summary>
        private GCHandle m_stream_buffer;

        /// <summary>
        /// Starts the engine. Each wrapper reads its own block of the engine's handle.
        /// </summary>
        public unsafe LibRawProcessor()
        {
            LibRaw* libraw = LibRawNative.Init(0);
            if (libraw == null)
            {
                throw new OutOfMemoryException();
            }
            this.m_libraw = libraw;
            this.m_data = new ImageParameters(&libraw->idata);
            this.m_sizes = new ImageSizes(&libraw->sizes);
            this.m_lens = new LensInfo(&libraw->lens);
            this.m_color = new ColorData(&libraw->color);
            this.m_other = new OtherInformation(&libraw->other);
            this.m_thumbnail = new Thumbnail(&libraw->thumbnail);
            this.m_rawdata = new RawData(&libraw->rawdata);
            this.m_params = new OutputParameters(&libraw->@params);
            this.m_rawparams = new RawParameters(&libraw->rawparams);
            this.m_shootinginfo = new ShootingInfo(&libraw->shootinginfo);
        }

        public unsafe void Open(string path)
        {
            ThrowOnError(LibRawNative.OpenFile(this.m_libraw, path));
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Reads the stream to its end. The bytes stay valid for the engine until the next
        /// Open(Stream) or Dispose.
        /// </summary>
        public unsafe void Open(Stream stream)
        {
            var bytes = new MemoryStream();
            stream.CopyTo(bytes);
            if (this.m_stream_buffer.IsAllocated)
            {
                this.m_stream_buffer.Free();
            }
            this.m_stream_buffer = GCHandle.Alloc(bytes.ToArray(), GCHandleType.Pinned);
            ThrowOnError(LibRawNative.OpenBuffer(this.m_libraw, (void*)this.m_stream_buffer.AddrOfPinnedObject(), (nuint)bytes.Length));
            GC.KeepAlive(this);
        }

        public unsafe DecoderInfo GetDecoderInfo()
        {
            libraw_decoder_info_t info;
            ThrowOnError(LibRawNative.GetDecoderInfo(this.m_libraw, &info));
            GC.KeepAlive(this);
            return new DecoderInfo(&info);
        }

        /// <summary>
        /// Unpacks the shot that RawParameters.ShotSelect names, unless the raw data is already
        /// loaded, and processes it. The engine's image is freed once it is copied into the bitmap.
        /// </summary>
        public unsafe BitmapSource GetProcessedBitmap()
        {
            if ((this.Progress & Progress.LoadRaw) == 0)
            {
                this.Unpack();
            }
            ThrowOnError(LibRawNative.DcrawProcess(this.m_libraw));
            int error;
            libraw_processed_image_t* image = LibRawNative.DcrawMakeMemImage(this.m_libraw, &error);
            ThrowOnError(error);
            try
            {
                PixelFormat format = image->bits == 8 ? PixelFormats.Rgb24 : PixelFormats.Rgb48;
                int stride = image->width * image->colors * image->bits / 8;
                BitmapSource bitmap = BitmapSource.Create(image->width, image->height, 96, 96, format, null, (IntPtr)(&image->data), (int)image->data_size, stride);
                GC.KeepAlive(this);
                return bitmap;
            }
            finally
            {
                LibRawNative.DcrawClearMem(image);
            }
        }

        private unsafe void ReleaseNativeResources()
        {
            if (this.m_libraw != null)
            {
                LibRawNative.Close(this.m_libraw);
                this.m_libraw = null;
            }
            if (this.m_stream_buffer.IsAllocated)
            {
                this.m_stream_buffer.Free();
            }
        }
    }
}
