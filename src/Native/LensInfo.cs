/*
 * Reads lens details from a native LibRaw lensinfo struct through a pointer, on every access. It
 * reports the focal length range, the maximum aperture at each end of that range, the overall
 * maximum aperture, the 35 mm equivalent focal length, and make, name and serial strings of up to
 * 128 characters each. Nothing is cached, so values follow the native memory, which must stay
 * valid while this object is used.
 */
namespace GalsaFen.LibRawWrapper.Native
{
    using libraw_lensinfo_t = Interop.libraw_lensinfo_t;
    using System;

    public unsafe class LensInfo
    {
        private libraw_lensinfo_t* m_lensinfo;

        /// <summary>
        /// Stores the pointer without checking it.
        /// </summary>
        internal LensInfo(libraw_lensinfo_t* lensinfo)
        {
            this.m_lensinfo = lensinfo;
        }

        public Single MinimumFocalLength
        {
            get { return this.m_lensinfo->MinFocal; }
        }

        public Single MaximumFocalLength
        {
            get { return this.m_lensinfo->MaxFocal; }
        }

        public Single MaximumApertureAtMinimumFocalLength
        {
            get { return this.m_lensinfo->MaxAp4MinFocal; }
        }

        public Single MaximumApertureAtMaximumFocalLength
        {
            get { return this.m_lensinfo->MaxAp4MaxFocal; }
        }

        public String LensMake
        {
            get
            {
                // Reads at most 128 characters. The other three strings use the same limit.
                var result = NativeMethods.CharToString(this.m_lensinfo->LensMake, 128);
                GC.KeepAlive(this);
                return result;
            }
        }

        public String Lens
        {
            get
            {
                var result = NativeMethods.CharToString(this.m_lensinfo->Lens, 128);
                GC.KeepAlive(this);
                return result;
            }
        }

        public String LensSerial
        {
            get
            {
                var result = NativeMethods.CharToString(this.m_lensinfo->LensSerial, 128);
                GC.KeepAlive(this);
                return result;
            }
        }

        public String InternalLensSerial
        {
            get
            {
                var result = NativeMethods.CharToString(this.m_lensinfo->InternalLensSerial, 128);
                GC.KeepAlive(this);
                return result;
            }
        }

        public UInt16 FocalLengthIn35mmFormat
        {
            get { return this.m_lensinfo->FocalLengthIn35mmFormat; }
        }

        public Single MaximumAperture
        {
            get { return this.m_lensinfo->MaxAp; }
        }
    }
}
