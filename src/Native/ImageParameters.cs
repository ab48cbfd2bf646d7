/*
 * Reads camera identification and sensor layout parameters from a native LibRaw iparams struct,
 * through a pointer, on every access. Text fields become strings limited by their fixed buffer
 * sizes. The X-Trans patterns become 6 by 6 byte grids, and the packed DNG version becomes a
 * Version. XMP data can be taken either as a raw address and length or as a byte array, and
 * HasXmpData guards the copy.
 */
namespace GalsaFen.LibRawWrapper.Native
{
    using libraw_iparams_t = Interop.libraw_iparams_t;
    using System;

    public unsafe class ImageParameters
    {
        private libraw_iparams_t* m_iparams;

        /// <summary>
        /// Stores the caller's pointer without checking it. It must stay valid while this object is
        /// used.
        /// </summary>
        internal ImageParameters(libraw_iparams_t* iparams)
        {
            this.m_iparams = iparams;
        }

        public string Make
        {
            get
            {
                // Reads at most 64 characters of the make buffer. The other string properties use
                // the same limit.
                var result = NativeMethods.CharToString(this.m_iparams->make, 64);
                GC.KeepAlive(this);
                return result;
            }
        }

        public string Model
        {
            get
            {
                var result = NativeMethods.CharToString(this.m_iparams->model, 64);
                GC.KeepAlive(this);
                return result;
            }
        }

        public string NormalizedMake
        {
            get
            {
                var result = NativeMethods.CharToString(this.m_iparams->normalized_make, 64);
                GC.KeepAlive(this);
                return result;
            }
        }

        public string NormalizedModel
        {
            get
            {
                var result = NativeMethods.CharToString(this.m_iparams->normalized_model, 64);
                GC.KeepAlive(this);
                return result;
            }
        }

        public CameraMaker CameraMaker
        {
            // The enum cast is unchecked, so makers that CameraMaker does not define come back as
            // numeric values.
            get { return (CameraMaker)this.m_iparams->maker_index; }
        }

        public string Software
        {
            get
            {
                var result = NativeMethods.CharToString(this.m_iparams->software, 64);
                GC.KeepAlive(this);
                return result;
            }
        }

        public Int32 RawCount
        {
            get { return this.m_iparams->raw_count; }
        }

        public Boolean IsFoveon
        {
            get { return this.m_iparams->is_foveon != 0; }
        }

        public Version DngVersion
        {
            get
            {
                var value = this.m_iparams->dng_version;
                // A zero field gives null rather than version 0.0.0.0.
                if (value == 0) { return null; }
                // Each byte of the 32-bit value becomes one component, most significant byte
                // first. For example, 0x01040000 gives 1.4.0.0.
                return new Version((Byte)(value >> 24), (Byte)(value >> 16), (Byte)(value >> 8), (Byte)value);
            }
        }

        public Int32 Colors
        {
            get { return this.m_iparams->colors; }
        }

        public UInt32 Filters
        {
            get { return this.m_iparams->filters; }
        }

        public Byte[,] FujiXTransMapping
        {
            get
            {
                // Shaped as 6 rows by 6 columns of bytes. The Absolute variant reads xtrans_abs
                // the same way.
                var result = NativeMethods.CopyToTwoDimensionalArray((Byte*)this.m_iparams->xtrans, 6, 6, false);
                GC.KeepAlive(this);
                return result;
            }
        }

        public Byte[,] FujiXTransMappingAbsolute
        {
            get
            {
                var result = NativeMethods.CopyToTwoDimensionalArray((Byte*)this.m_iparams->xtrans_abs, 6, 6, false);
                GC.KeepAlive(this);
                return result;
            }
        }

        public ColorDescription ColorDescription
        {
            // Treats the first four bytes of cdesc as one UInt32 and casts it to the enum, so the
            // order of the characters in memory decides the value.
            get { return (ColorDescription)(*(UInt32*)this.m_iparams->cdesc); }
        }

        public IntPtr XmpDataBuffer
        {
            get
            {
                var result = new IntPtr(this.m_iparams->xmpdata);
                GC.KeepAlive(this);
                return result;
            }
        }

        public Int32 XmpDataBufferLength
        {
            get { return this.m_iparams->xmplen; }
        }

        public Boolean HasXmpData
        {
            // Needs both a non-null pointer and a nonzero length. GetXmpData returns null
            // otherwise instead of copying.
            get { return this.m_iparams->xmpdata != null && this.m_iparams->xmplen != 0; }
        }

        public Byte[] GetXmpData()
        {
            if (this.HasXmpData == false) { return null; }
            var iparams = this.m_iparams;
            var result = NativeMethods.CopyToArray((Byte*)iparams->xmpdata, iparams->xmplen, false);
            GC.KeepAlive(this);
            return result;
        }
    }
}
