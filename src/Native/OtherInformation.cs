/*
 * Reads exposure settings, capture time, descriptive text and GPS data from a native LibRaw
 * imgother struct through a pointer. Scalars are returned directly, while the shutter and
 * timestamp are converted to .NET time types. GPS data is available either as a raw 128-byte block
 * or as a GpsInfo snapshot built from a fixed byte offset inside the struct.
 */
namespace GalsaFen.LibRawWrapper.Native
{
    using libraw_imgother_t = Interop.libraw_imgother_t;
    using libraw_gps_info_t = Interop.libraw_gps_info_t;
    using System;

    public unsafe class OtherInformation
    {
        private libraw_imgother_t* m_imgother;

        internal OtherInformation(libraw_imgother_t* imgother)
        {
            this.m_imgother = imgother;
        }

        public Single IsoSpeed
        {
            get { return this.m_imgother->isospeed; }
        }

        public TimeSpan Shutter
        {
            get
            {
                // Counted in ticks, since FromSeconds rounds to whole milliseconds on .NET
                // Framework and a 1/8000 s shutter would become zero.
                var result = TimeSpan.FromTicks((Int64)Math.Round(this.m_imgother->shutter * (Double)TimeSpan.TicksPerSecond));
                GC.KeepAlive(this);
                return result;
            }
        }

        public Single Aperture
        {
            get { return this.m_imgother->aperture; }
        }

        public Single FocalLength
        {
            get { return this.m_imgother->focal_len; }
        }

        public DateTime Timestamp
        {
            get
            {
                // The native value is taken as seconds since the Unix epoch. The resulting
                // DateTime holds UTC time but has Kind Unspecified.
                var result = DateTimeOffset.FromUnixTimeSeconds(this.m_imgother->timestamp).DateTime;
                GC.KeepAlive(this);
                return result;
            }
        }

        public Int32 ShotOrder
        {
            get { return this.m_imgother->shot_order; }
        }

        public Byte[] GetGpsData()
        {
            // Always copies GpsDataBufferLength (128) bytes, whether or not parsed GPS data is
            // present.
            var result = NativeMethods.CopyToArray((Byte*)this.m_imgother->gpsdata, GpsDataBufferLength, false);
            GC.KeepAlive(this);
            return result;
        }

        public IntPtr GpsDataBuffer
        {
            get
            {
                var result = new IntPtr(this.m_imgother->gpsdata);
                GC.KeepAlive(this);
                return result;
            }
        }

        public Int32 GpsDataBufferLength
        {
            get { return 128; }
        }

        public unsafe GpsInfo ParsedGps
        {
            get
            {
                var imgother = this.m_imgother;
                // A zero flag byte at byte offset 200 means there is no parsed GPS data and gives
                // null. Otherwise GpsInfo copies the fields starting at byte offset 156, so the
                // result does not change if native memory changes later.
                if (*(SByte*)((Byte*)imgother + 200) == 0) { return null; }
                return new GpsInfo((libraw_gps_info_t*)((Byte*)imgother + 156));
            }
        }

        public String Description
        {
            get
            {
                // Description allows up to 512 characters, while Artist allows 64.
                var result = NativeMethods.CharToString(this.m_imgother->desc, 512);
                GC.KeepAlive(this);
                return result;
            }
        }

        public String Artist
        {
            get
            {
                var result = NativeMethods.CharToString(this.m_imgother->artist, 64);
                GC.KeepAlive(this);
                return result;
            }
        }

        public Single[] AnalogBalance
        {
            get
            {
                // Sixteen floats starting at 32-bit word 0xC3 of the struct.
                var result = NativeMethods.CopyToArray(&((Single*)this.m_imgother)[0xC3], 16, false);
                GC.KeepAlive(this);
                return result;
            }
        }
    }
}
