// Stand-in for the native LibRaw 0.21 library that GalsaFen.LibRawWrapper binds as "libraw".
// It is not LibRaw: LibRaw 0.21 can't be had on these machines, so it hands every call to
// Debian's LibRaw 0.20 (libraw-dev) through its C++ class LibRaw, and keeps for each handle a
// block laid out as LibRaw 0.21's libraw_data_t on Windows x64 (long is 4 bytes), which the
// wrapper reads in place. Before each call the block's params and rawparams go to the engine;
// after it the engine's state comes back into the block. What 0.20 lacks (rawparams, the
// thumbnail list, unpack_thumb_ex, adjust_to_raw_inset_crop) is done here from what it has.
//
// Build: g++ -shared -fPIC -fvisibility=hidden -o libraw.so libraw.cpp -lraw_r

// The engine's header declares its C API under the names exported here, for its own handle.
#define libraw_init engine_init
#define libraw_open_file engine_open_file
#define libraw_open_buffer engine_open_buffer
#define libraw_unpack engine_unpack
#define libraw_unpack_thumb engine_unpack_thumb
#define libraw_subtract_black engine_subtract_black
#define libraw_adjust_sizes_info_only engine_adjust_sizes_info_only
#define libraw_dcraw_process engine_dcraw_process
#define libraw_dcraw_make_mem_image engine_dcraw_make_mem_image
#define libraw_get_decoder_info engine_get_decoder_info
#define libraw_recycle engine_recycle
#define libraw_recycle_datastream engine_recycle_datastream
#define libraw_close engine_close
#define libraw_set_progress_handler engine_set_progress_handler
#include <libraw/libraw.h>
#undef libraw_init
#undef libraw_open_file
#undef libraw_open_buffer
#undef libraw_unpack
#undef libraw_unpack_thumb
#undef libraw_subtract_black
#undef libraw_adjust_sizes_info_only
#undef libraw_dcraw_process
#undef libraw_dcraw_make_mem_image
#undef libraw_get_decoder_info
#undef libraw_recycle
#undef libraw_recycle_datastream
#undef libraw_close
#undef libraw_set_progress_handler

#include <cerrno>
#include <dlfcn.h>
#include <cstddef>
#include <cstdint>
#include <cstring>
#include <new>

namespace v21
{
struct inset_crop
{
    uint16_t cleft, ctop, cwidth, cheight;
};

struct image_sizes
{
    uint16_t raw_height, raw_width, height, width, top_margin, left_margin, iheight, iwidth;
    uint32_t raw_pitch;
    double pixel_aspect;
    int32_t flip;
    int32_t mask[8][4];
    uint16_t raw_aspect;
    inset_crop raw_inset_crops[2];
};

struct output_params
{
    uint32_t greybox[4], cropbox[4];
    double aber[4], gamm[6];
    float user_mul[4], bright, threshold;
    int32_t half_size, four_color_rgb, highlight, use_auto_wb, use_camera_wb, use_camera_matrix,
        output_color;
    char *output_profile, *camera_profile, *bad_pixels, *dark_frame;
    int32_t output_bps, output_tiff, output_flags, user_flip, user_qual, user_black,
        user_cblack[4], user_sat, med_passes;
    float auto_bright_thr, adjust_maximum_thr;
    int32_t no_auto_bright, use_fuji_rotate, green_matching, dcb_iterations, dcb_enhance_fl,
        fbdd_noiserd, exp_correc;
    float exp_shift, exp_preser;
    int32_t no_auto_scale, no_interpolation;
};

struct raw_unpack_params
{
    int32_t use_rawspeed, use_dngsdk;
    uint32_t options, shot_select, specials, max_raw_memory_mb;
    int32_t sony_arw2_posterization_thr;
    float coolscan_nef_gamma;
    char p4shot_order[5];
    char **custom_camera_strings;
};

struct colordata
{
    uint16_t curve[0x10000];
    uint32_t cblack[LIBRAW_CBLACK_SIZE];
    uint32_t black, data_maximum, maximum;
    int32_t linear_max[4];
    float fmaximum, fnorm;
    uint16_t white[8][8];
    float cam_mul[4], pre_mul[4], cmatrix[3][4], ccm[3][4], rgb_cam[3][4], cam_xyz[4][3];
    ph1_t phase_one_data;
    float flash_used, canon_ev;
    char model2[64], UniqueCameraModel[64], LocalizedCameraModel[64], ImageUniqueID[64],
        RawDataUniqueID[17], OriginalRawFileName[64];
    void *profile;
    uint32_t profile_length;
    uint32_t black_stat[8];
    libraw_dng_color_t dng_color[2];
    char dng_levels[32928];
    int32_t WB_Coeffs[256][4];
    float WBCT_Coeffs[64][5];
    int32_t as_shot_wb_applied;
    libraw_P1_color_t P1_color[2];
    uint32_t raw_bps;
    int32_t ExifColorSpace;
};

struct thumbnail_item
{
    int32_t tformat;
    uint16_t twidth, theight, tflip;
    uint32_t tlength, tmisc;
    int64_t toffset;
};

struct thumbnail_list
{
    int32_t thumbcount;
    thumbnail_item thumblist[8];
};

struct raw_data
{
    void *raw_alloc, *raw_image, *color4_image, *color3_image, *float_image, *float3_image,
        *float4_image;
    char rest[187744 - 7 * sizeof(void *)];
};

struct data_t
{
    void *image;
    image_sizes sizes;
    libraw_iparams_t idata;
    unsigned char lens[1296];
    unsigned char makernotes[2952];
    libraw_shootinginfo_t shootinginfo;
    output_params params;
    raw_unpack_params rawparams;
    uint32_t progress_flags, process_warnings;
    colordata color;
    libraw_imgother_t other;
    libraw_thumbnail_t thumbnail;
    thumbnail_list thumbs_list;
    raw_data rawdata;
    void *parent_class;
};

static_assert(offsetof(data_t, sizes) == 8 && sizeof(image_sizes) == 184, "sizes");
static_assert(offsetof(data_t, idata) == 192 && sizeof(libraw_iparams_t) == 440, "idata");
static_assert(offsetof(data_t, shootinginfo) == 4880, "shootinginfo");
static_assert(offsetof(data_t, params) == 5024 && sizeof(output_params) == 304, "params");
static_assert(offsetof(data_t, rawparams) == 5328 && sizeof(raw_unpack_params) == 48, "rawparams");
static_assert(offsetof(data_t, progress_flags) == 5376, "progress_flags");
static_assert(offsetof(data_t, color) == 5384 && sizeof(colordata) == 187032, "color");
static_assert(offsetof(colordata, profile) == 148264 && offsetof(colordata, WB_Coeffs) == 181572, "color");
static_assert(offsetof(data_t, other) == 192416 && sizeof(libraw_imgother_t) == 800, "other");
static_assert(offsetof(data_t, thumbnail) == 193216 && sizeof(libraw_thumbnail_t) == 24, "thumbnail");
static_assert(offsetof(data_t, thumbs_list) == 193240 && sizeof(thumbnail_list) == 264, "thumbs_list");
static_assert(offsetof(data_t, rawdata) == 193504 && sizeof(data_t) == 381256, "rawdata");
}

namespace
{
struct Handle
{
    explicit Handle(unsigned flags) : data(), engine(flags) { data.parent_class = this; }
    v21::data_t data;
    LibRaw engine;
};

// 0.20's processing options that 0.21 keeps apart as rawparams.specials: the Sony ARW2 and
// DP2 Quattro flags and the sRAW ones.
const unsigned specials_mask = 0x33F;

#define COPY(to, from) \
    static_assert(sizeof(to) == sizeof(from), #to); \
    std::memcpy(&(to), &(from), sizeof(to))

#define SIZES(X) X(raw_height) X(raw_width) X(height) X(width) X(top_margin) X(left_margin) \
    X(iheight) X(iwidth) X(raw_pitch) X(pixel_aspect) X(flip) X(mask)
#define PARAMS(X) X(greybox) X(cropbox) X(aber) X(gamm) X(user_mul) X(bright) X(threshold) \
    X(half_size) X(four_color_rgb) X(highlight) X(use_auto_wb) X(use_camera_wb) \
    X(use_camera_matrix) X(output_color) X(output_profile) X(camera_profile) X(bad_pixels) \
    X(dark_frame) X(output_bps) X(output_tiff) X(user_flip) X(user_qual) X(user_black) \
    X(user_cblack) X(user_sat) X(med_passes) X(auto_bright_thr) X(adjust_maximum_thr) \
    X(no_auto_bright) X(use_fuji_rotate) X(green_matching) X(dcb_iterations) \
    X(dcb_enhance_fl) X(fbdd_noiserd) X(exp_correc) X(exp_shift) X(exp_preser) \
    X(no_auto_scale) X(no_interpolation)
#define RAWPARAMS(X) X(use_rawspeed) X(use_dngsdk) X(shot_select) X(max_raw_memory_mb) \
    X(sony_arw2_posterization_thr) X(coolscan_nef_gamma) X(p4shot_order) X(custom_camera_strings)
#define COLOR(X) X(curve) X(cblack) X(black) X(data_maximum) X(maximum) X(fmaximum) X(fnorm) \
    X(white) X(cam_mul) X(pre_mul) X(cmatrix) X(ccm) X(rgb_cam) X(cam_xyz) X(phase_one_data) \
    X(flash_used) X(canon_ev) X(model2) X(UniqueCameraModel) X(LocalizedCameraModel) \
    X(ImageUniqueID) X(RawDataUniqueID) X(OriginalRawFileName) X(profile) X(profile_length) \
    X(black_stat) X(dng_color) X(WB_Coeffs) X(WBCT_Coeffs) X(as_shot_wb_applied) X(P1_color) \
    X(raw_bps) X(ExifColorSpace)
#define RAWDATA(X) X(raw_alloc) X(raw_image) X(color4_image) X(color3_image) X(float_image) \
    X(float3_image) X(float4_image)

// What the wrapper set in the block goes to the engine.
void to_engine(Handle &h)
{
    libraw_output_params_t &e = h.engine.imgdata.params;
    const v21::output_params &b = h.data.params;
    const v21::raw_unpack_params &r = h.data.rawparams;
#define TO_PARAMS(f) COPY(e.f, b.f);
#define TO_RAWPARAMS(f) COPY(e.f, r.f);
    PARAMS(TO_PARAMS)
    RAWPARAMS(TO_RAWPARAMS)
    e.raw_processing_options = r.options | (r.specials & specials_mask);
}

// The engine's state comes back into the block.
void from_engine(Handle &h)
{
    libraw_data_t &e = h.engine.imgdata;
    v21::data_t &b = h.data;
    libraw_internal_data_t &internal = *h.engine.get_internal_data_pointer();
#define FROM_SIZES(f) COPY(b.sizes.f, e.sizes.f);
#define FROM_PARAMS(f) COPY(b.params.f, e.params.f);
#define FROM_RAWPARAMS(f) COPY(b.rawparams.f, e.params.f);
#define FROM_COLOR(f) COPY(b.color.f, e.color.f);
#define FROM_RAWDATA(f) b.rawdata.f = e.rawdata.f;
    b.image = e.image;
    SIZES(FROM_SIZES)
    const libraw_raw_inset_crop_t &crop = e.sizes.raw_inset_crop;
    b.sizes.raw_aspect = crop.aspect;
    b.sizes.raw_inset_crops[0] = {crop.cleft, crop.ctop, crop.cwidth, crop.cheight};
    b.sizes.raw_inset_crops[1] = {};
    b.idata = e.idata;
    std::memcpy(b.lens, &e.lens, offsetof(libraw_lensinfo_t, FocalLengthIn35mmFormat) + sizeof(ushort));
    b.shootinginfo = e.shootinginfo;
    PARAMS(FROM_PARAMS)
    RAWPARAMS(FROM_RAWPARAMS)
    b.rawparams.options = e.params.raw_processing_options & ~specials_mask;
    b.rawparams.specials = e.params.raw_processing_options & specials_mask;
    b.progress_flags = e.progress_flags;
    b.process_warnings = e.process_warnings;
    COLOR(FROM_COLOR)
    for (int c = 0; c < 4; c++)
        b.color.linear_max[c] = (int32_t)e.color.linear_max[c];
    b.other = e.other;
    b.thumbnail = e.thumbnail;
    // 0.20 knows one thumbnail: the list holds it, with the image's orientation.
    b.thumbs_list = {};
    if (e.thumbnail.tlength > 0 || internal.internal_data.toffset > 0)
    {
        v21::thumbnail_item &item = b.thumbs_list.thumblist[0];
        item.tformat = e.thumbnail.tformat;
        item.twidth = e.thumbnail.twidth;
        item.theight = e.thumbnail.theight;
        item.tflip = (uint16_t)e.sizes.flip;
        item.tlength = e.thumbnail.tlength;
        item.tmisc = internal.unpacker_data.thumb_misc;
        item.toffset = internal.internal_data.toffset;
        b.thumbs_list.thumbcount = 1;
    }
    RAWDATA(FROM_RAWDATA)
}

Handle *handle(v21::data_t *data)
{
    return static_cast<Handle *>(data->parent_class);
}

// Runs one engine call between the two copies; a missing handle is EINVAL, as in LibRaw's C API.
template <typename Call> int run(v21::data_t *data, Call call)
{
    if (!data)
        return EINVAL;
    Handle &h = *handle(data);
    to_engine(h);
    int result = call(h.engine);
    from_engine(h);
    return result;
}
}

#define EXPORT extern "C" __attribute__((visibility("default")))

EXPORT v21::data_t *libraw_init(unsigned flags)
{
    Handle *h = new (std::nothrow) Handle(flags);
    if (!h)
        return nullptr;
    from_engine(*h);
    return &h->data;
}

EXPORT int libraw_open_file(v21::data_t *data, const char *file)
{
    return run(data, [=](LibRaw &e) { return e.open_file(file); });
}

EXPORT int libraw_open_buffer(v21::data_t *data, void *buffer, size_t size)
{
    return run(data, [=](LibRaw &e) { return e.open_buffer(buffer, size); });
}

EXPORT int libraw_unpack(v21::data_t *data)
{
    return run(data, [](LibRaw &e) { return e.unpack(); });
}

EXPORT int libraw_unpack_thumb(v21::data_t *data)
{
    return run(data, [](LibRaw &e) { return e.unpack_thumb(); });
}

// Thumbnail 0 is the one that 0.20 knows; any other index is a nonexistent one.
EXPORT int libraw_unpack_thumb_ex(v21::data_t *data, int index)
{
    if (data && index != 0)
        return LIBRAW_REQUEST_FOR_NONEXISTENT_IMAGE;
    return libraw_unpack_thumb(data);
}

EXPORT int libraw_subtract_black(v21::data_t *data)
{
    return run(data, [](LibRaw &e) { return e.subtract_black(); });
}

EXPORT int libraw_error_count(v21::data_t *data)
{
    return run(data, [](LibRaw &e) { return e.error_count(); });
}

EXPORT int libraw_is_floating_point(v21::data_t *data)
{
    return run(data, [](LibRaw &e) { return e.is_floating_point(); });
}

EXPORT int libraw_have_fpdata(v21::data_t *data)
{
    return run(data, [](LibRaw &e) { return e.have_fpdata(); });
}

EXPORT void libraw_convertFloatToInt(v21::data_t *data, float dmin, float dmax, float dtarget)
{
    run(data, [=](LibRaw &e) { e.convertFloatToInt(dmin, dmax, dtarget); return 0; });
}

EXPORT int libraw_is_sraw(v21::data_t *data)
{
    return run(data, [](LibRaw &e) { return e.is_sraw(); });
}

EXPORT int libraw_is_nikon_sraw(v21::data_t *data)
{
    return run(data, [](LibRaw &e) { return e.is_nikon_sraw(); });
}

EXPORT int libraw_sraw_midpoint(v21::data_t *data)
{
    return run(data, [](LibRaw &e) { return e.sraw_midpoint(); });
}

EXPORT void libraw_set_dng_host(v21::data_t *data, void *host)
{
    run(data, [=](LibRaw &e) { e.set_dng_host(host); return 0; });
}

EXPORT int libraw_set_rawspeed_camerafile(v21::data_t *data, char *file)
{
    return run(data, [=](LibRaw &e) { return e.set_rawspeed_camerafile(file); });
}

// Crops the sizes to the inset crop that the mask names, where that crop lies in the raw frame and
// keeps at least maxcrop of the visible width and height; answers its index, or -1. 0.20 knows
// only crop 0.
EXPORT int libraw_adjust_to_raw_inset_crop(v21::data_t *data, unsigned mask, float maxcrop)
{
    return run(data, [=](LibRaw &e) {
        libraw_image_sizes_t &s = e.imgdata.sizes;
        const libraw_raw_inset_crop_t &c = s.raw_inset_crop;
        if (!(mask & 1) || !c.cwidth || !c.cheight || c.cleft + c.cwidth > s.raw_width || c.ctop + c.cheight > s.raw_height ||
            c.cwidth < s.width * maxcrop || c.cheight < s.height * maxcrop)
            return -1;
        s.left_margin = c.cleft;
        s.top_margin = c.ctop;
        s.width = c.cwidth;
        s.height = c.cheight;
        return 0;
    });
}

EXPORT int libraw_adjust_sizes_info_only(v21::data_t *data)
{
    return run(data, [](LibRaw &e) { return e.adjust_sizes_info_only(); });
}

EXPORT int libraw_dcraw_process(v21::data_t *data)
{
    return run(data, [](LibRaw &e) { return e.dcraw_process(); });
}

EXPORT libraw_processed_image_t *libraw_dcraw_make_mem_image(v21::data_t *data, int *error)
{
    libraw_processed_image_t *image = nullptr;
    int result = run(data, [&](LibRaw &e) {
        int code = 0;
        image = e.dcraw_make_mem_image(&code);
        return code;
    });
    if (error)
        *error = result;
    return image;
}

EXPORT void libraw_dcraw_clear_mem(libraw_processed_image_t *image)
{
    LibRaw::dcraw_clear_mem(image);
}

EXPORT int libraw_copy_mem_image(v21::data_t *data, void *scan0, int stride, int bgr)
{
    return run(data, [=](LibRaw &e) { return e.copy_mem_image(scan0, stride, bgr); });
}

EXPORT int libraw_get_decoder_info(v21::data_t *data, libraw_decoder_info_t *info)
{
    return run(data, [=](LibRaw &e) { return e.get_decoder_info(info); });
}

EXPORT void libraw_recycle(v21::data_t *data)
{
    run(data, [](LibRaw &e) { e.recycle(); return 0; });
}

EXPORT void libraw_recycle_datastream(v21::data_t *data)
{
    run(data, [](LibRaw &e) { e.recycle_datastream(); return 0; });
}

EXPORT void libraw_close(v21::data_t *data)
{
    if (data)
        delete handle(data);
}

// The engine calls back with the same arguments as the wrapper's handler, so it is handed on.
EXPORT void libraw_set_progress_handler(v21::data_t *data, progress_callback callback, void *context)
{
    run(data, [=](LibRaw &e) { e.set_progress_handler(callback, context); return 0; });
}

EXPORT const char *libraw_version()
{
    return LibRaw::version();
}

EXPORT int libraw_versionNumber()
{
    return LibRaw::versionNumber();
}

EXPORT int libraw_cameraCount()
{
    return LibRaw::cameraCount();
}

EXPORT const char **libraw_cameraList()
{
    return LibRaw::cameraList();
}

// The engine's LibRaw::strerror calls its own C function of this name, which would resolve here.
EXPORT const char *libraw_strerror(int error)
{
    static auto engine_strerror = (const char *(*)(int))dlsym(RTLD_NEXT, "libraw_strerror");
    return engine_strerror(error);
}

EXPORT const char *libraw_strprogress(enum LibRaw_progress progress)
{
    return LibRaw::strprogress(progress);
}
