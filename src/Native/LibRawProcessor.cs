/*
 * Wraps a native LibRaw handle for managed callers. Thin methods pass the handle to native entry
 * points, turn returned status codes into exceptions through ThrowOnError, and call GC.KeepAlive
 * so the finalizer cannot release the handle while a native call is still running. Settings and
 * results are read through wrapper objects held in fields, and some status values are read
 * straight from fixed offsets in the native structure. Thumbnail decoding turns the engine's
 * preview buffer into a WPF bitmap. Progress reports flow from native code through a pinned
 * delegate into the ProgressChanged event, and disposal detaches that delegate before releasing
 * native resources.
 */
namespace GalsaFen.LibRawWrapper.Native
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using GalsaFen.LibRawWrapper.Native.Interop;

    public partial class LibRawProcessor : IDisposable
    {
        /// <summary>
        /// Each wrapper here follows the same order: the native call first, then GC.KeepAlive. This
        /// keeps the object reachable until the call returns, so the finalizer cannot free m_libraw
        /// underneath it.
        /// </summary>
        public unsafe void Unpack()
        {
            ThrowOnError(LibRawNative.Unpack(this.m_libraw));
            GC.KeepAlive(this);
        }
        public unsafe void UnpackThumbnail(int i)
        {
            ThrowOnError(LibRawNative.UnpackThumbnailAt(this.m_libraw, i));
            GC.KeepAlive(this);
        }
        public unsafe void UnpackThumbnail()
        {
            ThrowOnError(LibRawNative.UnpackThumbnail(this.m_libraw));
            GC.KeepAlive(this);
        }
        public unsafe void SubtractBlack()
        {
            ThrowOnError(LibRawNative.SubtractBlack(this.m_libraw));
            GC.KeepAlive(this);
        }
        public unsafe int ErrorCount
        {
            get
            {
                int result = LibRawNative.ErrorCount(this.m_libraw);
                GC.KeepAlive(this);
                return result;
            }
        }
        /// <summary>
        /// Native flags arrive as ints, and any nonzero value is read as true.
        /// </summary>
        public unsafe bool IsFloatingPoint 
        {
            get
            {
                bool result = LibRawNative.IsFloatingPoint(this.m_libraw) != 0;
                GC.KeepAlive(this);
                return result;
            }
        }
        public unsafe bool HasFloatingPointData
        {
            get
            {
                bool result = LibRawNative.HasFloatingPointData(this.m_libraw) != 0;
                GC.KeepAlive(this);
                return result;
            }
        }
        /// <summary>
        /// The native result is not passed through ThrowOnError here, unlike Unpack and
        /// SubtractBlack above.
        /// </summary>
        public unsafe void ConvertFloatingToInteger(float dmin, float dmax, float dtarget)
        {
            LibRawNative.ConvertFloatToInt(this.m_libraw, dmin, dmax, dtarget);
            GC.KeepAlive(this);
        }
        public unsafe bool IsSraw
        {
            get
            {
                bool result = LibRawNative.IsSraw(this.m_libraw) != 0;
                GC.KeepAlive(this);
                return result;
            }
        }
        public unsafe bool IsNikonSraw 
        {
            get
            {
                bool result = LibRawNative.IsNikonSraw(this.m_libraw) != 0;
                GC.KeepAlive(this);
                return result;
            }
        }
        public unsafe int SrawMidpoint
        {

            get
            {
                int result = LibRawNative.SrawMidpoint(this.m_libraw);
                GC.KeepAlive(this);
                return result;
            }
        }
        public unsafe void SetDngHost(nint dng_host)
        {
            LibRawNative.SetDngHost(this.m_libraw, (void*)dng_host);
            GC.KeepAlive(this);
        }
        public unsafe void Recycle()
        {
            LibRawNative.Recycle(this.m_libraw);
            GC.KeepAlive(this);
        }
        public unsafe void RecycleStream()
        {
            LibRawNative.RecycleDataStream(this.m_libraw);
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Detaches the progress callback from the native handle before freeing the GCHandle, so
        /// native code cannot call through a delegate that may be collected. Only then are the
        /// handle's native resources released.
        /// </summary>
        private unsafe void DisposeManaged()
        {
            LibRawNative.SetProgressHandler(this.m_libraw, IntPtr.Zero, null);
            if (this.m_progress_callback.IsAllocated)
            {
                this.m_progress_callback.Free();
            }
            this.ReleaseNativeResources();
        }
        /// <summary>
        /// The finalizer path (disposing false) calls only ReleaseNativeResources, skipping the
        /// progress detach and the GCHandle free done in DisposeManaged.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.DisposeManaged();
            }
            else
            {
                this.ReleaseNativeResources();
            }
        }
        /// <summary>
        /// SuppressFinalize after a full dispose stops the finalizer from later running
        /// Dispose(false) as well.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        ~LibRawProcessor()
        {
            this.Dispose(false);
        }
        public static unsafe string VersionString 
        {
            get
            {
                return new string(LibRawNative.Version());
            }
        }

        public static Version Version 
        {
            get
            {
                int version = LibRawNative.VersionNumber();
                // The packed number keeps the major part above bit 16 and one byte each for minor
                // and build; 0x0A0B0C decodes to 10.11.12.
                return new Version(version >> 16, (byte)(version >> 8), (byte)version);
            }
        }
        /// <summary>
        /// Native handle passed to the native calls and read at fixed offsets by Progress, Warnings
        /// and ThumbnailItems.
        /// </summary>
        private unsafe LibRaw* m_libraw;
        private ImageParameters m_data;
        private ImageSizes m_sizes;
        private LensInfo m_lens;
        private ColorData m_color;
        private OtherInformation m_other;
        private Thumbnail m_thumbnail;
        private RawData m_rawdata;
        private OutputParameters m_params;
        private RawParameters m_rawparams;
        private ShootingInfo m_shootinginfo;
        /// <summary>
        /// Holds the delegate handed to native code as a function pointer. It is allocated when the
        /// first ProgressChanged handler is added and freed when the last one is removed or on
        /// managed dispose.
        /// </summary>
        private GCHandle m_progress_callback;
        /// <summary>
        /// Combined managed handlers for ProgressChanged; it is null when none are attached, and
        /// that decides whether the native callback is installed.
        /// </summary>
        private LibRawProgressEventHandler m_progress_handler;
        public static unsafe string[] GetSupportedCameras()
        {
            // The list is read up to count entries but stops early at the first null pointer,
            // which leaves the remaining array slots null. For example, with count 5 and a null
            // third pointer, only cameras[0] and cameras[1] are filled.
            int count = LibRawNative.CameraCount();
            sbyte** list = LibRawNative.CameraList();
            string[] cameras = new string[count];
            for (int i = 0; i < count; i++)
            {
                if (list[i] == null)
                {
                    break;
                }
                cameras[i] = new string(list[i]);
            }
            return cameras;
        }
        public unsafe void SetRawSpeedCameraFile(string pathToCamerasXml)
        {
            // The path is converted to a native 8-bit string before the call, and any nonzero
            // result is reported as an InvalidOperationException with no message.
            sbyte* path = NativeMethods.StringToChar(pathToCamerasXml);
            if (LibRawNative.SetRawSpeedCameraFile(this.m_libraw, path) != 0)
            {
                throw new InvalidOperationException();
            }
            GC.KeepAlive(this);
        }
        public unsafe Progress Progress 
        {

            get
            {
                // Reads the stage flags as an int directly from the native structure instead of
                // through a native call.
                return (Progress)(*(int*)((nint)this.m_libraw + 5376));
            }
        }
        public unsafe Warnings Warnings 
        {

            get
            {
                return (Warnings)(*(int*)((nint)this.m_libraw + 5380));
            }
        }
        /// <summary>
        /// Each of these properties returns the same field instance on every call; the decoder and
        /// the frame collection set options through OutputParameters and RawParameters in this way.
        /// </summary>
        public ImageParameters ImageParameters 
        {

            get
            {
                return this.m_data;
            }
        }
        public ImageSizes Sizes 
        {

            get
            {
                return this.m_sizes;
            }
        }
        public LensInfo Lens 
        {

            get
            {
                return this.m_lens;
            }
        }
        public ColorData Color 
        {

            get
            {
                return this.m_color;
            }
        }
        public OtherInformation Other 
        {

            get
            {
                return this.m_other;
            }
        }
        public Thumbnail Thumbnail 
        {

            get
            {
                return this.m_thumbnail;
            }
        }
        public unsafe ThumbnailItem[] ThumbnailItems 
        {

            get
            {
                // Entries lie back to back from offset 193248, so item 2 sits at 193312.
                int count = *(int*)((nint)this.m_libraw + 193240);
                ThumbnailItem[] items = new ThumbnailItem[count];
                for (int i = 0; i < count; i++)
                {
                    // Pointer arithmetic on the typed item pointer steps by the size of
                    // libraw_thumbnail_item_t, so entry i lies i items past the base.
                    items[i] = new ThumbnailItem((libraw_thumbnail_item_t*)((nint)this.m_libraw + 193248) + i);
                }
                return items;
            }
        }
        public RawData RawData 
        {

            get
            {
                return this.m_rawdata;
            }
        }
        public OutputParameters OutputParameters 
        {

            get
            {
                return this.m_params;
            }
        }
        public ShootingInfo ShootingInfo 
        {

            get
            {
                return this.m_shootinginfo;
            }
        }
        public RawParameters RawParameters 
        {

            get
            {
                return this.m_rawparams;
            }
        }
        public unsafe BitmapSource GetThumbnailBitmap()
        {
            // The low 28 bits (mask 0x0FFFFFFF) must be at least 1, or this throws. If
            // ThumbnailLoad is clear, UnpackThumbnail runs first.
            uint progress = (uint)this.Progress;
            if ((progress & 0x0FFFFFFFu) < 1u)
            {
                throw new InvalidOperationException();
            }
            if ((progress & (uint)Progress.ThumbnailLoad) == 0u)
            {
                this.UnpackThumbnail();
            }
            LibRaw* libraw = this.m_libraw;
            PixelFormat format;
            int bytesPerPixel;
            // Unknown returns null and Jpeg decodes the buffer at once, so the frame keeps no hold
            // on the engine's buffer. Bitmap and Bitmap16 are raw RGB pixels with 8 or 16 bits per
            // channel. Anything else throws.
            switch ((ThumbnailFormat)libraw->thumbnail.tformat)
            {
                case ThumbnailFormat.Unknown:
                    return null;
                case ThumbnailFormat.Jpeg:
                {
                    // UnmanagedMemoryStream reads the engine's tlength bytes in place, and
                    // KeepAlive comes after the decode so the handle behind that buffer stays
                    // reachable until the decode has finished.
                    BitmapFrame frame = new JpegBitmapDecoder(new UnmanagedMemoryStream((byte*)libraw->thumbnail.thumb, libraw->thumbnail.tlength), BitmapCreateOptions.None, BitmapCacheOption.OnLoad).Frames[0];
                    GC.KeepAlive(this);
                    return frame;
                }
                case ThumbnailFormat.Bitmap:
                {
                    format = PixelFormats.Rgb24;
                    bytesPerPixel = 3;
                    break;
                }
                case ThumbnailFormat.Bitmap16:
                {
                    format = PixelFormats.Rgb48;
                    bytesPerPixel = 6;
                    break;
                }
                default:
                {
                    throw new NotSupportedException();
                }
            }
            ushort width = libraw->thumbnail.twidth;
            // The stride assumes tightly packed rows: a 160-pixel-wide Rgb24 thumbnail gives 160 *
            // 3 = 480 bytes per row, and tlength is passed as the size of the whole buffer.
            BitmapSource bitmap = BitmapSource.Create(width, libraw->thumbnail.theight, 96, 96, format, null, (IntPtr)libraw->thumbnail.thumb, (int)libraw->thumbnail.tlength, width * bytesPerPixel);
            GC.KeepAlive(this);
            return bitmap;
        }
        /// <summary>
        /// A null maxcrop sends 0.55 to the native call, and any given value is passed unchanged.
        /// The mask and the result pass straight through, with no ThrowOnError check.
        /// </summary>
        public unsafe int AdjustToRawInsetCrop(uint mask, [Optional] float? maxcrop)
        {
            int result;
            if (!maxcrop.HasValue)
            {
                result = LibRawNative.AdjustToRawInsetCrop(this.m_libraw, mask, 0.55f);
            }
            else
            {
                result = LibRawNative.AdjustToRawInsetCrop(this.m_libraw, mask, maxcrop.GetValueOrDefault());
            }
            GC.KeepAlive(this);
            return result;
        }
        [Obsolete]
        public unsafe void AdjustSizesInfo()
        {
            LibRawNative.AdjustSizesInfoOnly(this.m_libraw);
            GC.KeepAlive(this);
        }
        [Obsolete]
        public unsafe void DcrawProcess()
        {
            ThrowOnError(LibRawNative.DcrawProcess(this.m_libraw));
            GC.KeepAlive(this);
        }
        [Obsolete]
        public unsafe void CopyMemoryImage(void* scan0, int stride, int bgr)
        {
            ThrowOnError(LibRawNative.CopyMemImage(this.m_libraw, scan0, stride, bgr));
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Compares only the low 28 bits of Progress with the threshold, which is the same test
        /// GetThumbnailBitmap makes with a threshold of 1; a lower value throws
        /// InvalidOperationException.
        /// </summary>
        protected unsafe void EnsureAtLeast(uint progress)
        {
            if (((uint)this.Progress & 0x0FFFFFFFu) < progress)
            {
                throw new InvalidOperationException();
            }
        }
        /// <summary>
        /// A single args object is passed to every handler in the chain, so any handler may set
        /// Cancel and the value left after the last handler is returned. With no handlers, the args
        /// object's initial Cancel value is returned.
        /// </summary>
        protected bool OnProgress(Progress progress, int iteration, int expected)
        {
            LibRawProgressEventArgs args = new LibRawProgressEventArgs(progress, iteration, expected);
            LibRawProgressEventHandler handler = this.m_progress_handler;
            if (handler != null)
            {
                handler.Invoke(this, args);
            }
            return args.Cancel;
        }
        /// <summary>
        /// Zero returns true. Positive codes are treated as C runtime error numbers and described
        /// through strerror in a Win32Exception. Negative codes take the engine's own message and
        /// map to exception types: -5 alone returns false instead of throwing, and negative codes
        /// not listed become a plain Exception.
        /// </summary>
        protected static unsafe bool ThrowOnError(int error)
        {
            if (error == 0)
            {
                return true;
            }
            if (error > 0)
            {
                throw new Win32Exception(error, new string(LibRawNative.strerror(error)));
            }
            string message = new string(LibRawNative.ErrorMessage(error));
            switch (error)
            {
                case -8:
                    throw new NotImplementedException(message);
                case -100013:
                    throw new OutOfMemoryException(message);
                case -100012:
                    throw new InvalidOperationException(message);
                case -100011:
                    throw new ArgumentOutOfRangeException(null, message);
                case -100010:
                    throw new OperationCanceledException(message);
                case -100009:
                    throw new IOException(message);
                case -100008:
                    throw new InvalidDataException(message);
                case -100007:
                    throw new OutOfMemoryException(message);
                case -7:
                    throw new InvalidOperationException(message);
                case -6:
                    throw new NotSupportedException(message);
                case -5:
                    return false;
                case -4:
                    throw new InvalidOperationException(message);
                case -3:
                    throw new IndexOutOfRangeException(message);
                case -2:
                    throw new NotSupportedException(message);
                default:
                    throw new Exception(message);
            }
        }
        private unsafe int OnProgressCallback(void* data, LibRaw_progress stage, int iteration, int expected)
        {
            // Converts the managed cancel answer into the int the native callback returns: 1 when
            // Cancel ends up set, otherwise 0.
            return this.OnProgress((Progress)stage, iteration, expected) ? 1 : 0;
        }

        public unsafe event LibRawProgressEventHandler ProgressChanged 
        {
            add
            {
                // Only the change from no handlers to some installs the native callback, and later
                // additions just extend the delegate chain. The GCHandle keeps the
                // ProgressCallback delegate reachable, because the native side holds only a raw
                // function pointer, which does not keep the delegate alive.
                LibRawProgressEventHandler previous = this.m_progress_handler;
                LibRawProgressEventHandler combined = (LibRawProgressEventHandler)Delegate.Combine(previous, value);
                this.m_progress_handler = combined;
                if (previous == null && combined != null)
                {
                    if (!this.m_progress_callback.IsAllocated)
                    {
                        this.m_progress_callback = GCHandle.Alloc(new ProgressCallback(this.OnProgressCallback));
                    }
                    LibRawNative.SetProgressHandler(this.m_libraw, Marshal.GetFunctionPointerForDelegate((Delegate)this.m_progress_callback.Target), null);
                }
                GC.KeepAlive(this);
            }
            remove
            {
                // This mirrors add: the native callback is cleared and the handle freed only when
                // a removal empties a chain that was not empty. Removing a handler that is not in
                // the chain leaves both the chain and the callback as they were.
                bool wasEmpty = this.m_progress_handler == null;
                LibRawProgressEventHandler remaining = (LibRawProgressEventHandler)Delegate.Remove(this.m_progress_handler, value);
                this.m_progress_handler = remaining;
                if (remaining == null && !wasEmpty)
                {
                    // Clearing the native pointer comes before Free, so native code never holds a
                    // pointer to a delegate that can be collected.
                    LibRawNative.SetProgressHandler(this.m_libraw, IntPtr.Zero, null);
                    if (this.m_progress_callback.IsAllocated)
                    {
                        this.m_progress_callback.Free();
                    }
                }
                GC.KeepAlive(this);
            }
        }
        [SpecialName]
        public void raise_ProgressChanged(object sender, LibRawProgressEventArgs e)
        {
            // The handler chain is copied to a local first, so a concurrent removal between the
            // null check and the call cannot leave a null delegate to invoke.
            LibRawProgressEventHandler handler = this.m_progress_handler;
            if (handler != null)
            {
                handler.Invoke(this, e);
            }
        }

        /// <summary>
        /// Native signature of the progress callback; the int it returns goes back to the engine
        /// and is built from the Cancel flag in OnProgressCallback.
        /// </summary>
        private unsafe delegate int ProgressCallback(void* data, LibRaw_progress stage, int iteration, int expected);
    }
}
