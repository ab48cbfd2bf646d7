/*
 * Gives names to the integer codes that the native engine uses in its data blocks and calls.
 * Processing stages and warnings are bit flags, unpacking and decoder options are option words,
 * and settings such as highlight handling, colour space, flip and interpolation are plain
 * enumerations. Wrapper properties cast the raw fields of the interop structs to these types, so
 * each value must stay equal to the engine's code. Enumerations without explicit values count up
 * from zero and depend on member order. The delegate at the end is the handler type for the
 * processor's progress event.
 */
namespace GalsaFen.LibRawWrapper.Native
{
    using System;

    // The values are those that the engine defines for each field (libraw_const.h).

    /// <summary>
    /// Processing stages, as flags of the progress word and as the stage of a progress report.
    /// </summary>
    [Flags]
    public enum Progress
    {
        /// <summary>
        /// Start is zero, so it reads as no stage done in the progress word; a recycled processor
        /// reports exactly this value.
        /// </summary>
        Start = 0,
        Open = 1,
        Identify = 1 << 1,
        SizeAdjust = 1 << 2,
        LoadRaw = 1 << 3,
        Raw2Image = 1 << 4,
        RemoveZeroes = 1 << 5,
        BadPixels = 1 << 6,
        DarkFrame = 1 << 7,
        FoveonInterpolate = 1 << 8,
        ScaleColors = 1 << 9,
        PreInterpolate = 1 << 10,
        Interpolate = 1 << 11,
        MixGreen = 1 << 12,
        MedianFilter = 1 << 13,
        Highlights = 1 << 14,
        FujiRotate = 1 << 15,
        Flip = 1 << 16,
        ApplyProfile = 1 << 17,
        ConvertRgb = 1 << 18,
        Stretch = 1 << 19,
        /// <summary>
        /// Stage20 to Stage27 fill bits that have no named stage, so every bit from 0 to 30 has a
        /// member.
        /// </summary>
        Stage20 = 1 << 20,
        Stage21 = 1 << 21,
        Stage22 = 1 << 22,
        Stage23 = 1 << 23,
        Stage24 = 1 << 24,
        Stage25 = 1 << 25,
        Stage26 = 1 << 26,
        Stage27 = 1 << 27,
        ThumbnailLoad = 1 << 28,
        ThumbnailReserved1 = 1 << 29,
        ThumbnailReserved2 = 1 << 30
    }

    [Flags]
    public enum Warnings
    {
        None = 0,
        /// <summary>
        /// Bits 0 and 1 have no member.
        /// </summary>
        BadCameraWhiteBalance = 1 << 2,
        NoMetadata = 1 << 3,
        NoJpegLibrary = 1 << 4,
        NoEmbeddedProfile = 1 << 5,
        NoInputProfile = 1 << 6,
        BadOutputProfile = 1 << 7,
        NoBadPixelMap = 1 << 8,
        BadDarkFrameFile = 1 << 9,
        BadDarkFrameDimensions = 1 << 10,
        NoJasper = 1 << 11,
        RawSpeedProblem = 1 << 12,
        RawSpeedUnsupported = 1 << 13,
        RawSpeedProcessed = 1 << 14,
        FallbackToAhd = 1 << 15,
        ParseFujiProcessed = 1 << 16,
        DngSdkProcessed = 1 << 17,
        DngImagesReordered = 1 << 18,
        DngStage2Applied = 1 << 19,
        DngStage3Applied = 1 << 20
    }

    /// <summary>
    /// Which of the unpacked buffers holds the pixels: one, three or four channels of 16-bit
    /// integers or of floats.
    /// </summary>
    public enum RawDataFormat
    {
        /// <summary>
        /// None is the zero value, which an unopened processor reports.
        /// </summary>
        None,
        Short1,
        Short3,
        Short4,
        Float1,
        Float3,
        Float4
    }

    public enum HighlightMode
    {
        Clip = 0,
        Unclip = 1,
        Blend = 2,
        Rebuild = 3
    }

    public enum UseCameraMatrix
    {
        DoNotUse = 0,
        IfAvailable = 1,
        /// <summary>
        /// Always is 3, not 2; no member has the value 2.
        /// </summary>
        Always = 3
    }

    public enum OutputColorspace
    {
        Raw = 0,
        SRgb = 1,
        AdobeRgb = 2,
        WideGamutRgb = 3,
        ProPhotoRgb = 4,
        Xyz = 5,
        Aces = 6
    }

    public enum OutputFormat
    {
        Ppm = 0,
        Tiff = 1
    }

    /// <summary>
    /// The bit of value 4 is set only in 5 and 6, the quarter turns that swap width and height;
    /// RawToPpm tests exactly this bit.
    /// </summary>
    public enum Flip
    {
        None = 0,
        Rotate180 = 3,
        Rotate90CounterClockwise = 5,
        Rotate90Clockwise = 6
    }

    public enum Interpolation
    {
        Linear = 0,
        Vng = 1,
        Ppg = 2,
        Ahd = 3,
        Dcb = 4,
        /// <summary>
        /// Values 5 to 10 have no member.
        /// </summary>
        Dht = 11,
        Aahd = 12
    }

    [Flags]
    public enum DngProcessing
    {
        None = 0,
        Float = 1,
        Linear = 2,
        Deflate = 4,
        XTrans = 8,
        Other = 16,
        EightBit = 32,
        /// <summary>
        /// All is 1 | 2 | 8 | 16 | 32 = 59 and leaves out Deflate; Default is 1 | 2 | 4 | 32 = 39
        /// and leaves out XTrans and Other.
        /// </summary>
        All = Float | Linear | XTrans | EightBit | Other,
        Default = Float | Linear | Deflate | EightBit
    }

    [Flags]
    public enum ProcessingOptions : uint
    {
        None = 0,
        /// <summary>
        /// These bits run from 6 to 26 but skip 8 and 9, which ProcessingSpecials uses, so the two
        /// sets never share a bit.
        /// </summary>
        PentaxPixelShiftAllFrames = 1 << 6,
        ConvertFloatToInt = 1 << 7,
        ArqSkipChannelSwap = 1 << 10,
        NoRotateForKodakThumbnails = 1 << 11,
        UseDngDefaultCrop = 1 << 12,
        UsePpm16Thumbnails = 1 << 13,
        SkipMakernotes = 1 << 14,
        DontCheckDngIlluminant = 1 << 15,
        DngSdkZeroCopy = 1 << 16,
        ZeroFiltersForMonochromeTiffs = 1 << 17,
        DngAddEnhanced = 1 << 18,
        DngAddPreviews = 1 << 19,
        DngPreferLargestImage = 1 << 20,
        DngStage2 = 1 << 21,
        DngStage3 = 1 << 22,
        DngAllowSizeChange = 1 << 23,
        DngDisableWhiteBalanceAdjust = 1 << 24,
        ProvideNonstandardWhiteBalance = 1 << 25,
        CameraWhiteBalanceFallbackToDaylight = 1 << 26
    }

    /// <summary>
    /// The decoder specials, which the engine's processing options carry at the same bits.
    /// </summary>
    [Flags]
    public enum ProcessingSpecials : uint
    {
        None = 0,
        SonyArw2BaseOnly = 1,
        SonyArw2DeltaOnly = 1 << 1,
        SonyArw2DeltaZeroBase = 1 << 2,
        SonyArw2DeltaToValue = 1 << 3,
        /// <summary>
        /// The four Sony bits together make 15.
        /// </summary>
        SonyArw2AllFlags = SonyArw2BaseOnly | SonyArw2DeltaOnly | SonyArw2DeltaZeroBase | SonyArw2DeltaToValue,
        Dp2qInterpolateRG = 1 << 4,
        Dp2qInterpolateAF = 1 << 5,
        SrawNoRgb = 1 << 8,
        SrawNoInterpolate = 1 << 9
    }

    [Flags]
    public enum DecoderFlags : uint
    {
        None = 0,
        HasCurve = 1 << 4,
        SonyArw2 = 1 << 5,
        TryRawSpeed = 1 << 6,
        OwnAlloc = 1 << 7,
        FixedMaxC = 1 << 8,
        AdobeCopyPixel = 1 << 9,
        LegacyWithMargins = 1 << 10,
        ThreeChannel = 1 << 11,
        Sinar4Shot = 1 << 11,
        FlatData = 1 << 12,
        FlatBG2Swapped = 1 << 13,
        NotSet = 1 << 15
    }

    public enum ThumbnailFormat
    {
        Unknown = 0,
        Jpeg = 1,
        Bitmap = 2,
        Bitmap16 = 3,
        Layer = 4,
        Rollei = 5
    }

    /// <summary>
    /// No explicit values follow Unknown: Agfa is 1, Alcatel 2 and so on, so Canon is 8. Inserting
    /// or reordering a member shifts every later code.
    /// </summary>
    public enum CameraMaker
    {
        Unknown = 0,
        Agfa,
        Alcatel,
        Apple,
        Aptina,
        AVT,
        Baumer,
        Broadcom,
        Canon,
        Casio,
        CINE,
        Clauss,
        Contax,
        Creative,
        DJI,
        DXO,
        Epson,
        Foculus,
        Fujifilm,
        Generic,
        Gione,
        GITUP,
        Google,
        GoPro,
        Hasselblad,
        HTC,
        I_Mobile,
        Imacon,
        JK_Imaging,
        Kodak,
        Konica,
        Leaf,
        Leica,
        Lenovo,
        LG,
        Logitech,
        Mamiya,
        Matrix,
        Meizu,
        Micron,
        Minolta,
        Motorola,
        NGM,
        Nikon,
        Nokia,
        Olympus,
        OmniVison,
        Panasonic,
        Parrot,
        Pentax,
        PhaseOne,
        PhotoControl,
        Photron,
        Pixelink,
        Polaroid,
        RED,
        Ricoh,
        Rollei,
        RoverShot,
        Samsung,
        Sigma,
        Sinar,
        SMaL,
        Sony,
        ST_Micro,
        THL,
        VLUU,
        Xiaomi,
        XIAOYI,
        YI,
        Yuneec,
        Zeiss
    }

    /// <summary>
    /// The first four characters of the colour description, read as one little-endian word.
    /// </summary>
    public enum ColorDescription : uint
    {
        /// <summary>
        /// Each character fills one byte from the lowest up, so the bytes 'R', 'G', 'B', 'G' stored
        /// in that order read back as RGBG on a little-endian machine.
        /// </summary>
        RGBG = 'R' | 'G' << 8 | 'B' << 16 | 'G' << 24,
        RGBE = 'R' | 'G' << 8 | 'B' << 16 | 'E' << 24,
        GMCY = 'G' | 'M' << 8 | 'C' << 16 | 'Y' << 24
    }

    /// <summary>
    /// EXIF light sources, which index the white-balance table.
    /// </summary>
    public enum ExifLightSource
    {
        Unknown = 0,
        Daylight = 1,
        Fluorescent = 2,
        Tungsten = 3,
        Flash = 4,
        FineWeather = 9,
        Cloudy = 10,
        Shade = 11,
        DaylightFluorescent = 12,
        DayWhiteFluorescent = 13,
        CoolWhiteFluorescent = 14,
        WhiteFluorescent = 15,
        WarmWhiteFluorescent = 16,
        StandardLightA = 17,
        StandardLightB = 18,
        StandardLightC = 19,
        D55 = 20,
        D65 = 21,
        D75 = 22,
        D50 = 23,
        StudioTungsten = 24,
        Sunset = 64,
        Underwater = 65,
        FluorescentHigh = 66,
        HighTemperatureMercury = 67,
        AsShot = 81,
        Auto = 82,
        Custom = 83,
        Auto1 = 85,
        Auto2 = 86,
        Auto3 = 87,
        Auto4 = 88,
        Custom1 = 90,
        Custom2 = 91,
        Custom3 = 92,
        Custom4 = 93,
        Custom5 = 94,
        Custom6 = 95,
        PCSet1 = 96,
        PCSet2 = 97,
        PCSet3 = 98,
        PCSet4 = 99,
        PCSet5 = 100,
        Measured = 110,
        BlackAndWhite = 120,
        Kelvin = 254,
        Other = 255,
        /// <summary>
        /// None (0xFFFF) lies beyond the 256 rows of the white-balance table, so looking it up
        /// throws IndexOutOfRangeException.
        /// </summary>
        None = 0xFFFF
    }

    public enum ExifColorSpace
    {
        NotFound = 0,
        SRgb,
        AdobeRgb,
        WideGamutRgb,
        ProPhotoRgb,
        Icc,
        Uncalibrated,
        CameraLinearUniWB,
        CameraLinear,
        CameraGammaUniWB,
        CameraGamma,
        MonochromeLinear,
        MonochromeGamma,
        /// <summary>
        /// NotFound to MonochromeGamma count up from 0 to 12; Unknown jumps to 255.
        /// </summary>
        Unknown = 255
    }

    /// <summary>
    /// Raised for the processor's progress reports; setting Cancel on the arguments makes the
    /// running call throw OperationCanceledException.
    /// </summary>
    public delegate void LibRawProgressEventHandler(object sender, LibRawProgressEventArgs e);
}
