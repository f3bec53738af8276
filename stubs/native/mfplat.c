/* Stand-in for Media Foundation (mfplat.dll/mf.dll) as the webcam code reaches it through the
 * managed stand-in stubs/MediaFoundation: MFCreateAttributes, MFEnumDeviceSources and the COM
 * objects behind them (attributes, device activation, media source, presentation and stream
 * descriptors, media type handler, media types). The media source also answers the DirectShow
 * camera interfaces IAMCameraControl and IAMVideoProcAmp, keeping each control's value and flags.
 * Vtables hold the methods the managed interfaces declare, in their order.
 *
 * The cameras are simulated. Setting VALRIREX_WEBCAMS lists their symbolic links, separated by
 * ';' (empty: no camera); unset, there is one Vision S (VID 03F0, PID 059E). The same list is what
 * the DirectShowLib stand-in sees, through mfstub_device_count and mfstub_device_path. Every
 * control write is printed to stderr. */
#include <pthread.h>
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef int32_t HRESULT;
typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } GUID;

#define S_OK 0
#define E_NOINTERFACE ((HRESULT)0x80004002)
#define E_POINTER ((HRESULT)0x80004003)
#define E_INVALIDARG ((HRESULT)0x80070057)
#define E_PROP_ID_UNSUPPORTED ((HRESULT)0x80070490)
#define MF_E_ATTRIBUTENOTFOUND ((HRESULT)0xC00D36E6)
#define MF_E_INVALIDTYPE ((HRESULT)0xC00D36B4)
#define MF_E_INVALIDINDEX ((HRESULT)0xC00D36BF)
#define MF_E_NO_MORE_TYPES ((HRESULT)0xC00D36B9)

static const GUID IID_IUnknown = {0x00000000, 0x0000, 0x0000, {0xC0, 0, 0, 0, 0, 0, 0, 0x46}};
static const GUID IID_IMFAttributes = {0x2cd2d921, 0xc447, 0x44a7, {0xa1, 0x3c, 0x4a, 0xda, 0xbf, 0xc2, 0x47, 0xe3}};
static const GUID IID_IMFActivate = {0x7fee9e9a, 0x4a89, 0x47a6, {0x89, 0x9c, 0xb6, 0xa5, 0x3a, 0x70, 0xfb, 0x67}};
static const GUID IID_IMFMediaType = {0x44ae0fa8, 0xea31, 0x4109, {0x8d, 0x2e, 0x4c, 0xae, 0x49, 0x97, 0xc5, 0x55}};
static const GUID IID_IMFMediaSource = {0x279a808d, 0xaec7, 0x40c8, {0x9c, 0x6b, 0xa6, 0xb4, 0x92, 0xc7, 0x8a, 0x66}};
static const GUID IID_IMFPresentationDescriptor = {0x03cb2711, 0x24d7, 0x4db6, {0xa1, 0x7f, 0xf3, 0xa7, 0xa4, 0x79, 0xa5, 0x36}};
static const GUID IID_IMFStreamDescriptor = {0x56c03d9c, 0x9dbb, 0x45f5, {0xab, 0x4b, 0xd8, 0x0f, 0x47, 0xc0, 0x59, 0x38}};
static const GUID IID_IMFMediaTypeHandler = {0xe93dcf6c, 0x4b07, 0x4e1e, {0x81, 0x23, 0xaa, 0x16, 0xed, 0x6e, 0xad, 0xf5}};
static const GUID IID_IAMCameraControl = {0xc6e13370, 0x30ac, 0x11d0, {0xa1, 0x8c, 0x00, 0xa0, 0xc9, 0x11, 0x89, 0x56}};
static const GUID IID_IAMVideoProcAmp = {0xc6e13360, 0x30ac, 0x11d0, {0xa1, 0x8c, 0x00, 0xa0, 0xc9, 0x11, 0x89, 0x56}};

static const GUID MF_DEVSOURCE_ATTRIBUTE_SOURCE_TYPE = {0xc60ac5fe, 0x252a, 0x478f, {0xa0, 0xef, 0xbc, 0x8f, 0xa5, 0xf7, 0xca, 0xd3}};
static const GUID MF_DEVSOURCE_ATTRIBUTE_SOURCE_TYPE_VIDCAP_GUID = {0x8ac3587a, 0x4ae7, 0x42d8, {0x99, 0xe0, 0x0a, 0x60, 0x13, 0xee, 0xf9, 0x0f}};
static const GUID MF_DEVSOURCE_ATTRIBUTE_SOURCE_TYPE_VIDCAP_SYMBOLIC_LINK = {0x58f0aad8, 0x22bf, 0x4f8a, {0xbb, 0x3d, 0xd2, 0xc4, 0x97, 0x8c, 0x6e, 0x2f}};
static const GUID MF_DEVSOURCE_ATTRIBUTE_FRIENDLY_NAME = {0x60d0e559, 0x52f8, 0x4fa2, {0xbb, 0xce, 0xac, 0xdb, 0x34, 0xa8, 0xec, 0x01}};
static const GUID MF_MT_FRAME_SIZE = {0x1652c33d, 0xd6b2, 0x4012, {0xb8, 0x34, 0x72, 0x03, 0x08, 0x49, 0xa3, 0x7d}};
static const GUID MF_MT_SUBTYPE = {0xf7e34c9a, 0x42e8, 0x4714, {0xb7, 0x4b, 0xcb, 0x29, 0xd7, 0x2c, 0x35, 0xe5}};
static const GUID MF_MT_FRAME_RATE = {0xc459a2e8, 0x3d2c, 0x4e44, {0xb1, 0x32, 0xfe, 0xe5, 0x15, 0x6c, 0x7b, 0xb0}};

#define FOURCC(a, b, c, d) ((uint32_t)(a) | ((uint32_t)(b) << 8) | ((uint32_t)(c) << 16) | ((uint32_t)(d) << 24))

static int same(const GUID *a, const GUID *b) { return memcmp(a, b, sizeof(GUID)) == 0; }

static GUID video_subtype(uint32_t fourcc)
{
    GUID g = {fourcc, 0x0000, 0x0010, {0x80, 0x00, 0x00, 0xaa, 0x00, 0x38, 0x9b, 0x71}};
    return g;
}

/* ---- simulated cameras ---- */

typedef struct { int supported, min, max, step, def, caps, value, flags; } Control;

#define CAMERA_PROPS 20
#define VIDEO_PROPS 14
#define MAX_CAMERAS 8

typedef struct {
    uint16_t path[260];
    Control camera[CAMERA_PROPS];
    Control video[VIDEO_PROPS];
} Camera;

typedef struct { int width, height, rate_num, rate_den; uint32_t fourcc; } Format;

static const Format formats[] = {
    {1920, 1080, 60, 1, FOURCC('M', 'J', 'P', 'G')},
    {1280, 720, 30, 1, FOURCC('M', 'J', 'P', 'G')},
    {640, 480, 30, 1, FOURCC('Y', 'U', 'Y', '2')},
    {1920, 1080, 30, 1, FOURCC('N', 'V', '1', '2')},
};
#define FORMAT_COUNT ((int)(sizeof(formats) / sizeof(formats[0])))

#define AUTO 1
#define MANUAL 2

static Camera cameras[MAX_CAMERAS];
static int camera_count;
static pthread_once_t cameras_once = PTHREAD_ONCE_INIT;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static void control(Control *c, int min, int max, int step, int def, int caps)
{
    Control v = {1, min, max, step, def, caps, def, (caps & AUTO) ? AUTO : MANUAL};
    *c = v;
}

static void add_camera(const char *link, size_t len)
{
    if (camera_count == MAX_CAMERAS || len == 0)
        return;
    Camera *cam = &cameras[camera_count++];
    size_t i;
    for (i = 0; i < len && i < 259; i++)
        cam->path[i] = (unsigned char)link[i];
    cam->path[i] = 0;
    /* CameraControlProperty: Pan 0, Tilt 1, Zoom 3, Exposure 4, Focus 6, AutoExposurePriority 19 */
    control(&cam->camera[0], -10, 10, 1, 0, MANUAL);
    control(&cam->camera[1], -10, 10, 1, 0, MANUAL);
    control(&cam->camera[3], 100, 400, 1, 100, MANUAL);
    control(&cam->camera[4], -11, -2, 1, -6, AUTO | MANUAL);
    control(&cam->camera[6], 0, 255, 1, 1, AUTO | MANUAL);
    control(&cam->camera[19], 0, 1, 1, 0, MANUAL);
    /* VideoProcAmpProperty: Brightness 0, Contrast 1, Saturation 3, Sharpness 4, WhiteBalance 7,
     * BacklightCompensation 8, Gain 9, PowerLineFrequency 13 */
    control(&cam->video[0], 0, 255, 1, 128, MANUAL);
    control(&cam->video[1], 0, 255, 1, 128, MANUAL);
    control(&cam->video[3], 0, 255, 1, 128, MANUAL);
    control(&cam->video[4], 0, 7, 1, 0, MANUAL);
    control(&cam->video[7], 2800, 6500, 10, 5000, AUTO | MANUAL);
    control(&cam->video[8], 0, 2, 1, 0, MANUAL);
    control(&cam->video[9], 0, 255, 1, 0, MANUAL);
    control(&cam->video[13], 0, 3, 1, 2, MANUAL);
}

static void load_cameras(void)
{
    const char *list = getenv("VALRIREX_WEBCAMS");
    if (!list)
        list = "\\\\?\\usb#vid_03f0&pid_059e&mi_00#6&1a2b3c4d&0&0000#{65e8773d-8f56-11d0-a3b9-00a0c9191770}\\global";
    while (*list) {
        const char *end = strchr(list, ';');
        size_t len = end ? (size_t)(end - list) : strlen(list);
        add_camera(list, len);
        list += len;
        if (*list == ';')
            list++;
    }
}

static int cameras_loaded(void)
{
    pthread_once(&cameras_once, load_cameras);
    return camera_count;
}

int mfstub_device_count(void) { return cameras_loaded(); }

const uint16_t *mfstub_device_path(int index)
{
    if (index < 0 || index >= cameras_loaded())
        return NULL;
    return cameras[index].path;
}

/* ---- attribute stores: IMFAttributes, IMFActivate, IMFMediaType ---- */

enum { ATTR_GUID, ATTR_UINT64, ATTR_STRING };
typedef struct { GUID key; int type; GUID guid; uint64_t u64; uint16_t *str; } Entry;

#define MAX_ENTRIES 8
typedef struct {
    const void *vtbl;
    int ref;
    const GUID *iid; /* the interface beyond IUnknown and IMFAttributes */
    int camera;
    Entry entries[MAX_ENTRIES];
    int count;
} Attributes;

static Entry *find_entry(Attributes *a, const GUID *key)
{
    for (int i = 0; i < a->count; i++)
        if (same(&a->entries[i].key, key))
            return &a->entries[i];
    return NULL;
}

static Entry *new_entry(Attributes *a, const GUID *key, int type)
{
    Entry *e = find_entry(a, key);
    if (!e) {
        if (a->count == MAX_ENTRIES)
            return NULL;
        e = &a->entries[a->count++];
        e->key = *key;
    }
    if (e->type == ATTR_STRING)
        free(e->str);
    e->str = NULL;
    e->type = type;
    return e;
}

static HRESULT attr_query(void *this, const GUID *iid, void **out)
{
    Attributes *a = this;
    if (!out)
        return E_POINTER;
    if (same(iid, &IID_IUnknown) || same(iid, &IID_IMFAttributes) || (a->iid && same(iid, a->iid))) {
        a->ref++;
        *out = a;
        return S_OK;
    }
    *out = NULL;
    return E_NOINTERFACE;
}

static uint32_t attr_addref(void *this) { return ++((Attributes *)this)->ref; }

static uint32_t attr_release(void *this)
{
    Attributes *a = this;
    int ref = --a->ref;
    if (ref == 0) {
        for (int i = 0; i < a->count; i++)
            if (a->entries[i].type == ATTR_STRING)
                free(a->entries[i].str);
        free(a);
    }
    return ref;
}

static HRESULT attr_get_guid(void *this, const GUID *key, GUID *value)
{
    Entry *e = find_entry(this, key);
    if (!e)
        return MF_E_ATTRIBUTENOTFOUND;
    if (e->type != ATTR_GUID)
        return MF_E_INVALIDTYPE;
    *value = e->guid;
    return S_OK;
}

static HRESULT attr_get_uint64(void *this, const GUID *key, uint64_t *value)
{
    Entry *e = find_entry(this, key);
    if (!e)
        return MF_E_ATTRIBUTENOTFOUND;
    if (e->type != ATTR_UINT64)
        return MF_E_INVALIDTYPE;
    *value = e->u64;
    return S_OK;
}

static HRESULT attr_set_guid(void *this, const GUID *key, const GUID *value)
{
    Entry *e = new_entry(this, key, ATTR_GUID);
    if (!e)
        return E_INVALIDARG;
    e->guid = *value;
    return S_OK;
}

static HRESULT attr_get_allocated_string(void *this, const GUID *key, uint16_t **value, uint32_t *length)
{
    Entry *e = find_entry(this, key);
    if (!e)
        return MF_E_ATTRIBUTENOTFOUND;
    if (e->type != ATTR_STRING)
        return MF_E_INVALIDTYPE;
    uint32_t n = 0;
    while (e->str[n])
        n++;
    *value = malloc((n + 1) * sizeof(uint16_t));
    memcpy(*value, e->str, (n + 1) * sizeof(uint16_t));
    *length = n;
    return S_OK;
}

static void set_string(Attributes *a, const GUID *key, const uint16_t *s)
{
    Entry *e = new_entry(a, key, ATTR_STRING);
    uint32_t n = 0;
    while (s[n])
        n++;
    e->str = malloc((n + 1) * sizeof(uint16_t));
    memcpy(e->str, s, (n + 1) * sizeof(uint16_t));
}

static void set_uint64(Attributes *a, const GUID *key, uint64_t v) { new_entry(a, key, ATTR_UINT64)->u64 = v; }

struct AttributesVtbl {
    void *query, *addref, *release, *get_guid, *get_uint64, *set_guid, *get_allocated_string;
};
static const struct AttributesVtbl attributes_vtbl = {
    attr_query, attr_addref, attr_release, attr_get_guid, attr_get_uint64, attr_set_guid, attr_get_allocated_string};

static HRESULT activate_object(void *this, const GUID *iid, void **out);
struct ActivateVtbl {
    struct AttributesVtbl attributes;
    void *activate_object;
};
static const struct ActivateVtbl activate_vtbl = {
    {attr_query, attr_addref, attr_release, attr_get_guid, attr_get_uint64, attr_set_guid, attr_get_allocated_string},
    activate_object};

static Attributes *new_attributes(const void *vtbl, const GUID *iid, int camera)
{
    Attributes *a = calloc(1, sizeof(Attributes));
    a->vtbl = vtbl;
    a->ref = 1;
    a->iid = iid;
    a->camera = camera;
    return a;
}

HRESULT MFCreateAttributes(void **attributes, uint32_t initial_size)
{
    (void)initial_size;
    if (!attributes)
        return E_POINTER;
    *attributes = new_attributes(&attributes_vtbl, NULL, -1);
    return S_OK;
}

/* Lists the cameras when the attributes ask for video capture sources; the array and each
 * object's reference go to the caller. */
HRESULT MFEnumDeviceSources(void *attributes, void ***activates, uint32_t *count)
{
    GUID type;
    if (!attributes || !activates || !count)
        return E_POINTER;
    if (attr_get_guid(attributes, &MF_DEVSOURCE_ATTRIBUTE_SOURCE_TYPE, &type) != S_OK)
        return E_INVALIDARG;
    *count = 0;
    *activates = malloc(sizeof(void *) * (MAX_CAMERAS + 1));
    if (!same(&type, &MF_DEVSOURCE_ATTRIBUTE_SOURCE_TYPE_VIDCAP_GUID))
        return S_OK;
    static const uint16_t name[] = {'V', 'i', 's', 'i', 'o', 'n', ' ', 'S', 0};
    for (int i = 0; i < cameras_loaded(); i++) {
        Attributes *a = new_attributes(&activate_vtbl, &IID_IMFActivate, i);
        attr_set_guid(a, &MF_DEVSOURCE_ATTRIBUTE_SOURCE_TYPE, &type);
        set_string(a, &MF_DEVSOURCE_ATTRIBUTE_SOURCE_TYPE_VIDCAP_SYMBOLIC_LINK, cameras[i].path);
        set_string(a, &MF_DEVSOURCE_ATTRIBUTE_FRIENDLY_NAME, name);
        (*activates)[(*count)++] = a;
    }
    return S_OK;
}

/* ---- descriptors and type handler: one small object per interface ---- */

typedef struct {
    const void *vtbl;
    int ref;
    const GUID *iid;
    int camera;
} Simple;

static HRESULT simple_query(void *this, const GUID *iid, void **out)
{
    Simple *s = this;
    if (!out)
        return E_POINTER;
    if (same(iid, &IID_IUnknown) || same(iid, s->iid)) {
        s->ref++;
        *out = s;
        return S_OK;
    }
    *out = NULL;
    return E_NOINTERFACE;
}

static uint32_t simple_addref(void *this) { return ++((Simple *)this)->ref; }

static uint32_t simple_release(void *this)
{
    Simple *s = this;
    int ref = --s->ref;
    if (ref == 0)
        free(s);
    return ref;
}

static Simple *new_simple(const void *vtbl, const GUID *iid, int camera)
{
    Simple *s = calloc(1, sizeof(Simple));
    s->vtbl = vtbl;
    s->ref = 1;
    s->iid = iid;
    s->camera = camera;
    return s;
}

static HRESULT handler_get_count(void *this, uint32_t *count)
{
    (void)this;
    *count = FORMAT_COUNT;
    return S_OK;
}

static HRESULT handler_get_type(void *this, uint32_t index, void **type)
{
    if (index >= (uint32_t)FORMAT_COUNT) {
        *type = NULL;
        return MF_E_NO_MORE_TYPES;
    }
    const Format *f = &formats[index];
    Attributes *a = new_attributes(&attributes_vtbl, &IID_IMFMediaType, ((Simple *)this)->camera);
    GUID subtype = video_subtype(f->fourcc);
    attr_set_guid(a, &MF_MT_SUBTYPE, &subtype);
    set_uint64(a, &MF_MT_FRAME_SIZE, ((uint64_t)f->width << 32) | (uint32_t)f->height);
    set_uint64(a, &MF_MT_FRAME_RATE, ((uint64_t)f->rate_num << 32) | (uint32_t)f->rate_den);
    *type = a;
    return S_OK;
}

static const struct { void *query, *addref, *release, *get_count, *get_type; } handler_vtbl = {
    simple_query, simple_addref, simple_release, handler_get_count, handler_get_type};

static HRESULT stream_get_handler(void *this, void **handler)
{
    *handler = new_simple(&handler_vtbl, &IID_IMFMediaTypeHandler, ((Simple *)this)->camera);
    return S_OK;
}

static const struct { void *query, *addref, *release, *get_handler; } stream_vtbl = {
    simple_query, simple_addref, simple_release, stream_get_handler};

static HRESULT presentation_get_stream(void *this, uint32_t index, int32_t *selected, void **stream)
{
    if (index != 0) {
        *stream = NULL;
        return MF_E_INVALIDINDEX;
    }
    *selected = 1;
    *stream = new_simple(&stream_vtbl, &IID_IMFStreamDescriptor, ((Simple *)this)->camera);
    return S_OK;
}

static const struct { void *query, *addref, *release, *get_stream; } presentation_vtbl = {
    simple_query, simple_addref, simple_release, presentation_get_stream};

/* ---- the media source: IMFMediaSource, IAMCameraControl and IAMVideoProcAmp ---- */

typedef struct {
    const void *source_vtbl;
    const void *camera_vtbl;
    const void *video_vtbl;
    int ref;
    int camera;
} Source;

#define SOURCE_OF(p, member) ((Source *)((char *)(p) - offsetof(Source, member)))

static HRESULT source_query_base(Source *s, const GUID *iid, void **out)
{
    if (!out)
        return E_POINTER;
    if (same(iid, &IID_IUnknown) || same(iid, &IID_IMFMediaSource))
        *out = &s->source_vtbl;
    else if (same(iid, &IID_IAMCameraControl))
        *out = &s->camera_vtbl;
    else if (same(iid, &IID_IAMVideoProcAmp))
        *out = &s->video_vtbl;
    else {
        *out = NULL;
        return E_NOINTERFACE;
    }
    s->ref++;
    return S_OK;
}

static uint32_t source_release_base(Source *s)
{
    int ref = --s->ref;
    if (ref == 0)
        free(s);
    return ref;
}

static HRESULT source_query(void *this, const GUID *iid, void **out) { return source_query_base(SOURCE_OF(this, source_vtbl), iid, out); }
static uint32_t source_addref(void *this) { return ++SOURCE_OF(this, source_vtbl)->ref; }
static uint32_t source_release(void *this) { return source_release_base(SOURCE_OF(this, source_vtbl)); }

static HRESULT source_create_presentation(void *this, void **descriptor)
{
    *descriptor = new_simple(&presentation_vtbl, &IID_IMFPresentationDescriptor, SOURCE_OF(this, source_vtbl)->camera);
    return S_OK;
}

static const struct { void *query, *addref, *release, *create_presentation; } source_vtbl = {
    source_query, source_addref, source_release, source_create_presentation};

static Control *find_control(Control *table, int size, int32_t property)
{
    if (property < 0 || property >= size || !table[property].supported)
        return NULL;
    return &table[property];
}

static HRESULT control_get_range(Control *c, int32_t *min, int32_t *max, int32_t *step, int32_t *def, int32_t *caps)
{
    if (!c)
        return E_PROP_ID_UNSUPPORTED;
    pthread_mutex_lock(&lock);
    *min = c->min;
    *max = c->max;
    *step = c->step;
    *def = c->def;
    *caps = c->caps;
    pthread_mutex_unlock(&lock);
    return S_OK;
}

/* Auto needs the Auto capability and keeps the value. Manual stores a value within the range; a
 * value outside it is refused, unless the call switches the control from Auto to Manual, which
 * then keeps the value it has. */
static HRESULT control_set(const char *kind, int camera, int32_t property, Control *c, int32_t value, int32_t flags)
{
    HRESULT hr = S_OK;
    int in_range = c && value >= c->min && value <= c->max;
    pthread_mutex_lock(&lock);
    if (!c)
        hr = E_PROP_ID_UNSUPPORTED;
    else if (flags == AUTO && !(c->caps & AUTO))
        hr = E_INVALIDARG;
    else if (flags == MANUAL && !in_range && c->flags == MANUAL)
        hr = E_INVALIDARG;
    else if (flags != AUTO && flags != MANUAL)
        hr = E_INVALIDARG;
    if (hr == S_OK) {
        if (flags == MANUAL && in_range)
            c->value = value;
        c->flags = flags;
    }
    pthread_mutex_unlock(&lock);
    fprintf(stderr, "mfplat: camera %d %s %d set %d flags %d -> 0x%08x\n", camera, kind, property, value, flags, (uint32_t)hr);
    return hr;
}

static HRESULT control_get(Control *c, int32_t *value, int32_t *flags)
{
    if (!c)
        return E_PROP_ID_UNSUPPORTED;
    pthread_mutex_lock(&lock);
    *value = c->value;
    *flags = c->flags;
    pthread_mutex_unlock(&lock);
    return S_OK;
}

static HRESULT camera_query(void *this, const GUID *iid, void **out) { return source_query_base(SOURCE_OF(this, camera_vtbl), iid, out); }
static uint32_t camera_addref(void *this) { return ++SOURCE_OF(this, camera_vtbl)->ref; }
static uint32_t camera_release(void *this) { return source_release_base(SOURCE_OF(this, camera_vtbl)); }
static Camera *camera_of(Source *s) { return &cameras[s->camera]; }

static HRESULT camera_get_range(void *this, int32_t p, int32_t *min, int32_t *max, int32_t *step, int32_t *def, int32_t *caps)
{
    return control_get_range(find_control(camera_of(SOURCE_OF(this, camera_vtbl))->camera, CAMERA_PROPS, p), min, max, step, def, caps);
}

static HRESULT camera_set(void *this, int32_t p, int32_t value, int32_t flags)
{
    Source *s = SOURCE_OF(this, camera_vtbl);
    return control_set("CameraControl", s->camera, p, find_control(camera_of(s)->camera, CAMERA_PROPS, p), value, flags);
}

static HRESULT camera_get(void *this, int32_t p, int32_t *value, int32_t *flags)
{
    return control_get(find_control(camera_of(SOURCE_OF(this, camera_vtbl))->camera, CAMERA_PROPS, p), value, flags);
}

static const struct { void *query, *addref, *release, *get_range, *set, *get; } camera_vtbl = {
    camera_query, camera_addref, camera_release, camera_get_range, camera_set, camera_get};

static HRESULT video_query(void *this, const GUID *iid, void **out) { return source_query_base(SOURCE_OF(this, video_vtbl), iid, out); }
static uint32_t video_addref(void *this) { return ++SOURCE_OF(this, video_vtbl)->ref; }
static uint32_t video_release(void *this) { return source_release_base(SOURCE_OF(this, video_vtbl)); }

static HRESULT video_get_range(void *this, int32_t p, int32_t *min, int32_t *max, int32_t *step, int32_t *def, int32_t *caps)
{
    return control_get_range(find_control(camera_of(SOURCE_OF(this, video_vtbl))->video, VIDEO_PROPS, p), min, max, step, def, caps);
}

static HRESULT video_set(void *this, int32_t p, int32_t value, int32_t flags)
{
    Source *s = SOURCE_OF(this, video_vtbl);
    return control_set("VideoProcAmp", s->camera, p, find_control(camera_of(s)->video, VIDEO_PROPS, p), value, flags);
}

static HRESULT video_get(void *this, int32_t p, int32_t *value, int32_t *flags)
{
    return control_get(find_control(camera_of(SOURCE_OF(this, video_vtbl))->video, VIDEO_PROPS, p), value, flags);
}

static const struct { void *query, *addref, *release, *get_range, *set, *get; } video_vtbl = {
    video_query, video_addref, video_release, video_get_range, video_set, video_get};

static HRESULT activate_object(void *this, const GUID *iid, void **out)
{
    Attributes *a = this;
    Source *s = calloc(1, sizeof(Source));
    s->source_vtbl = &source_vtbl;
    s->camera_vtbl = &camera_vtbl;
    s->video_vtbl = &video_vtbl;
    s->ref = 1;
    s->camera = a->camera;
    HRESULT hr = source_query_base(s, iid, out);
    source_release_base(s);
    return hr;
}
