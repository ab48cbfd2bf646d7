/*
 * Mirrors the native engine's data block and its sub-blocks as explicit-layout structs, so the
 * wrappers can read fields straight out of native memory through a pointer to LibRaw. Each struct
 * names only the offsets of the fields the wrappers use and leaves the rest of its declared size
 * unnamed, so offsets and sizes decide the layout, not field order. The top struct holds the
 * sub-blocks at fixed offsets. Pointer and IntPtr fields refer to memory the engine owns. Any
 * change in the engine's layout means every affected offset and size here must change with it.
 */
namespace GalsaFen.LibRawWrapper.Native.Interop
{
    using System;
    using System.Runtime.InteropServices;

    // The engine's blocks as LibRaw 0.21 lays them out on Windows x64, where long is 4 bytes.
    // Each struct keeps its native size; only the fields that the wrappers read are named.

    /// <summary>
    /// The handle: libraw_data_t, as the engine's libraw_init hands it out.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 381256)]
    internal struct LibRaw
    {
        /// <summary>
        /// sizes (8 + 184 = 192) ends where idata starts, and idata (192 + 440 = 632) ends where
        /// lens starts; no field names the bytes between lens and shootinginfo.
        /// </summary>
        [FieldOffset(8)] public libraw_image_sizes_t sizes;
        [FieldOffset(192)] public libraw_iparams_t idata;
        [FieldOffset(632)] public libraw_lensinfo_t lens;
        [FieldOffset(4880)] public libraw_shootinginfo_t shootinginfo;
        [FieldOffset(5024)] public libraw_output_params_t @params;
        [FieldOffset(5328)] public libraw_raw_unpack_params_t rawparams;
        /// <summary>
        /// color runs from 5384 for 187032 bytes up to other at 192416, and other runs for 800
        /// bytes up to thumbnail at 193216.
        /// </summary>
        [FieldOffset(5384)] public libraw_colordata_t color;
        [FieldOffset(192416)] public libraw_imgother_t other;
        [FieldOffset(193216)] public libraw_thumbnail_t thumbnail;
        /// <summary>
        /// rawdata ends at 193504 + 187744 = 381248; the last eight bytes of the declared 381256
        /// are unnamed.
        /// </summary>
        [FieldOffset(193504)] public libraw_rawdata_t rawdata;
    }

    /// <summary>
    /// The engine's processing stages; the values are those of <see cref="Progress"/>.
    /// </summary>
    internal enum LibRaw_progress
    {
    }

    /// <summary>
    /// Widths and heights are 16-bit, so no dimension here exceeds 65535.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 184)]
    internal struct libraw_image_sizes_t
    {
        [FieldOffset(0)] public ushort raw_height;
        [FieldOffset(2)] public ushort raw_width;
        [FieldOffset(4)] public ushort height;
        [FieldOffset(6)] public ushort width;
        [FieldOffset(8)] public ushort top_margin;
        [FieldOffset(10)] public ushort left_margin;
        [FieldOffset(12)] public ushort output_height;
        [FieldOffset(14)] public ushort output_width;
        /// <summary>
        /// Row stride of the raw buffer in bytes; the tests divide it by 2 to step through 16-bit
        /// samples.
        /// </summary>
        [FieldOffset(16)] public uint raw_pitch;
        [FieldOffset(24)] public double pixel_aspect;
        /// <summary>
        /// Holds a Flip code; RawToPpm swaps output width and height when its bit of value 4 is
        /// set.
        /// </summary>
        [FieldOffset(32)] public int flip;
        // raw_inset_crops[2], each cleft, ctop, cwidth and cheight.
        [FieldOffset(166)] public ushort raw_inset_crops_0_cleft;
    }

    /// <summary>
    /// Each fixed sbyte array is a fixed-length text slot inside the block, not a pointer; only
    /// xmpdata points elsewhere.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 440)]
    internal unsafe struct libraw_iparams_t
    {
        [FieldOffset(4)] public fixed sbyte make[64];
        [FieldOffset(68)] public fixed sbyte model[64];
        [FieldOffset(132)] public fixed sbyte software[64];
        [FieldOffset(196)] public fixed sbyte normalized_make[64];
        [FieldOffset(260)] public fixed sbyte normalized_model[64];
        [FieldOffset(324)] public uint maker_index;
        [FieldOffset(328)] public int raw_count;
        [FieldOffset(332)] public uint dng_version;
        [FieldOffset(336)] public uint is_foveon;
        [FieldOffset(340)] public int colors;
        [FieldOffset(344)] public uint filters;
        [FieldOffset(348)] public fixed sbyte xtrans[36];
        [FieldOffset(384)] public fixed sbyte xtrans_abs[36];
        /// <summary>
        /// Only the first four bytes form a ColorDescription word; the fifth is not part of it.
        /// </summary>
        [FieldOffset(420)] public fixed sbyte cdesc[5];
        [FieldOffset(428)] public int xmplen;
        /// <summary>
        /// xmplen gives the byte count at xmpdata; before a file is opened, GetXmpData returns
        /// null.
        /// </summary>
        [FieldOffset(432)] public sbyte* xmpdata;
    }

    [StructLayout(LayoutKind.Explicit, Size = 1296)]
    internal unsafe struct libraw_lensinfo_t
    {
        [FieldOffset(0)] public float MinFocal;
        [FieldOffset(4)] public float MaxFocal;
        [FieldOffset(8)] public float MaxAp4MinFocal;
        [FieldOffset(12)] public float MaxAp4MaxFocal;
        [FieldOffset(16)] public float MaxAp;
        [FieldOffset(20)] public fixed sbyte LensMake[128];
        [FieldOffset(148)] public fixed sbyte Lens[128];
        [FieldOffset(276)] public fixed sbyte LensSerial[128];
        [FieldOffset(404)] public fixed sbyte InternalLensSerial[128];
        [FieldOffset(532)] public ushort FocalLengthIn35mmFormat;
    }

    /// <summary>
    /// Size 142 ends exactly at 78 + 64 with no padding, since every field here is 2-byte aligned.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 142)]
    internal unsafe struct libraw_shootinginfo_t
    {
        [FieldOffset(0)] public short DriveMode;
        [FieldOffset(2)] public short FocusMode;
        [FieldOffset(4)] public short MeteringMode;
        [FieldOffset(6)] public short AFPoint;
        [FieldOffset(8)] public short ExposureMode;
        [FieldOffset(10)] public short ExposureProgram;
        [FieldOffset(12)] public short ImageStabilization;
        [FieldOffset(14)] public fixed sbyte BodySerial[64];
        [FieldOffset(78)] public fixed sbyte InternalBodySerial[64];
    }

    [StructLayout(LayoutKind.Explicit, Size = 304)]
    internal unsafe struct libraw_output_params_t
    {
        [FieldOffset(0)] public int greybox_x;
        [FieldOffset(4)] public int greybox_y;
        [FieldOffset(8)] public int greybox_width;
        [FieldOffset(12)] public int greybox_height;
        [FieldOffset(16)] public int cropbox_x;
        [FieldOffset(20)] public int cropbox_y;
        [FieldOffset(24)] public int cropbox_width;
        [FieldOffset(28)] public int cropbox_height;
        [FieldOffset(32)] public double aber0;
        [FieldOffset(40)] public double aber1;
        [FieldOffset(48)] public double aber2;
        [FieldOffset(56)] public double aber3;
        /// <summary>
        /// Six gamma values; the engine's defaults read back as 0.45 and 4.5 in the first two.
        /// </summary>
        [FieldOffset(64)] public fixed double gamm[6];
        /// <summary>
        /// user_mul to user_mul3 are four consecutive floats, one per channel, as are user_cblack0
        /// to user_cblack3 further down.
        /// </summary>
        [FieldOffset(112)] public float user_mul;
        [FieldOffset(116)] public float user_mul1;
        [FieldOffset(120)] public float user_mul2;
        [FieldOffset(124)] public float user_mul3;
        [FieldOffset(128)] public float bright;
        [FieldOffset(132)] public float threshold;
        [FieldOffset(136)] public int half_size;
        [FieldOffset(140)] public int four_color_rgb;
        [FieldOffset(144)] public int highlight;
        [FieldOffset(148)] public int use_auto_wb;
        [FieldOffset(152)] public int use_camera_wb;
        [FieldOffset(156)] public int use_camera_matrix;
        [FieldOffset(160)] public int output_color;
        /// <summary>
        /// output_profile to dark_frame are 8-byte pointers at 168, 176, 184 and 192, pointing at
        /// file names held outside this block.
        /// </summary>
        [FieldOffset(168)] public sbyte* output_profile;
        [FieldOffset(176)] public sbyte* camera_profile;
        [FieldOffset(184)] public sbyte* bad_pixels;
        [FieldOffset(192)] public sbyte* dark_frame;
        [FieldOffset(200)] public int output_bps;
        [FieldOffset(204)] public int output_tiff;
        [FieldOffset(212)] public int user_flip;
        [FieldOffset(216)] public int user_qual;
        [FieldOffset(220)] public int user_black;
        [FieldOffset(224)] public int user_cblack0;
        [FieldOffset(228)] public int user_cblack1;
        [FieldOffset(232)] public int user_cblack2;
        [FieldOffset(236)] public int user_cblack3;
        [FieldOffset(240)] public int user_sat;
        [FieldOffset(244)] public int med_passes;
        [FieldOffset(248)] public float auto_bright_thr;
        [FieldOffset(252)] public float adjust_maximum_thr;
        [FieldOffset(256)] public int no_auto_bright;
        [FieldOffset(260)] public int use_fuji_rotate;
        [FieldOffset(264)] public int green_matching;
        [FieldOffset(268)] public int dcb_iterations;
        [FieldOffset(272)] public int dcb_enhance_fl;
        [FieldOffset(276)] public int fbdd_noiserd;
        [FieldOffset(280)] public int exp_correc;
        [FieldOffset(284)] public float exp_shift;
        [FieldOffset(288)] public float exp_preser;
        [FieldOffset(292)] public int no_auto_scale;
        [FieldOffset(296)] public int no_interpolation;
    }

    [StructLayout(LayoutKind.Explicit, Size = 48)]
    internal unsafe struct libraw_raw_unpack_params_t
    {
        /// <summary>
        /// shot_select picks which image of the file Unpack loads; asking for one past the last
        /// makes Unpack throw.
        /// </summary>
        [FieldOffset(0)] public int use_rawspeed;
        [FieldOffset(4)] public int use_dngsdk;
        /// <summary>
        /// options and specials hold ProcessingOptions and ProcessingSpecials bits respectively.
        /// </summary>
        [FieldOffset(8)] public uint options;
        [FieldOffset(12)] public int shot_select;
        [FieldOffset(16)] public uint specials;
        [FieldOffset(20)] public int max_raw_memory_mb;
        [FieldOffset(24)] public int sony_arw2_posterization_thr;
        [FieldOffset(28)] public float coolscan_nef_gamma;
        [FieldOffset(32)] public fixed sbyte p4shot_order[5];
    }

    /// <summary>
    /// The tone curve sits at offset 0, cblack at 0x20000 and cam_mul to rgb_cam at word offsets
    /// 0x9031 to 0x9051; ColorData reaches those by offset.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 187032)]
    internal unsafe struct libraw_colordata_t
    {
        /// <summary>
        /// The offsets in the summary line up: word offset 0x9031 times 4 is 147652, right after
        /// white's 64 ushorts (147524 + 128), and 0x9051 times 4 is 147780, whose 12 floats end at
        /// cam_xyz's 147828.
        /// </summary>
        [FieldOffset(147488)] public int black;
        [FieldOffset(147492)] public int data_maximum;
        [FieldOffset(147496)] public int maximum;
        [FieldOffset(147500)] public fixed int linear_max[4];
        [FieldOffset(147516)] public float fmaximum;
        [FieldOffset(147520)] public float fnorm;
        [FieldOffset(147524)] public fixed ushort white[64];
        [FieldOffset(147828)] public fixed float cam_xyz[12];
        [FieldOffset(147912)] public float flash_used;
        [FieldOffset(147916)] public float canon_ev;
        [FieldOffset(147920)] public fixed sbyte model2[64];
        [FieldOffset(147984)] public fixed sbyte UniqueCameraModel[64];
        [FieldOffset(148048)] public fixed sbyte LocalizedCameraModel[64];
        /// <summary>
        /// profile and profile_length describe an embedded colour profile; GetProfile returns null
        /// before a file is opened.
        /// </summary>
        [FieldOffset(148264)] public void* profile;
        [FieldOffset(148272)] public int profile_length;
        [FieldOffset(148276)] public fixed uint black_stat[8];
        /// <summary>
        /// 256 rows of four channels, one row per light-source code; the 1024 ints end at 181572 +
        /// 4096 = 185668, where WBCT_Coeffs begins.
        /// </summary>
        [FieldOffset(181572)] public fixed int WB_Coeffs[256 * 4];
        /// <summary>
        /// 64 rows of five floats, 1280 bytes, ending at as_shot_wb_applied's 186948.
        /// </summary>
        [FieldOffset(185668)] public fixed float WBCT_Coeffs[64 * 5];
        [FieldOffset(186948)] public int as_shot_wb_applied;
        [FieldOffset(187024)] public int raw_bps;
        [FieldOffset(187028)] public int ExifColorSpace;
    }

    /// <summary>
    /// parsed_gps (a libraw_gps_info_t) sits at offset 156 and analogbalance at 780;
    /// OtherInformation reaches those by offset.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 800)]
    internal unsafe struct libraw_imgother_t
    {
        [FieldOffset(0)] public float isospeed;
        /// <summary>
        /// Exposure time in seconds; the wrapper's Shutter turns it into a TimeSpan, so 1/8000 s
        /// reads as 1250 ticks.
        /// </summary>
        [FieldOffset(4)] public float shutter;
        [FieldOffset(8)] public float aperture;
        [FieldOffset(12)] public float focal_len;
        /// <summary>
        /// An 8-byte count that the wrapper reads as a DateTime.
        /// </summary>
        [FieldOffset(16)] public long timestamp;
        [FieldOffset(24)] public int shot_order;
        /// <summary>
        /// 32 words ending at 28 + 128 = 156, where parsed_gps begins.
        /// </summary>
        [FieldOffset(28)] public fixed uint gpsdata[32];
        /// <summary>
        /// desc spans 204 to 716 and artist spans 716 to 780, where analogbalance begins.
        /// </summary>
        [FieldOffset(204)] public fixed sbyte desc[512];
        [FieldOffset(716)] public fixed sbyte artist[64];
    }

    [StructLayout(LayoutKind.Explicit, Size = 48)]
    internal unsafe struct libraw_gps_info_t
    {
        /// <summary>
        /// Three floats each, which the tests read as degrees, minutes and seconds, or as hours,
        /// minutes and seconds for the timestamp.
        /// </summary>
        [FieldOffset(0)] public fixed float gpsparsed_latitude[3];
        [FieldOffset(12)] public fixed float gpsparsed_longitude[3];
        [FieldOffset(24)] public fixed float gpsparsed_timestamp[3];
        [FieldOffset(36)] public float gpsparsed_altitude;
    }

    [StructLayout(LayoutKind.Explicit, Size = 24)]
    internal unsafe struct libraw_thumbnail_t
    {
        /// <summary>
        /// tformat holds a ThumbnailFormat code; Unknown remains when a file has no thumbnail.
        /// </summary>
        [FieldOffset(0)] public int tformat;
        [FieldOffset(4)] public ushort twidth;
        [FieldOffset(6)] public ushort theight;
        /// <summary>
        /// tlength bytes of thumbnail data start at thumb.
        /// </summary>
        [FieldOffset(8)] public uint tlength;
        [FieldOffset(12)] public int tcolors;
        [FieldOffset(16)] public sbyte* thumb;
    }

    [StructLayout(LayoutKind.Explicit, Size = 32)]
    internal struct libraw_thumbnail_item_t
    {
        [FieldOffset(4)] public ushort width;
        [FieldOffset(6)] public ushort height;
        [FieldOffset(8)] public short flip;
        [FieldOffset(12)] public uint tlength;
        /// <summary>
        /// Byte position of the thumbnail data within the file; together with tlength it locates
        /// the bytes the tests compare.
        /// </summary>
        [FieldOffset(24)] public long thumb_offset;
    }

    [StructLayout(LayoutKind.Explicit, Size = 187744)]
    internal struct libraw_rawdata_t
    {
        /// <summary>
        /// Pointers into engine-owned buffers; RawDataFormat tells which one holds the unpacked
        /// pixels.
        /// </summary>
        [FieldOffset(0)] public IntPtr raw_alloc;
        [FieldOffset(8)] public IntPtr raw_image;
        [FieldOffset(16)] public IntPtr color4_image;
        [FieldOffset(24)] public IntPtr color3_image;
        [FieldOffset(32)] public IntPtr float_image;
        [FieldOffset(40)] public IntPtr float3_image;
        [FieldOffset(48)] public IntPtr float4_image;
    }

    [StructLayout(LayoutKind.Explicit, Size = 16)]
    internal unsafe struct libraw_decoder_info_t
    {
        /// <summary>
        /// Points to the decoder's name text; decoder_flags holds DecoderFlags bits.
        /// </summary>
        [FieldOffset(0)] public sbyte* decoder_name;
        [FieldOffset(8)] public uint decoder_flags;
    }

    /// <summary>
    /// The engine's memory image: its pixels start at data.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 20)]
    internal struct libraw_processed_image_t
    {
        [FieldOffset(4)] public ushort height;
        [FieldOffset(6)] public ushort width;
        [FieldOffset(8)] public ushort colors;
        [FieldOffset(10)] public ushort bits;
        [FieldOffset(12)] public uint data_size;
        /// <summary>
        /// Only the first byte of the pixel array: the pixels are reached through the address of
        /// this field, with data_size bytes following it, which a copy of the struct would not
        /// carry.
        /// </summary>
        [FieldOffset(16)] public byte data;
    }
}
