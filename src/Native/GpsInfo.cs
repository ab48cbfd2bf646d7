/*
 * Holds a snapshot of parsed GPS fields, read once from a native LibRaw struct in the constructor.
 * Each coordinate keeps its degrees, minutes and seconds separately, the reference letters and
 * status are single characters, and the time becomes a TimeSpan. After construction nothing refers
 * back to native memory. The setters therefore change only this managed copy.
 */
namespace GalsaFen.LibRawWrapper.Native
{
    using libraw_gps_info_t = Interop.libraw_gps_info_t;
    using System;

    public class GpsInfo
    {
        /// <summary>
        /// The pointer is read only here and is not stored. The two reference characters, the
        /// below-sea-level flag and the status are read as single signed bytes at byte offsets 40
        /// to 43 from the start of the struct, not through named fields.
        /// </summary>
        internal unsafe GpsInfo(libraw_gps_info_t* parsed_info)
        {
            this.m_latitudeDegrees = parsed_info->gpsparsed_latitude[0];
            this.m_latitudeMinutes = parsed_info->gpsparsed_latitude[1];
            this.m_latitudeSeconds = parsed_info->gpsparsed_latitude[2];
            this.m_latitudeRef = (Char)(*(SByte*)((Byte*)parsed_info + 41));
            this.m_longitudeDegrees = parsed_info->gpsparsed_longitude[0];
            this.m_longitudeMinutes = parsed_info->gpsparsed_longitude[1];
            this.m_longitudeSeconds = parsed_info->gpsparsed_longitude[2];
            this.m_longitudeRef = (Char)(*(SByte*)((Byte*)parsed_info + 42));
            this.m_altitude = parsed_info->gpsparsed_altitude;
            // Any nonzero byte means below sea level.
            this.m_isBelowSeaLevel = *(SByte*)((Byte*)parsed_info + 40) != 0;
            // The three floats are truncated to whole hours, minutes and seconds, so 12, 30 and
            // 15.7 give 12:30:15. Minutes or seconds above 59 carry into the next unit instead of
            // throwing.
            this.m_timestamp = new TimeSpan((Int32)parsed_info->gpsparsed_timestamp[0], (Int32)parsed_info->gpsparsed_timestamp[1], (Int32)parsed_info->gpsparsed_timestamp[2]);
            this.m_status = (Char)(*(SByte*)((Byte*)parsed_info + 43));
        }

        #region Properties

        private Single m_latitudeDegrees;

        public Single LatitudeDegrees
        {
            get { return m_latitudeDegrees; }
            set { m_latitudeDegrees = value; }
        }

        private Single m_latitudeMinutes;

        public Single LatitudeMinutes
        {
            get { return m_latitudeMinutes; }
            set { m_latitudeMinutes = value; }
        }

        private Single m_latitudeSeconds;

        public Single LatitudeSeconds
        {
            get { return m_latitudeSeconds; }
            set { m_latitudeSeconds = value; }
        }

        private Char m_latitudeRef;

        public Char LatitudeRef
        {
            get { return m_latitudeRef; }
            set { m_latitudeRef = value; }
        }

        private Single m_longitudeDegrees;

        public Single LongitudeDegrees
        {
            get { return m_longitudeDegrees; }
            set { m_longitudeDegrees = value; }
        }

        private Single m_longitudeMinutes;

        public Single LongitudeMinutes
        {
            get { return m_longitudeMinutes; }
            set { m_longitudeMinutes = value; }
        }

        private Single m_longitudeSeconds;

        public Single LongitudeSeconds
        {
            get { return m_longitudeSeconds; }
            set { m_longitudeSeconds = value; }
        }

        private Char m_longitudeRef;

        public Char LongitudeRef
        {
            get { return m_longitudeRef; }
            set { m_longitudeRef = value; }
        }

        private Single m_altitude;

        public Single Altitude
        {
            get { return m_altitude; }
            set { m_altitude = value; }
        }

        private Boolean m_isBelowSeaLevel;

        public Boolean IsBelowSeaLevel
        {
            get { return m_isBelowSeaLevel; }
            set { m_isBelowSeaLevel = value; }
        }

        private TimeSpan m_timestamp;

        public TimeSpan Timestamp
        {
            get { return m_timestamp; }
            set { m_timestamp = value; }
        }

        private Char m_status;

        public Char Status
        {
            get { return m_status; }
            set { m_status = value; }
        }

        #endregion
    }
}
