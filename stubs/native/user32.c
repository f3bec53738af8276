/*
 * Stand-in for user32.dll. RegisterDeviceNotification remembers the window; a watcher thread then
 * follows the simulated device list (VALRIREX_HID_DEVICES, see hidsim.h) and, when a device
 * appears or goes, posts WM_DEVICECHANGE with a DEV_BROADCAST_DEVICEINTERFACE to that window
 * through Mono WinForms' own message queue (System.Windows.Forms.XplatUI.PostMessage, reached
 * through Mono's embedding API). It also has a device send the input reports of "> <path> <hex>"
 * lines added to the list. Messages and key input the program sends are recorded in the
 * VALRIREX_HID_LOG file; there are no other programs' windows here.
 */
#define _GNU_SOURCE
#include "hidsim.h"
#include <dlfcn.h>
#include <pthread.h>
#include <sys/stat.h>
#include <unistd.h>

#define WM_DEVICECHANGE 0x0219
#define DBT_DEVICEARRIVAL 0x8000
#define DBT_DEVICEREMOVECOMPLETE 0x8004
#define DBT_DEVTYP_DEVICEINTERFACE 5
#define NAME_BYTES 2048
#define KEPT_BROADCASTS 64

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static void *window;
static void *window_domain; /* the application domain of the code that registered the window */
static int wide_names;
static int watching;
static void *broadcasts[KEPT_BROADCASTS];
static int next_broadcast;

static const uint8_t hid_guid[16] = {
    0xb2, 0x55, 0x1e, 0x4d, 0x6f, 0xf1, 0xcf, 0x11, 0x88, 0xcb, 0x00, 0x11, 0x11, 0x00, 0x00, 0x30
};

typedef void *(*get_root_domain_fn)(void);
typedef void *(*thread_attach_fn)(void *);
typedef void *(*image_loaded_fn)(const char *);
typedef void *(*class_from_name_fn)(void *, const char *, const char *);
typedef void *(*method_from_name_fn)(void *, const char *, int);
typedef void *(*runtime_invoke_fn)(void *, void *, void **, void **);

static void post_message(void *hwnd, int32_t msg, intptr_t wparam, void *lparam)
{
    get_root_domain_fn root_domain = (get_root_domain_fn)dlsym(RTLD_DEFAULT, "mono_get_root_domain");
    thread_attach_fn thread_attach = (thread_attach_fn)dlsym(RTLD_DEFAULT, "mono_thread_attach");
    image_loaded_fn image_loaded = (image_loaded_fn)dlsym(RTLD_DEFAULT, "mono_image_loaded");
    class_from_name_fn class_from_name = (class_from_name_fn)dlsym(RTLD_DEFAULT, "mono_class_from_name");
    method_from_name_fn method_from_name = (method_from_name_fn)dlsym(RTLD_DEFAULT, "mono_class_get_method_from_name");
    runtime_invoke_fn runtime_invoke = (runtime_invoke_fn)dlsym(RTLD_DEFAULT, "mono_runtime_invoke");
    if (!root_domain || !thread_attach || !image_loaded || !class_from_name || !method_from_name || !runtime_invoke) return;
    /* A test host runs the program in an application domain of its own, with its own WinForms. */
    thread_attach(window_domain ? window_domain : root_domain());
    void *image = image_loaded("System.Windows.Forms");
    void *klass = image ? class_from_name(image, "System.Windows.Forms", "XplatUI") : NULL;
    void *method = klass ? method_from_name(klass, "PostMessage", 4) : NULL;
    if (!method) {
        hidsim_log("user32: no WinForms queue to post WM_DEVICECHANGE to\n");
        return;
    }
    void *args[4] = { &hwnd, &msg, &wparam, &lparam };
    void *exc = NULL;
    runtime_invoke(method, NULL, args, &exc);
}

/* DEV_BROADCAST_DEVICEINTERFACE for path; kept alive until KEPT_BROADCASTS later ones. */
static void *broadcast(const char *path, int wide)
{
    uint8_t *b = calloc(1, 28 + NAME_BYTES);
    int32_t head[3] = { 28 + NAME_BYTES, DBT_DEVTYP_DEVICEINTERFACE, 0 };
    memcpy(b, head, sizeof head);
    memcpy(b + 12, hid_guid, 16);
    for (size_t i = 0; path[i] && (wide ? 2 * i + 2 : i + 1) < NAME_BYTES; i++) {
        if (wide) b[28 + 2 * i] = (uint8_t)path[i];
        else b[28 + i] = (uint8_t)path[i];
    }
    free(broadcasts[next_broadcast]);
    broadcasts[next_broadcast] = b;
    next_broadcast = (next_broadcast + 1) % KEPT_BROADCASTS;
    return b;
}

static int listed(struct hidsim_device *devs, int n, const char *path) { return hidsim_find(devs, n, path) >= 0; }

/* Sends the input reports of the "> <path> <hex>" lines added since the last look. */
static void send_inputs(int *seen)
{
    typedef int (*input_fn)(const char *, const uint8_t *, int);
    input_fn input = (input_fn)dlsym(RTLD_DEFAULT, "hidsim_input");
    const char *file = getenv("VALRIREX_HID_DEVICES");
    FILE *f = file ? fopen(file, "r") : NULL;
    if (!f) return;
    static char line[8192], path[512], hex[4096];
    static uint8_t report[HIDSIM_MAX_REPORT];
    int n = 0;
    while (fgets(line, sizeof line, f)) {
        if (line[0] != '>' || sscanf(line + 1, "%511s %4095s", path, hex) != 2) continue;
        if (++n > *seen && *seen >= 0 && input) {
            hidsim_log("user32: input from %s\n", path);
            input(path, report, hidsim_hex(hex, report, HIDSIM_MAX_REPORT));
        }
    }
    fclose(f);
    *seen = n;
}

static void *watch(void *arg)
{
    static struct hidsim_device before[HIDSIM_MAX_DEVICES], now[HIDSIM_MAX_DEVICES];
    int nbefore = hidsim_load(before, HIDSIM_MAX_DEVICES), inputs = -1;
    send_inputs(&inputs);
    for (;;) {
        usleep(300 * 1000);
        int nnow = hidsim_load(now, HIDSIM_MAX_DEVICES);
        pthread_mutex_lock(&lock);
        void *hwnd = window;
        int wide = wide_names;
        pthread_mutex_unlock(&lock);
        for (int i = 0; hwnd && i < nnow; i++) {
            if (!listed(before, nbefore, now[i].path)) {
                hidsim_log("user32: arrival %s\n", now[i].path);
                post_message(hwnd, WM_DEVICECHANGE, DBT_DEVICEARRIVAL, broadcast(now[i].path, wide));
            }
        }
        for (int i = 0; hwnd && i < nbefore; i++) {
            if (!listed(now, nnow, before[i].path)) {
                hidsim_log("user32: removal %s\n", before[i].path);
                post_message(hwnd, WM_DEVICECHANGE, DBT_DEVICEREMOVECOMPLETE, broadcast(before[i].path, wide));
            }
        }
        memcpy(before, now, sizeof now);
        nbefore = nnow;
        send_inputs(&inputs);
    }
    return NULL;
}

static void *register_window(void *hwnd, int wide)
{
    get_root_domain_fn domain_get = (get_root_domain_fn)dlsym(RTLD_DEFAULT, "mono_domain_get");
    pthread_mutex_lock(&lock);
    window = hwnd;
    window_domain = domain_get ? domain_get() : NULL;
    wide_names = wide;
    if (!watching) {
        pthread_t thread;
        watching = pthread_create(&thread, NULL, watch, NULL) == 0;
        if (watching) pthread_detach(thread);
    }
    pthread_mutex_unlock(&lock);
    return hwnd;
}

void *RegisterDeviceNotificationW(void *hwnd, void *filter, uint32_t flags) { return register_window(hwnd, 1); }

void *RegisterDeviceNotificationA(void *hwnd, void *filter, uint32_t flags) { return register_window(hwnd, 0); }

BOOL UnregisterDeviceNotification(void *handle)
{
    pthread_mutex_lock(&lock);
    int known = handle && handle == window;
    if (known) window = NULL;
    pthread_mutex_unlock(&lock);
    return known;
}

static intptr_t send_message(void *hwnd, uint32_t msg, intptr_t wparam, intptr_t lparam)
{
    hidsim_log("user32: message %#x to %p wparam=%#lx lparam=%#lx\n", msg, hwnd, (long)wparam, (long)lparam);
    return 0;
}

intptr_t SendMessageW(void *hwnd, uint32_t msg, intptr_t wparam, intptr_t lparam) { return send_message(hwnd, msg, wparam, lparam); }

intptr_t SendMessageA(void *hwnd, uint32_t msg, intptr_t wparam, intptr_t lparam) { return send_message(hwnd, msg, wparam, lparam); }

/* INPUT: a 4-byte type, then (8-aligned) the union; a keyboard input starts with its wVk. */
uint32_t SendInput(uint32_t count, const uint8_t *inputs, int32_t size)
{
    for (uint32_t i = 0; i < count; i++) {
        const uint8_t *input = inputs + (size_t)i * size;
        int32_t type;
        uint16_t vk;
        memcpy(&type, input, 4);
        memcpy(&vk, input + 8, 2);
        hidsim_log("user32: input type=%d vk=%#x\n", type, vk);
    }
    return count;
}

void *FindWindowW(const uint16_t *cls, const uint16_t *title) { return NULL; }

void *FindWindowA(const char *cls, const char *title) { return NULL; }

BOOL SetForegroundWindow(void *hwnd) { return hwnd != NULL; }

BOOL ShowWindowAsync(void *hwnd, int32_t cmd) { return hwnd != NULL; }

/* The displays, for the monitor watcher: one display, named as Mono's Screen.AllScreens names
 * Xvfb's screen ("Display 0"), at xvfb-run's default size, with one monitor whose device ID
 * holds the EDID maker and product code HPN380C (an HX Armada; its DDC/CI is the dxva2
 * stand-in's). */
typedef struct { int32_t left, top, right, bottom; } RECT;
typedef BOOL (*monitor_enum_proc)(void *hmonitor, void *hdc, RECT *rect, intptr_t data);

#define DISPLAY_HANDLE ((void *)(uintptr_t)0x10001)
#define DISPLAY_NAME "Display 0"

static void put_wide(uint16_t *out, int size, const char *text)
{
    int i = 0;
    for (; text[i] && i < size - 1; i++)
        out[i] = (uint16_t)text[i];
    out[i] = 0;
}

static int same_wide(const uint16_t *wide, const char *text)
{
    while (*text && *wide == (uint16_t)*text)
        wide++, text++;
    return !*text && !*wide;
}

BOOL EnumDisplayMonitors(void *hdc, const RECT *clip, monitor_enum_proc proc, intptr_t data)
{
    RECT rect = { 0, 0, 1280, 1024 };
    if (!proc)
        return 0;
    proc(DISPLAY_HANDLE, hdc, &rect, data);
    return 1;
}

typedef struct {
    uint32_t cbSize;
    RECT rcMonitor, rcWork;
    uint32_t dwFlags;
    uint16_t szDevice[32];
} MONITORINFOEXW;

BOOL GetMonitorInfoW(void *hmonitor, MONITORINFOEXW *info)
{
    RECT rect = { 0, 0, 1280, 1024 };
    if (hmonitor != DISPLAY_HANDLE || !info || info->cbSize < sizeof(MONITORINFOEXW) - sizeof(info->szDevice))
        return 0;
    info->rcMonitor = info->rcWork = rect;
    info->dwFlags = 1; /* MONITORINFOF_PRIMARY */
    if (info->cbSize >= sizeof(MONITORINFOEXW))
        put_wide(info->szDevice, 32, DISPLAY_NAME);
    return 1;
}

typedef struct {
    uint32_t cb;
    uint16_t DeviceName[32];
    uint16_t DeviceString[128];
    uint32_t StateFlags;
    uint16_t DeviceID[128];
    uint16_t DeviceKey[128];
} DISPLAY_DEVICEW;

/* The display's monitors (one). Flag 1 (EDD_GET_DEVICE_INTERFACE_NAME) gives the monitor's
 * interface path as its ID. */
BOOL EnumDisplayDevicesW(const uint16_t *device, uint32_t index, DISPLAY_DEVICEW *out, uint32_t flags)
{
    if (!out || out->cb < sizeof(DISPLAY_DEVICEW) || index != 0 || !device || !same_wide(device, DISPLAY_NAME))
        return 0;
    memset((uint8_t *)out + 4, 0, sizeof(DISPLAY_DEVICEW) - 4);
    out->StateFlags = 1 | 2; /* ACTIVE | ATTACHED */
    put_wide(out->DeviceName, 32, DISPLAY_NAME "\\Monitor0");
    put_wide(out->DeviceString, 128, "HX Armada 25");
    put_wide(out->DeviceID, 128, (flags & 1)
        ? "\\\\?\\DISPLAY#HPN380C#5&1a2b3c4d&0&UID4352#{e6f07b5f-ee97-4a90-b076-33f57bf4eaa7}"
        : "MONITOR\\HPN380C\\{4d36e96e-e325-11ce-bfc1-08002be10318}\\0001");
    put_wide(out->DeviceKey, 128, "\\Registry\\Machine\\System\\CurrentControlSet\\Control\\Class\\{4d36e96e-e325-11ce-bfc1-08002be10318}\\0001");
    return 1;
}
