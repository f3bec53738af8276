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
