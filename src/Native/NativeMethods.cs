/*
 * Declares the native engine's entry points and the helpers that move strings and arrays across
 * the native boundary. LibRawNative binds each call by its flat C name in the library named by
 * Library; most calls take the engine handle that Init returns and report failure as an int code
 * that ErrorMessage can turn into text. NativeMethods copies native buffers into managed arrays
 * and strings, and hands out native strings that must be returned through free.
 */
namespace GalsaFen.LibRawWrapper.Native
{
    using System;
    using System.Runtime.InteropServices;
    using GalsaFen.LibRawWrapper.Native.Interop;

    /// <summary>
    /// The engine's entry points, all from the native library "libraw". The calls that the engine
    /// offers only as class methods have flat names in the same style.
    /// </summary>
    internal static unsafe class LibRawNative
    {
        /// <summary>
        /// NativeMethods binds to this same constant, so changing it moves every entry point in
        /// both classes.
        /// </summary>
        internal const string Library = "libraw";

        /// <summary>
        /// A null return means the engine did not start; the processor's constructor turns that
        /// into OutOfMemoryException and passes 0 as flags.
        /// </summary>
        [DllImport(Library, EntryPoint = "libraw_init")]
        public static extern LibRaw* Init(uint flags);

        /// <summary>
        /// The marshaller converts the path to a single-byte ANSI string before the call, so the
        /// engine never sees the UTF-16 text.
        /// </summary>
        [DllImport(Library, EntryPoint = "libraw_open_file")]
        public static extern int OpenFile(LibRaw* libraw, [MarshalAs(UnmanagedType.LPStr)] string fileName);

        /// <summary>
        /// The engine reads the buffer in place, so it must stay at a fixed address until the next
        /// open or Close; Open(Stream) keeps it pinned through a GCHandle for that reason.
        /// </summary>
        [DllImport(Library, EntryPoint = "libraw_open_buffer")]
        public static extern int OpenBuffer(LibRaw* libraw, void* buffer, nuint size);

        [DllImport(Library, EntryPoint = "libraw_unpack")]
        public static extern int Unpack(LibRaw* libraw);

        [DllImport(Library, EntryPoint = "libraw_unpack_thumb")]
        public static extern int UnpackThumbnail(LibRaw* libraw);

        [DllImport(Library, EntryPoint = "libraw_unpack_thumb_ex")]
        public static extern int UnpackThumbnailAt(LibRaw* libraw, int index);

        [DllImport(Library, EntryPoint = "libraw_subtract_black")]
        public static extern int SubtractBlack(LibRaw* libraw);

        [DllImport(Library, EntryPoint = "libraw_error_count")]
        public static extern int ErrorCount(LibRaw* libraw);

        [DllImport(Library, EntryPoint = "libraw_is_floating_point")]
        public static extern int IsFloatingPoint(LibRaw* libraw);

        [DllImport(Library, EntryPoint = "libraw_have_fpdata")]
        public static extern int HasFloatingPointData(LibRaw* libraw);

        [DllImport(Library, EntryPoint = "libraw_convertFloatToInt")]
        public static extern void ConvertFloatToInt(LibRaw* libraw, float dmin, float dmax, float dtarget);

        [DllImport(Library, EntryPoint = "libraw_is_sraw")]
        public static extern int IsSraw(LibRaw* libraw);

        [DllImport(Library, EntryPoint = "libraw_is_nikon_sraw")]
        public static extern int IsNikonSraw(LibRaw* libraw);

        [DllImport(Library, EntryPoint = "libraw_sraw_midpoint")]
        public static extern int SrawMidpoint(LibRaw* libraw);

        [DllImport(Library, EntryPoint = "libraw_set_dng_host")]
        public static extern void SetDngHost(LibRaw* libraw, void* dngHost);

        [DllImport(Library, EntryPoint = "libraw_set_rawspeed_camerafile")]
        public static extern int SetRawSpeedCameraFile(LibRaw* libraw, sbyte* fileName);

        [DllImport(Library, EntryPoint = "libraw_adjust_to_raw_inset_crop")]
        public static extern int AdjustToRawInsetCrop(LibRaw* libraw, uint mask, float maxcrop);

        [DllImport(Library, EntryPoint = "libraw_adjust_sizes_info_only")]
        public static extern int AdjustSizesInfoOnly(LibRaw* libraw);

        [DllImport(Library, EntryPoint = "libraw_dcraw_process")]
        public static extern int DcrawProcess(LibRaw* libraw);

        /// <summary>
        /// Failure comes back through error rather than the return value, and a returned image must
        /// later be passed to DcrawClearMem, as GetProcessedBitmap does in its finally block.
        /// </summary>
        [DllImport(Library, EntryPoint = "libraw_dcraw_make_mem_image")]
        public static extern libraw_processed_image_t* DcrawMakeMemImage(LibRaw* libraw, int* error);

        [DllImport(Library, EntryPoint = "libraw_dcraw_clear_mem")]
        public static extern void DcrawClearMem(libraw_processed_image_t* image);

        [DllImport(Library, EntryPoint = "libraw_copy_mem_image")]
        public static extern int CopyMemImage(LibRaw* libraw, void* scan0, int stride, int bgr);

        [DllImport(Library, EntryPoint = "libraw_get_decoder_info")]
        public static extern int GetDecoderInfo(LibRaw* libraw, libraw_decoder_info_t* info);

        [DllImport(Library, EntryPoint = "libraw_recycle")]
        public static extern void Recycle(LibRaw* libraw);

        [DllImport(Library, EntryPoint = "libraw_recycle_datastream")]
        public static extern void RecycleDataStream(LibRaw* libraw);

        /// <summary>
        /// Frees the handle, after which every pointer into its blocks is invalid;
        /// ReleaseNativeResources sets m_libraw to null right after this call so it is not closed
        /// twice.
        /// </summary>
        [DllImport(Library, EntryPoint = "libraw_close")]
        public static extern void Close(LibRaw* libraw);

        /// <summary>
        /// The callback goes over as a raw function pointer, so the marshaller keeps no delegate
        /// behind it alive.
        /// </summary>
        [DllImport(Library, EntryPoint = "libraw_set_progress_handler")]
        public static extern void SetProgressHandler(LibRaw* libraw, IntPtr callback, void* data);

        [DllImport(Library, EntryPoint = "libraw_version")]
        public static extern sbyte* Version();

        [DllImport(Library, EntryPoint = "libraw_versionNumber")]
        public static extern int VersionNumber();

        [DllImport(Library, EntryPoint = "libraw_cameraCount")]
        public static extern int CameraCount();

        [DllImport(Library, EntryPoint = "libraw_cameraList")]
        public static extern sbyte** CameraList();

        [DllImport(Library, EntryPoint = "libraw_strerror")]
        public static extern sbyte* ErrorMessage(int error);

        /// <summary>
        /// The C runtime's text for a system error number.
        /// </summary>
        [DllImport("msvcrt", EntryPoint = "strerror")]
        public static extern sbyte* strerror(int error);
    }

    internal static unsafe class NativeMethods
    {
        /// <summary>
        /// This entry point is bound through LibRawNative.Library, the same library as the calls
        /// above.
        /// </summary>
        [DllImport(LibRawNative.Library, EntryPoint = "libraw_strprogress")]
        public static extern sbyte* ProgressToString(LibRaw_progress progress);

        /// <summary>
        /// Copies a string into native memory as a zero-terminated ANSI string; null gives null.
        /// Release it with <see cref="free"/>.
        /// </summary>
        public static sbyte* StringToChar(string value)
        {
            // The memory comes from the HGlobal allocator, so it has to be released with free
            // below and not by the C runtime; a null string gives a null pointer.
            return (sbyte*)Marshal.StringToHGlobalAnsi(value);
        }

        public static void free(void* memory)
        {
            // A null pointer is accepted here and releases nothing.
            Marshal.FreeHGlobal((IntPtr)memory);
        }

        /// <summary>
        /// Copies length bytes of native memory into a new array of T. The last argument is kept
        /// for the callers' form and does not change the copy.
        /// </summary>
        public static T[] CopyToArray<T>(T* source, int length, bool flag) where T : unmanaged
        {
            // length counts bytes, not elements: 12 bytes with T as int gives an array of 3.
            var result = new T[length / sizeof(T)];
            // Pinning stops the collector from moving the new array while native memory is copied
            // into it.
            fixed (T* target = result)
            {
                Buffer.MemoryCopy(source, target, length, length);
            }
            return result;
        }

        /// <summary>
        /// Copies a native table of rows by columns, stored row after row, into a new array.
        /// </summary>
        public static T[,] CopyToTwoDimensionalArray<T>(T* source, int rows, int columns, bool flag) where T : unmanaged
        {
            var result = new T[rows, columns];
            // The byte count is computed in long so that rows times columns times the element size
            // cannot overflow int; 3 rows by 4 float columns gives 48 bytes.
            long length = (long)rows * columns * sizeof(T);
            // A fixed pointer into a two-dimensional array starts at element [0,0] and runs row
            // after row, which is the native table's layout.
            fixed (T* target = result)
            {
                Buffer.MemoryCopy(source, target, length, length);
            }
            return result;
        }

        /// <summary>
        /// Reads a fixed-size native string up to its first zero byte, or all length bytes when
        /// it has none.
        /// </summary>
        public static string CharToString(sbyte* source, int length)
        {
            int count = 0;
            // The count never passes length, so a field with no zero byte is not read beyond its
            // end; an 8-byte field holding "ABC" and then a zero gives 3.
            while (count < length && source[count] != 0)
            {
                count++;
            }
            return new string(source, 0, count);
        }
    }
}
