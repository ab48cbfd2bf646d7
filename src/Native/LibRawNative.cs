using System;
using System.Linq;
using System.Text;
using GalsaFen.LibRawWrapper.Native.Interop;
using Windows = System.Windows;

namespace GalsaFen.LibRawWrapper.Native
{
    /// <summary>
    /// Raw decoding results
    /// </summary>
    public class RawData
    {
        /// <summary>
        /// Points into memory owned by the native processor. This class never frees it, so a
        /// RawData must not be used once that memory is released or reused.
        /// </summary>
        private unsafe libraw_rawdata_t* m_rawdata;

        /// <summary>
        /// Raw uncropped buffer
        /// </summary>
        public unsafe IntPtr Buffer
        {
            get
            {
                // The native buffer pointer is returned as is, so the caller reads native memory
                // directly and needs the processor to stay alive meanwhile.
                var res = (m_rawdata->raw_alloc);
                // Keeps this wrapper reachable until the native field has been read.
                GC.KeepAlive(this);
                return res;
            }
        }

        /// <summary>
        /// Raw cropped buffer format
        /// </summary>
        public unsafe RawDataFormat BufferFormat
        {
            get
            {
                // The checks run in a fixed order and the first non-null typed view wins.
                // Reordering them changes the reported format whenever more than one view is set.
                var data = m_rawdata;
                // With no allocation at all, None is reported even if a typed view pointer were
                // left set.
                if (data->raw_alloc == IntPtr.Zero)
                    return RawDataFormat.None;
                if (data->raw_image != IntPtr.Zero)
                    return RawDataFormat.Short1;
                if (data->color3_image != IntPtr.Zero)
                    return RawDataFormat.Short3;
                if (data->color4_image != IntPtr.Zero)
                    return RawDataFormat.Short4;
                if (data->float_image != IntPtr.Zero)
                    return RawDataFormat.Float1;
                if (data->float3_image != IntPtr.Zero)
                    return RawDataFormat.Float3;
                if (data->float4_image != IntPtr.Zero)
                    return RawDataFormat.Float4;
                // An allocation with none of the six views set yields -1 cast to the enum, a value
                // outside its named members, and callers have to handle it.
                return (RawDataFormat)(-1);
            }
        }

        /// <summary>
        /// Only stores the pointer and takes no ownership. The caller guarantees it stays valid for
        /// this object's lifetime.
        /// </summary>
        internal unsafe RawData(libraw_rawdata_t* rawdata)
        {
            m_rawdata = rawdata;
        }
    }

    /// <summary>
    /// User-controlled and LibRaw-supplied postprocessing settings
    /// </summary>
    public class OutputParameters
    {
        /// <summary>
        /// Sentinel written to the nullable override fields. Null maps to -1 and -1 maps back to
        /// null, so an explicit -1 can't be expressed: setting UserBlackLevel to -1 reads back as
        /// null.
        /// </summary>
        private const int NoOverride = -1;

        /// <summary>
        /// Points into native parameter memory owned elsewhere. Every getter and setter
        /// dereferences it directly, with no copy held here.
        /// </summary>
        private unsafe libraw_output_params_t* m_params;

        /// <summary>
        /// Sample area (x left, y top, width, height) for computing the white balance when use_auto_wb is set.
        /// </summary>
        public unsafe Windows.Int32Rect GreyBox
        {
            get
            {
                var p = m_params;
                // Int32Rect fields map one-to-one onto x, y, width, height, with no validation or
                // clamping of negative or oversized values.
                var res = new Windows.Int32Rect(p->greybox_x, p->greybox_y, p->greybox_width, p->greybox_height);
                GC.KeepAlive(this);
                return res;
            }
            set
            {
                var p = m_params;
                p->greybox_x = value.X;
                p->greybox_y = value.Y;
                p->greybox_width = value.Width;
                p->greybox_height = value.Height;
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Cropped image area (x left, y top, width, height)
        /// </summary>
        public unsafe Windows.Int32Rect CropBox
        {
            get
            {
                var p = m_params;
                var res = new Windows.Int32Rect(p->cropbox_x, p->cropbox_y, p->cropbox_width, p->cropbox_height);
                GC.KeepAlive(this);
                return res;
            }
            set
            {
                var p = m_params;
                p->cropbox_x = value.X;
                p->cropbox_y = value.Y;
                p->cropbox_width = value.Width;
                p->cropbox_height = value.Height;
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Aberration correction values for red and blue channels
        /// </summary>
        public unsafe Pixel4<double> ChromaticAberration
        {
            get
            {
                var p = m_params;
                // The setter writes R, G1, B, G2 to aber0..aber3. A get followed by a set only
                // round-trips if Pixel4's constructor takes its arguments in that same order.
                var res = new Pixel4<double>(p->aber0, p->aber1, p->aber2, p->aber3);
                GC.KeepAlive(this);
                return res;
            }
            set
            {
                var p = m_params;
                p->aber0 = value.R;
                p->aber1 = value.G1;
                p->aber2 = value.B;
                p->aber3 = value.G2;
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Inversed gamma correction function
        /// </summary>
        public unsafe double[] Gamma
        {
            get
            {
                var p = m_params;
                var res = NativeMethods.CopyToArray(p->gamm, 48, false);
                GC.KeepAlive(this);
                return res;
            }
        }

        /// <summary>
        /// Sets inversed gamma correction function (log10) and slope of linear part.
        /// </summary>
        public unsafe void SetGamma(double gamma, double slope)
        {
            var p = m_params;
            // The reciprocal is stored, so gamma 2.2 becomes about 0.4545. A gamma of 0 gives
            // double infinity rather than an exception.
            p->gamm[0] = 1 / gamma;
            // Only the first two entries are written; any others in gamm keep their previous
            // values.
            p->gamm[1] = slope;
        }

        /// <summary>
        /// Sets linear inversed gamma correction function  (log10).
        /// </summary>
        public unsafe void SetGammaToLinear()
        {
            var p = m_params;
            // A power of 1 with slope 1 leaves values unchanged.
            p->gamm[0] = 1;
            p->gamm[1] = 1;
        }

        /// <summary>
        /// Sets sRGB gamma correction function (log10).
        /// </summary>
        public unsafe void SetGammaTosRGB()
        {
            var p = m_params;
            // 0.41666… is 1/2.4, paired with the 12.92 linear-segment slope of the sRGB curve.
            p->gamm[0] = 0.4166666666666667;
            p->gamm[1] = 12.92;
        }

        /// <summary>
        /// Sets BT709 gamma correction function (log10).
        /// </summary>
        public unsafe void SetGammaToBT709()
        {
            var p = m_params;
            // 0.450045… is 1/2.222, paired with the 4.5 linear-segment slope of BT.709.
            p->gamm[0] = 0.45004500450045004;
            p->gamm[1] = 4.5;
        }

        /// <summary>
        /// Multipliers set in user_mul field
        /// </summary>
        public unsafe Pixel4<float>? UserMultipliers
        {
            get
            {
                var p = m_params;
                var r = p->user_mul;
                // Only the first multiplier decides null. With user_mul at 0 the other three are
                // ignored even if they are non-zero.
                var res = (r != 0.0f) ? (Pixel4<float>?)new Pixel4<float>(r, p->user_mul1, p->user_mul2, p->user_mul3) : null;
                GC.KeepAlive(this);
                return res;
            }
        }

        /// <summary>
        /// Scales pixel values (+=1 means +1EV)
        /// </summary>
        public unsafe float Brightness
        {
            get
            {
                return m_params->bright;
            }
            set
            {
                m_params->bright = value;
            }
        }

        /// <summary>
        /// NR threshold for wavelet denoising
        /// </summary>
        public unsafe float DenoisingThreshold
        {
            get
            {
                return m_params->threshold;
            }
            set
            {
                m_params->threshold = value;
            }
        }

        /// <summary>
        /// 0 = interpolate, 1 = half-size - Overwritten by <see cref="LibRawProcessor.raw2image_ex"/>
        /// </summary>
        public unsafe bool HalfSize
        {
            get
            {
                // Any non-zero native value reads as true, and the setter always writes exactly 0
                // or 1. The other bool properties follow the same rule.
                return m_params->half_size != 0;
            }
            set
            {
                m_params->half_size = value ? 1 : 0;
            }
        }

        /// <summary>
        /// 0 = read as 3channel rgb, 1 = keep 4channel rgb
        /// </summary>
        public unsafe bool FourColourRGB
        {
            get
            {
                return m_params->four_color_rgb != 0;
            }
            set
            {
                m_params->four_color_rgb = value ? 1 : 0;
            }
        }

        /// <summary>
        /// 0 = clip, 1 = unclip, 2 = blend, 3+ = rebuild.
        /// Greater values give greener highlights.
        /// </summary>
        public unsafe HighlightMode HighlightMode
        {
            get
            {
                // Values above 3 are clamped to 3 so the result stays within the enum's named
                // range. For example, highlight 7 reads as 3 here but as 7 through
                // HighlightRebuildFactor. Negative values pass through unclamped.
                return (HighlightMode)Math.Min(m_params->highlight, 3);
            }
            set
            {
                // Shares the native field with HighlightRebuildFactor, so setting the mode
                // discards any rebuild factor previously stored.
                m_params->highlight = (int)value;
            }
        }

        /// <summary>
        /// For highlight rebuild
        /// </summary>
        public unsafe int HighlightRebuildFactor
        {
            get
            {
                return m_params->highlight;
            }
            set
            {
                // Writes the same field HighlightMode reads. Any value of 3 or more reads back
                // from HighlightMode as 3.
                m_params->highlight = value;
            }
        }

        /// <summary>
        /// Use automatically calculated multipliers
        /// </summary>
        public unsafe bool UseAutomaticWhiteBalance
        {
            get
            {
                return m_params->use_auto_wb != 0;
            }
            set
            {
                m_params->use_auto_wb = value ? 1 : 0;
            }
        }

        /// <summary>
        /// Use multipliers from camera
        /// </summary>
        public unsafe bool UseCameraWhiteBalance
        {
            get
            {
                return m_params->use_camera_wb != 0;
            }
            set
            {
                m_params->use_camera_wb = value ? 1 : 0;
            }
        }

        /// <summary>
        /// 0 = do not use, 1 = if available, 3 = if available but disregarding most of camera meta
        /// and use Adobe standard color matrix w/DNG forward matrix
        /// </summary>
        public unsafe UseCameraMatrix UseCameraMatrix
        {
            get
            {
                // Cast without range checking, so a native value with no matching member comes
                // back as an unnamed enum value. The other enum-backed properties behave the same
                // way.
                return (UseCameraMatrix)m_params->use_camera_matrix;
            }
            set
            {
                m_params->use_camera_matrix = (int)value;
            }
        }

        /// <summary>
        /// Output colorspace
        /// </summary>
        public unsafe OutputColorspace OutputColorspace
        {
            get
            {
                return (OutputColorspace)m_params->output_color;
            }
            set
            {
                m_params->output_color = (int)value;
            }
        }

        /// <summary>
        /// Output ICC profile image
        /// </summary>
        public unsafe string OutputProfileFilename
        {
            get
            {
                var p = m_params->output_profile;
                // new string(sbyte*) copies the bytes up to the terminating zero using the system
                // default code page.
                return (p != null) ? new string(p) : null;
            }
            set
            {
                var p = m_params;
                // The previous native string is freed before the field is overwritten. The field
                // must therefore only ever hold null or memory from the allocator that free
                // releases, never a pointer owned elsewhere. The other filename setters follow the
                // same rule.
                NativeMethods.free(p->output_profile);
                // The field is replaced immediately after the free, so the released pointer is
                // never left in place to be freed twice.
                p->output_profile = NativeMethods.StringToChar(value);
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Camera input profile image
        /// </summary>
        public unsafe string CameraProfileFilename
        {
            get
            {
                var p = m_params->camera_profile;
                return (p != null) ? new string(p) : null;
            }
            set
            {
                var p = m_params;
                NativeMethods.free(p->camera_profile);
                p->camera_profile = NativeMethods.StringToChar(value);
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Filename of list of bad pixels
        /// </summary>
        public unsafe string BadPixelsFilename
        {
            get
            {
                var p = m_params->bad_pixels;
                return (p != null) ? new string(p) : null;
            }
            set
            {
                var p = m_params;
                NativeMethods.free(p->bad_pixels);
                p->bad_pixels = NativeMethods.StringToChar(value);
                GC.KeepAlive(this);
            }
        }
        /// <summary>
        /// Filename of dark frame
        /// </summary>
        public unsafe string DarkFrameFilename
        {
            get
            {
                var p = m_params->dark_frame;
                return (p != null) ? new string(p) : null;
            }
            set
            {
                var p = m_params;
                NativeMethods.free(p->dark_frame);
                p->dark_frame = NativeMethods.StringToChar(value);
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Bits per pixel
        /// 8 = 8-bit jpeg, tiff
        /// 16 = 16-bit ppm, tiff, pgm
        /// </summary>
        public unsafe int OutputBitsPerPixel
        {
            get
            {
                return m_params->output_bps;
            }
            set
            {
                m_params->output_bps = value;
            }
        }

        /// <summary>
        /// Output image format
        /// </summary>
        public unsafe OutputFormat OutputFormat
        {
            get
            {
                return (OutputFormat)m_params->output_tiff;
            }
            set
            {
                m_params->output_tiff = (int)value;
            }
        }

        /// <summary>
        /// Primary flip force
        /// </summary>
        public unsafe Flip? UserFlip
        {
            get
            {
                var p = m_params;
                var r = p->user_flip;
                // -1 means no forced flip and maps to null. Any other value is cast to Flip
                // without range checking.
                var res = (r != NoOverride) ? (Flip?)r : null;
                GC.KeepAlive(this);
                return res;
            }
            set
            {
                m_params->user_flip = value != null ? (int)value : NoOverride;
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Interpolation quality
        /// </summary>
        public unsafe Interpolation? UserQuality
        {
            get
            {
                var p = m_params;
                var r = p->user_qual;
                var res = (r != NoOverride) ? (Interpolation?)r : null;
                GC.KeepAlive(this);
                return res;
            }
            set
            {
                m_params->user_qual = value != null ? (int)value : NoOverride;
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Black level
        /// </summary>
        public unsafe int? UserBlackLevel
        {
            get
            {
                var p = m_params;
                var r = p->user_black;
                var res = (r != NoOverride) ? (int?)r : null;
                GC.KeepAlive(this);
                return res;
            }
            set
            {
                m_params->user_black = value != null ? value.Value : NoOverride;
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// RGB channels black level
        /// </summary>
        public unsafe Pixel4<int>? UserBlackCorrection
        {
            get
            {
                var p = m_params;
                var r = p->user_cblack0;
                // The override counts as set if any single channel is above -1000000. In that case
                // all four are returned, so unset channels appear as their raw values, such as
                // -1000001.
                var res = (r > -1000000 || p->user_cblack1 > -1000000 || p->user_cblack2 > -1000000 || p->user_cblack3 > -1000000) ?
                    (Pixel4<int>?)new Pixel4<int>(r, p->user_cblack1, p->user_cblack2, p->user_cblack3) : null;
                GC.KeepAlive(this);
                return res;
            }
            set
            {
                if (value != null)
                {
                    m_params->user_cblack0 = value.Value.R;
                    m_params->user_cblack1 = value.Value.G1;
                    m_params->user_cblack2 = value.Value.B;
                    m_params->user_cblack3 = value.Value.G2;
                }
                else
                {
                    // -1000001 sits below the -1000000 threshold the getter uses, so clearing all
                    // four reads back as null. Assigning four values of -1000000 or less also
                    // reads back as null.
                    m_params->user_cblack0 = -1000001;
                    m_params->user_cblack1 = -1000001;
                    m_params->user_cblack2 = -1000001;
                    m_params->user_cblack3 = -1000001;
                }
            }
        }

        /// <summary>
        /// Saturation (camera specific!)
        /// </summary>
        public unsafe int? UserSaturation
        {
            get
            {
                var p = m_params;
                var r = p->user_sat;
                var res = (r != NoOverride) ? (int?)r : null;
                GC.KeepAlive(this);
                return res;
            }
            set
            {
                m_params->user_sat = value != null ? value.Value : NoOverride;
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Wavelet denoising passes (0 to disable)
        /// </summary>
        public unsafe int MedianPasses
        {
            get
            {
                return m_params->med_passes;
            }
            set
            {
                m_params->med_passes = value;
            }
        }

        /// <summary>
        /// Disable automatic brightness adjustment
        /// </summary>
        public unsafe bool NoAutoBrightness
        {
            get
            {
                return m_params->no_auto_bright != 0;
            }
            set
            {
                m_params->no_auto_bright = value ? 1 : 0;
            }
        }

        /// <summary>
        /// Raw data perentile threshold for automatic brightness adjustment,
        /// 0..1, 0 = use default
        /// </summary>
        public unsafe float AutoBrightnessThreshold
        {
            get
            {
                return m_params->auto_bright_thr;
            }
            set
            {
                m_params->auto_bright_thr = value;
            }
        }

        /// <summary>
        /// Independently adjust RGB channels maximum values to avoid
        /// <i>magenta</i> highlights (only when auto_bright_thr is set).
        /// +1.0 will always adjust to equalize, 0<...<1.0 will adjust only
        /// if some clipping occur, 0 will use default (equal to
        /// auto_bright_thr).
        /// </summary>
        public unsafe float AdjustMaximumThreshold
        {
            get
            {
                return m_params->adjust_maximum_thr;
            }
            set
            {
                m_params->adjust_maximum_thr = value;
            }
        }

        /// <summary>
        /// Enables fuji_rotate
        /// </summary>
        public unsafe bool UseFujiRotate
        {
            get
            {
                return m_params->use_fuji_rotate != 0;
            }
            set
            {
                m_params->use_fuji_rotate = value ? 1 : 0;
            }
        }

        /// <summary>
        /// To enable GREEN_MATCHING:
        /// option FORUSE_GREEN_MATCHING or DCBI_GREEN_MATCHING
        /// </summary>
        public unsafe bool GreenMatching
        {
            get
            {
                return m_params->green_matching != 0;
            }
            set
            {
                m_params->green_matching = value ? 1 : 0;
            }
        }

        /// <summary>
        /// DCB interpolation iterations
        /// </summary>
        public unsafe int DcbIterations
        {
            get
            {
                return m_params->dcb_iterations;
            }
            set
            {
                m_params->dcb_iterations = value;
            }
        }

        /// <summary>
        /// DCB interpolation enhanced interpolation
        /// </summary>
        public unsafe bool DcbEnhance
        {
            get
            {
                return m_params->dcb_enhance_fl != 0;
            }
            set
            {
                m_params->dcb_enhance_fl = value ? 1 : 0;
            }
        }

        /// <summary>
        /// FBDD noise reduction
        /// </summary>
        public unsafe int FbddNoiseReduction
        {
            get
            {
                return m_params->fbdd_noiserd;
            }
            set
            {
                m_params->fbdd_noiserd = value;
            }
        }

        /// <summary>
        /// Applies exp_shift in DCRAW (close to correct_exposure call)
        /// </summary>
        public unsafe bool CorrectExposure
        {
            get
            {
                return m_params->exp_correc != 0;
            }
            set
            {
                m_params->exp_correc = value ? 1 : 0;
            }
        }

        /// <summary>
        /// If <see cref="CorrectExposure"/> set, controls the exposure correction
        /// value (-exposure="value" command-line option in DCRAW)
        /// 0.25=2-stop darker, 2.0=2-stop lighter
        /// </summary>
        public unsafe float ExposureShift
        {
            get
            {
                return m_params->exp_shift;
            }
            set
            {
                m_params->exp_shift = value;
            }
        }

        /// <summary>
        /// If <see cref="CorrectExposure"/> set, controls preserve highlights
        /// option in the correct_exposure
        /// 0.0 = no highlights preservation, 1.0 = full highlights preservation
        /// (corresponds to -H 0|1|2 command-line options in DCRAW)
        /// </summary>
        public unsafe float ExposurePreserveHighlights
        {
            get
            {
                return m_params->exp_preser;
            }
            set
            {
                m_params->exp_preser = value;
            }
        }

        /// <summary>
        /// Do not use <see cref="LibRawProcessor.scale_colors"/>
        /// (to prevent exp_correct scaling?)
        /// </summary>
        public unsafe bool NoAutoScale
        {
            get
            {
                return m_params->no_auto_scale != 0;
            }
            set
            {
                m_params->no_auto_scale = value ? 1 : 0;
            }
        }

        /// <summary>
        /// Disable interpolation, return decoded individual RAW pixels (if possible)
        /// </summary>
        public unsafe bool NoInterpolation
        {
            get
            {
                return m_params->no_interpolation != 0;
            }
            set
            {
                m_params->no_interpolation = value ? 1 : 0;
            }
        }

        internal unsafe OutputParameters(libraw_output_params_t* @params)
        {
            m_params = @params;
        }
    }

    /// <summary>
    /// Decoding-related parameters
    /// </summary>
    public class RawParameters
    {
        private unsafe libraw_raw_unpack_params_t* m_params;

        /// <summary>
        /// Use RawSpeed library to decode supported cameras
        /// </summary>
        public unsafe bool UseRawSpeed
        {
            get
            {
                return m_params->use_rawspeed != 0;
            }
            set
            {
                m_params->use_rawspeed = value ? 1 : 0;
            }
        }

        /// <summary>
        /// DNG processing mode
        /// </summary>
        public unsafe DngProcessing DngProcessing
        {
            get
            {
                return (DngProcessing)m_params->use_dngsdk;
            }
            set
            {
                m_params->use_dngsdk = (int)value;
            }
        }

        /// <summary>
        /// Bitwise OR combination of LibRawProcessingOptions flags values.
        /// </summary>
        public unsafe ProcessingOptions Options
        {
            get
            {
                return (ProcessingOptions)m_params->options;
            }
            set
            {
                m_params->options = (uint)value;
            }
        }

        /// <summary>
        /// Bitwise OR combination of LibRawProcessingSpecials flags values.
        /// </summary>
        public unsafe ProcessingSpecials Specials
        {
            get
            {
                return (ProcessingSpecials)m_params->specials;
            }
            set
            {
                m_params->specials = (uint)value;
            }
        }

        /// <summary>
        /// Selects which of the stacked images to unpack
        /// </summary>
        public unsafe int ShotSelect
        {
            get
            {
                return m_params->shot_select;
            }
            set
            {
                m_params->shot_select = value;
            }
        }

        /// <summary>
        /// Abort processing if need to allocate more than max_raw_memory_mb MB
        /// </summary>
        public unsafe uint MaxRawMemoryMB
        {
            get
            {
                // The native field is a signed int. In an unchecked context 3,000,000,000 is
                // stored as -1,294,967,296 and reads back here as 3,000,000,000 again.
                return (uint)m_params->max_raw_memory_mb;
            }
            set
            {
                // Values above int.MaxValue wrap to negative in the native field. Native code that
                // reads it as a signed int sees a negative limit.
                m_params->max_raw_memory_mb = (int)value;
            }
        }

        /// <summary>
        /// Decoder posterization threshold
        /// </summary>
        public unsafe int SonyArw2PosterizationThreshold
        {
            get
            {
                return m_params->sony_arw2_posterization_thr;
            }
            set
            {
                m_params->sony_arw2_posterization_thr = value;
            }
        }

        /// <summary>
        /// Gamma setting for Nikon NEF (used for scanners)
        /// </summary>
        public unsafe float CoolscanNefGamma
        {
            get
            {
                return m_params->coolscan_nef_gamma;
            }
            set
            {
                m_params->coolscan_nef_gamma = value;
            }
        }

        /// <summary>
        /// Order for multishot composition (read-only)
        /// </summary>
        public unsafe string Pentax4shotOrder
        {
            // Read-only here, with no setter exposed for the composition order.
            get
            {
                var res = NativeMethods.CharToString(m_params->p4shot_order, 5);
                GC.KeepAlive(this);
                return res;
            }
        }

        internal unsafe RawParameters(libraw_raw_unpack_params_t* @params)
        {
            m_params = @params;
        }
    }

    /// <summary>
    /// Shooting setup
    /// </summary>
    public class ShootingInfo
    {
        /// <summary>
        /// Read-only view over native shooting data. The mode values are returned as raw shorts and
        /// are not mapped to enums.
        /// </summary>
        private unsafe libraw_shootinginfo_t* m_info;

        /// <summary>
        /// Drive Mode setting
        /// </summary>
        public unsafe short DriveMode
        {
            get
            {
                return m_info->DriveMode;
            }
        }

        /// <summary>
        /// Focus Mode setting
        /// </summary>
        public unsafe short FocusMode
        {
            get
            {
                return m_info->FocusMode;
            }
        }

        /// <summary>
        /// Metering Mode setting
        /// </summary>
        public unsafe short MeteringMode
        {
            get
            {
                return m_info->MeteringMode;
            }
        }

        /// <summary>
        /// AF point selected
        /// </summary>
        public unsafe short AFPoint
        {
            get
            {
                return m_info->AFPoint;
            }
        }

        /// <summary>
        /// Exposure Mode setting
        /// </summary>
        public unsafe short ExposureMode
        {
            get
            {
                return m_info->ExposureMode;
            }
        }

        /// <summary>
        /// Exposure Program setting
        /// </summary>
        public unsafe short ExposureProgram
        {
            get
            {
                return m_info->ExposureProgram;
            }
        }

        /// <summary>
        /// Image stabilization setting
        /// </summary>
        public unsafe short ImageStabilization
        {
            get
            {
                return m_info->ImageStabilization;
            }
        }

        /// <summary>
        /// Camera body serial number
        /// </summary>
        public unsafe string BodySerial
        {
            get
            {
                // 64 is the length passed for the fixed-size native serial buffers.
                var res = NativeMethods.CharToString(m_info->BodySerial, 64);
                GC.KeepAlive(this);
                return res;
            }
        }

        /// <summary>
        /// Internal camera body serial number
        /// </summary>
        public unsafe string InternalBodySerial
        {
            get
            {
                var res = NativeMethods.CharToString(m_info->InternalBodySerial, 64);
                GC.KeepAlive(this);
                return res;
            }
        }

        internal unsafe ShootingInfo(libraw_shootinginfo_t* info)
        {
            m_info = info;
        }
    }

    /// <summary>
    /// DCRaw LibRaw decoder information
    /// </summary>
    public class DecoderInfo
    {
        private string _name;
        private DecoderFlags _flags;

        /// <summary>
        /// Decoder public name
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
        }

        /// <summary>
        /// Decoder flags
        /// </summary>
        public DecoderFlags Flags
        {
            get
            {
                return _flags;
            }
        }

        /// <summary>
        /// Unlike the other wrappers, this copies the name and flags at construction and keeps no
        /// pointer, so later changes to the native struct aren't reflected.
        /// </summary>
        internal unsafe DecoderInfo(libraw_decoder_info_t* info)
        {
            // The native name must be zero-terminated, because new string(sbyte*) reads up to the
            // first zero byte.
            _name = new string(info->decoder_name);
            _flags = (DecoderFlags)info->decoder_flags;
        }
    }

    /// <summary>
    /// Event <see cref="EventArgs"/> class
    /// </summary>
    public class LibRawProgressEventArgs : EventArgs
    {
        private bool _cancel;

        private int _iteration;
        private int _expected;

        private Progress _stage;

        /// <summary>
        /// Constructed with the stage and counters fixed. Only Cancel can change afterwards.
        /// </summary>
        public LibRawProgressEventArgs(Progress stage, int iteration, int expected)
        {
            _stage = stage;
            _iteration = iteration;
            _expected = expected;
        }

        /// <summary>
        /// Sets to true if an action is to be canceled at this point of processing.
        /// False by default.
        /// </summary>
        public bool Cancel
        {
            get
            {
                return _cancel;
            }
            set
            {
                _cancel = value;
            }
        }

        /// <summary>
        /// Current number of iterations of a stage
        /// </summary>
        public int Iteration
        {
            get
            {
                return _iteration;
            }
        }

        /// <summary>
        /// Expected number of iterations of a stage
        /// </summary>
        public int Expected
        {
            get
            {
                return _expected;
            }
        }

        /// <summary>
        /// Current processing percentage, as a number 0..1
        /// </summary>
        public double Percent
        {
            get
            {
                // The 1.0 factor forces floating-point division. Integer division would give 0
                // until the final iteration. Iteration is zero-based: for 0 of 4 the result is
                // 0.25 and for 3 of 4 it is 1.0. An Expected of 0 gives infinity, or NaN when
                // Iteration is -1.
                return 1.0 * (_iteration + 1) / _expected;
            }
        }

        /// <summary>
        /// Current processing stage
        /// </summary>
        public Progress Stage
        {
            get
            {
                return _stage;
            }
        }

        public unsafe string Description
        {
            get
            {
                // The managed Progress value is cast straight to the native enum, so the two must
                // keep identical numeric values. The returned text is copied into a new managed
                // string.
                return new string(NativeMethods.ProgressToString((LibRaw_progress)_stage));
            }
        }
    }
}
