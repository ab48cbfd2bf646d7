/*
 * Exposes LibRaw color data that lives in native memory, reached through a raw pointer and read
 * again on every access rather than cached. Scalar properties read the struct directly.
 * NativeMethods helpers turn curves, matrices, strings and profile bytes into managed arrays and
 * strings. Several blocks are reached by fixed 32-bit word offsets from the start of the struct
 * instead of by named fields. The Buffer properties hand out raw addresses into the same memory,
 * so the pointer must stay valid for as long as this object or those addresses are used.
 */
namespace GalsaFen.LibRawWrapper.Native
{
    using System;
    using System.Collections.Generic;

    public unsafe class ColorData
    {
        /// <summary>
        /// The caller supplies the pointer. Nothing here checks it for null or releases it.
        /// </summary>
        internal ColorData(Interop.libraw_colordata_t* colordata)
        {
            this.m_colordata = colordata;
        }

        #region Methods Functions 

        /// <summary>
        /// Reads the curve from offset zero of the color data and passes CurveBufferLength as the
        /// element count.
        /// </summary>
        public UInt16[] GetCurve()
        {
            var result = NativeMethods.CopyToArray((UInt16*)this.m_colordata, this.CurveBufferLength, false);
            // Keeps this wrapper reachable until the read from native memory has finished.
            GC.KeepAlive(this);
            return result;
        }

        /// <summary>
        /// This is the address GetCurve reads from, which is the start of the struct. It means
        /// something only while the native data exists.
        /// </summary>
        public IntPtr CurveBuffer
        {
            get
            {
                var result = new IntPtr(this.m_colordata);
                GC.KeepAlive(this);
                return result;
            }
        }

        /// <summary>
        /// This is the count that GetCurve passes to the copy.
        /// </summary>
        public Int32 CurveBufferLength
        {
            get { return 131072; }
        }

        public Int32 Black
        {
            get { return this.m_colordata->black; }
        }

        public PerChannelBlackCorrection GetPerChannelBlackCorrection()
        {
            // The block starts at 32-bit word 0x8000 of the struct. The PerChannelBlackCorrection
            // constructor reads it straight into managed fields, so the returned object does not
            // follow later native changes.
            return new PerChannelBlackCorrection(&((UInt32*)this.m_colordata)[0x8000]);
        }

        public IntPtr PerChannelBlackCorrectionBuffer
        {
            get
            {
                // This is the same word offset that GetPerChannelBlackCorrection reads, handed out
                // as a raw address for callers that want the block unconverted.
                var result = new IntPtr(&((UInt32*)this.m_colordata)[0x8000]);
                GC.KeepAlive(this);
                return result;
            }
        }

        public Int32 PerchannelBlackCorrectionBufferLength
        {
            get { return 0x4020; }
        }

        public Int32 DataMaximum
        {
            get { return this.m_colordata->data_maximum; }
        }

        public Int32 Maximum
        {
            get { return this.m_colordata->maximum; }
        }

        public Int32[] PerChannelLinearMaximum
        {
            get
            {
                // Takes the 16 entries of linear_max.
                var result = NativeMethods.CopyToArray(this.m_colordata->linear_max, 16, true);
                GC.KeepAlive(this);
                return result;
            }
        }

        public Single FloatingMaximum
        {
            get { return this.m_colordata->fmaximum; }
        }

        public Single FloatingNormalizationCoefficient
        {
            get { return this.m_colordata->fnorm; }
        }

        public UInt16[,] WhiteBlock
        {
            get
            {
                // Shaped as 8 rows by 8 columns of UInt16.
                var result = NativeMethods.CopyToTwoDimensionalArray(this.m_colordata->white, 8, 8, false);
                GC.KeepAlive(this);
                return result;
            }
        }

        public Single[,] CameraRgbToXyz
        {
            get
            {
                // Shaped as 4 rows by 3 columns, whereas the three matrices below are shaped 3 by
                // 4.
                var result = NativeMethods.CopyToTwoDimensionalArray(this.m_colordata->cam_xyz, 4, 3, false);
                GC.KeepAlive(this);
                return result;
            }
        }

        public Single[] CameraWhiteBalance
        {
            get
            {
                // Sixteen 32-bit words starting at word 0x9031 of the struct, reinterpreted as
                // Single values instead of being read through a named field.
                var result = NativeMethods.CopyToArray((Single*)&((UInt32*)this.m_colordata)[0x9031], 16, false);
                GC.KeepAlive(this);
                return result;
            }
        }

        public Single[] DaylightWhiteBalance
        {
            get
            {
                var result = NativeMethods.CopyToArray((Single*)&((UInt32*)this.m_colordata)[0x9035], 16, false);
                GC.KeepAlive(this);
                return result;
            }
        }

        public Single[,] CameraMatrix
        {
            get
            {
                // Shaped as 3 rows by 4 columns starting at word 0x9039. CameraTosRgb and
                // CameraColorCorrectionMatrix use the same shape at their own word offsets.
                var result = NativeMethods.CopyToTwoDimensionalArray((Single*)&((UInt32*)this.m_colordata)[0x9039], 3, 4, false);
                GC.KeepAlive(this);
                return result;
            }
        }

        public Single[,] CameraTosRgb
        {
            get
            {
                var result = NativeMethods.CopyToTwoDimensionalArray((Single*)&((UInt32*)this.m_colordata)[0x9051], 3, 4, false);
                GC.KeepAlive(this);
                return result;
            }
        }

        public Single[,] CameraColorCorrectionMatrix
        {
            get
            {
                var result = NativeMethods.CopyToTwoDimensionalArray((Single*)&((UInt32*)this.m_colordata)[0x9045], 3, 4, false);
                GC.KeepAlive(this);
                return result;
            }
        }

        public Single FlashUsed
        {
            get { return this.m_colordata->flash_used; }
        }

        public Single CanonEV
        {
            get { return this.m_colordata->canon_ev; }
        }

        public String FirmwareRevision
        {
            get
            {
                // Reads the model2 field, up to 64 characters.
                var result = NativeMethods.CharToString(this.m_colordata->model2, 64);
                GC.KeepAlive(this);
                return result;
            }
        }

        public String UniqueCameraModel
        {
            get
            {
                var result = NativeMethods.CharToString(this.m_colordata->UniqueCameraModel, 64);
                GC.KeepAlive(this);
                return result;
            }
        }

        public String LocalizedCameraModel
        {
            get
            {
                var result = NativeMethods.CharToString(this.m_colordata->LocalizedCameraModel, 64);
                GC.KeepAlive(this);
                return result;
            }
        }

        public IntPtr ProfileBuffer
        {
            get
            {
                var result = new IntPtr(this.m_colordata->profile);
                GC.KeepAlive(this);
                return result;
            }
        }

        public Int32 ProfileBufferLength
        {
            get { return this.m_colordata->profile_length; }
        }

        public Boolean HasProfile
        {
            // Needs both a non-null pointer and a nonzero length. This lets GetProfile return null
            // instead of copying from a missing or empty buffer.
            get { return this.m_colordata->profile != null && this.m_colordata->profile_length != 0; }
        }

        public Byte[] GetProfile()
        {
            if (this.HasProfile == false) { return null; }
            var colordata = this.m_colordata;
            // Copies profile_length bytes from the profile pointer.
            var result = NativeMethods.CopyToArray((Byte*)colordata->profile, colordata->profile_length, false);
            GC.KeepAlive(this);
            return result;
        }

        public ChannelStatistic[] GetBlackStatistics()
        {
            // black_stat holds four sums followed by four counts. Channel 1, for example, pairs
            // black_stat[1] with black_stat[5].
            const int isize = 4;
            var result = new ChannelStatistic[isize];
            for (int index = 0; index < isize; index++)
            {
                var colordata = this.m_colordata;
                result[index] = new ChannelStatistic((Int32)colordata->black_stat[index], (Int32)colordata->black_stat[index + isize]);
            }
            GC.KeepAlive(this);
            return result;
        }

        public Pixel4<Int32> GetWhiteBalanceCoefficient(ExifLightSource source)
        {
            var index = (UInt32)source;
            // Casting to UInt32 makes negative enum values wrap to large numbers, so they fail
            // this check just like values of 256 and above. The valid range matches the 256 rows
            // that GetWhiteBalanceCoefficients scans.
            if (index >= 0x100) { throw new IndexOutOfRangeException("source"); }
            return GetWhiteBalanceCoefficient(index);
        }

        private Pixel4<Int32> GetWhiteBalanceCoefficient(UInt32 index)
        {
            // Moving the struct pointer forward by index rows of four Int32 (16 bytes) and then
            // reading WB_Coeffs[0..3] picks row index of a table with four ints per row. Index 2
            // moves 32 bytes, which lands where WB_Coeffs[8..11] would be. The values are passed
            // in order, so element 2 becomes B and element 3 becomes G2.
            var colordata = (Interop.libraw_colordata_t*)((Byte*)this.m_colordata + index * sizeof(Int32) * 4);
            var result = new Pixel4<Int32>(colordata->WB_Coeffs[0], colordata->WB_Coeffs[1], colordata->WB_Coeffs[2], colordata->WB_Coeffs[3]); 
            GC.KeepAlive(this);
            return result;
        }

        private Pixel4<Single> GetColorTemperatureCoefficient(UInt32 index)
        {
            // Uses the same pointer shift with rows of five Singles. Element 0 of each row is
            // skipped here because GetColorTemperatureCoefficients uses it as the key. Elements 1
            // to 4 become R, G1, B and G2.
            var colordata = (Interop.libraw_colordata_t*)((Byte*)this.m_colordata + index * 5 * sizeof(Single));
            var result = new Pixel4<Single>(colordata->WBCT_Coeffs[1], colordata->WBCT_Coeffs[2], colordata->WBCT_Coeffs[3], colordata->WBCT_Coeffs[4]);
            GC.KeepAlive(this);
            return result;
        }

        public IDictionary<ExifLightSource, Pixel4<Int32>> GetWhiteBalanceCoefficients()
        {
            const int length = 256;
            var result = new Dictionary<ExifLightSource, Pixel4<Int32>>(length);
            for (uint index = 0; index < length; index++)
            {
                var current = this.GetWhiteBalanceCoefficient(index);
                // Rows whose four coefficients are all zero are left out, so the dictionary holds
                // only light sources that have data and may be empty.
                if (current.R == 0 && current.G1 == 0 && current.G2 == 0 && current.B == 0) { continue; }
                result.Add((ExifLightSource)index, current);
            }
            GC.KeepAlive(this);
            return result;
        }

        public IDictionary<Int32, Pixel4<Single>> GetColorTemperatureCoefficients()
        {
            const int length = 64;
            var result = new Dictionary<Int32, Pixel4<Single>>(length);
            for (uint index = 0; index < length; index++)
            {
                // Row index begins at WBCT_Coeffs[index * 5]. For index 3 the key is element 15
                // and the coefficients are elements 16 to 19. The float key is truncated to an
                // Int32.
                var kelvin = (Int32)this.m_colordata->WBCT_Coeffs[index * 5];
                // A zero temperature marks an unused row. Two rows with the same nonzero
                // temperature would make Add throw ArgumentException.
                if (kelvin == 0) { continue; }
                result.Add(kelvin, this.GetColorTemperatureCoefficient(index));
            }
            GC.KeepAlive(this);
            return result;
        }

        public Boolean AsShowWhiteBalanceApplied
        {
            // Any nonzero native value counts as true.
            get { return this.m_colordata->as_shot_wb_applied != 0; }
        }

        #endregion

        #region Other (Currently Used) Properties

        public Int32 RawBitsPerPixel
        {
            get { return this.m_colordata->raw_bps; }
        }

        public ExifColorSpace ColorSpace
        {
            // The enum cast is unchecked, so values the enum does not define are returned as plain
            // numbers.
            get { return (ExifColorSpace)this.m_colordata->ExifColorSpace; }
        }

        #endregion

        #region Instance Fields

        /// <summary>
        /// Borrowed pointer into native memory. Every member dereferences it on each call.
        /// </summary>
        private Interop.libraw_colordata_t* m_colordata;

        #endregion
    }
}
