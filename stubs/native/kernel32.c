/*
 * Stand-in for kernel32.dll. Mono resolves kernel32.dll to the process itself, so this library is
 * loaded with LD_PRELOAD. It holds the simulated HID devices' open handles (see hidsim.h):
 * CreateFile on a listed HID path opens a pseudo-terminal pair in raw mode and hands Mono's own
 * handle for the slave side back, so the program's FileStream reads and writes reach this
 * simulator. A thread per handle takes the output reports written to it; input reports are
 * written back to every open handle of the device. A terminal hands at most 64 bytes to one read,
 * so a handle opened for reading only (the program's input-report listener) gets a pipe in place
 * of the terminal under the same descriptor: there one read takes one whole report. hid.dll's stand-in finds the device by the
 * handle value through the hidsim_* functions below.
 */
#define _GNU_SOURCE
#include "hidsim.h"
#include <dlfcn.h>
#include <errno.h>
#include <fcntl.h>
#include <poll.h>
#include <pthread.h>
#include <termios.h>
#include <unistd.h>

#define INVALID_HANDLE ((void *)(intptr_t)-1)
#define MAX_HANDLES 256
#define GENERIC_WRITE 0x40000000u

struct device_state {
    struct hidsim_device dev;
    uint8_t *last[256]; /* last report written under each report ID */
    int last_len[256];
    uint8_t answer[HIDSIM_MAX_REPORT]; /* the last rule answer since the device was written to */
    int answer_len;
};

struct open_handle {
    void *handle;
    struct device_state *state;
    int master; /* where input reports are written: the terminal's master side or the pipe */
    int pipe;
    int dropped; /* input was dropped: the program does not read this handle */
};

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static struct device_state *states[HIDSIM_MAX_DEVICES];
static int nstates;
static struct open_handle handles[MAX_HANDLES];

/* Mono's embedding API, found in the running process. */
typedef void *(*get_corlib_fn)(void);
typedef void *(*class_from_name_fn)(void *, const char *, const char *);
typedef void *(*method_from_name_fn)(void *, const char *, int);
typedef void *(*runtime_invoke_fn)(void *, void *, void **, void **);
typedef void *(*object_unbox_fn)(void *);

/* Opens path through System.IO.MonoIO.Open, so the handle is one Mono's FileStream accepts. */
static void *mono_open(const char *path)
{
    get_corlib_fn get_corlib = (get_corlib_fn)dlsym(RTLD_DEFAULT, "mono_get_corlib");
    class_from_name_fn class_from_name = (class_from_name_fn)dlsym(RTLD_DEFAULT, "mono_class_from_name");
    method_from_name_fn method_from_name = (method_from_name_fn)dlsym(RTLD_DEFAULT, "mono_class_get_method_from_name");
    runtime_invoke_fn runtime_invoke = (runtime_invoke_fn)dlsym(RTLD_DEFAULT, "mono_runtime_invoke");
    object_unbox_fn object_unbox = (object_unbox_fn)dlsym(RTLD_DEFAULT, "mono_object_unbox");
    if (!get_corlib || !class_from_name || !method_from_name || !runtime_invoke || !object_unbox) return INVALID_HANDLE;
    void *klass = class_from_name(get_corlib(), "System.IO", "MonoIO");
    void *method = klass ? method_from_name(klass, "Open", 6) : NULL;
    if (!method) return INVALID_HANDLE;

    uint16_t wpath[256];
    size_t i = 0;
    for (; path[i] && i + 1 < 256; i++) wpath[i] = (uint8_t)path[i];
    wpath[i] = 0;
    int32_t mode = 3 /* FileMode.Open */, access = 3 /* ReadWrite */, share = 3 /* Read|Write */, options = 0, error = 0;
    void *args[6] = { wpath, &mode, &access, &share, &options, &error };
    void *exc = NULL;
    void *boxed = runtime_invoke(method, NULL, args, &exc);
    if (exc || !boxed) return INVALID_HANDLE;
    return *(void **)object_unbox(boxed);
}

static struct device_state *state_for(const struct hidsim_device *dev)
{
    for (int i = 0; i < nstates; i++) {
        if (strcasecmp(states[i]->dev.path, dev->path) == 0) {
            states[i]->dev = *dev; /* the list may have changed its rules */
            return states[i];
        }
    }
    if (nstates == HIDSIM_MAX_DEVICES) return NULL;
    struct device_state *s = calloc(1, sizeof *s);
    s->dev = *dev;
    states[nstates++] = s;
    return s;
}

static struct open_handle *find_handle(void *handle)
{
    for (int i = 0; i < MAX_HANDLES; i++) {
        if (handles[i].state && handles[i].handle == handle) return &handles[i];
    }
    return NULL;
}

/* Queues an input report on every open handle of the device, padded to its input length. */
static void queue_input(struct device_state *s, const uint8_t *report, int len)
{
    uint8_t buf[HIDSIM_MAX_REPORT] = { 0 };
    int n = s->dev.in_len < HIDSIM_MAX_REPORT ? s->dev.in_len : HIDSIM_MAX_REPORT;
    memcpy(buf, report, len < n ? len : n);
    hidsim_log_report("input", s->dev.path, buf, n);
    for (int i = 0; i < MAX_HANDLES; i++) {
        if (handles[i].state == s && write(handles[i].master, buf, n) < 0 && !handles[i].dropped++) {
            hidsim_log("input dropped on a full handle of %s (logged once)\n", s->dev.path);
        }
    }
}

static void written_locked(struct device_state *s, const char *what, const uint8_t *buf, int len)
{
    if (len <= 0) return;
    hidsim_log_report(what, s->dev.path, buf, len);
    uint8_t id = buf[0];
    free(s->last[id]);
    s->last[id] = malloc(len);
    memcpy(s->last[id], buf, len);
    s->last_len[id] = len;
    /* The rules of every interface of the same device (VID and PID) apply; the answer arrives on
       the interface whose line holds the rule, as a keyboard acks on its notification endpoint. */
    for (int i = 0; i < nstates; i++) {
        if (states[i]->dev.vid == s->dev.vid && states[i]->dev.pid == s->dev.pid) states[i]->answer_len = 0;
    }
    for (int i = 0; i < nstates; i++) {
        struct device_state *t = states[i];
        for (int r = 0; t->dev.vid == s->dev.vid && t->dev.pid == s->dev.pid && r < t->dev.nrules; r++) {
            struct hidsim_rule *rule = &t->dev.rules[r];
            if (rule->prefix_len <= len && memcmp(rule->prefix, buf, rule->prefix_len) == 0) {
                do {
                    queue_input(t, rule->answer, rule->answer_len);
                    memcpy(t->answer, rule->answer, rule->answer_len);
                    t->answer_len = rule->answer_len;
                    rule++;
                } while (++r < t->dev.nrules && rule->chained);
                break;
            }
        }
    }
}

/* Waits until the program closes a read-only handle: its pipe's read end goes. */
static void wait_pipe_closed(int fd)
{
    struct pollfd p = { .fd = fd, .events = 0 };
    while (poll(&p, 1, -1) >= 0 && !(p.revents & (POLLERR | POLLHUP))) {
    }
}

/* Takes the output reports written to one handle until the program closes it. */
static void *serve_handle(void *arg)
{
    struct open_handle *h = arg;
    struct device_state *s = h->state;
    int master = h->master;
    if (h->pipe) {
        wait_pipe_closed(master);
        goto closed;
    }
    int len = s->dev.out_len > 0 && s->dev.out_len < HIDSIM_MAX_REPORT ? s->dev.out_len : 1;
    uint8_t report[HIDSIM_MAX_REPORT];
    int have = 0;
    for (;;) {
        ssize_t n = read(master, report + have, len - have);
        if (n < 0 && errno == EAGAIN) {
            usleep(2000);
            continue;
        }
        if (n <= 0) break; /* EIO: the slave side was closed */
        have += (int)n;
        if (have == len) {
            pthread_mutex_lock(&lock);
            written_locked(s, "output", report, len);
            pthread_mutex_unlock(&lock);
            have = 0;
        }
    }
closed:
    pthread_mutex_lock(&lock);
    if (h->master == master) {
        h->state = NULL;
        h->handle = NULL;
    }
    pthread_mutex_unlock(&lock);
    close(master);
    return NULL;
}

/* Puts a pipe's read end under the descriptor behind Mono's handle; returns the write end. */
static int pipe_under(void *handle, const char *slave_name)
{
    char fdpath[64], target[128];
    int fd = (int)(intptr_t)handle, p[2];
    snprintf(fdpath, sizeof fdpath, "/proc/self/fd/%d", fd);
    ssize_t n = readlink(fdpath, target, sizeof target - 1);
    if (n <= 0 || (target[n] = 0, strcmp(target, slave_name) != 0) || pipe(p)) return -1;
    dup2(p[0], fd);
    close(p[0]);
    fcntl(p[1], F_SETFL, fcntl(p[1], F_GETFL) | O_NONBLOCK);
    return p[1];
}

static void *open_listed(const struct hidsim_device *dev, uint32_t desired);

static void *open_hid(const char *path, uint32_t desired)
{
    /* On the heap: the list is about 2 MB, more than a thread's stack may hold. */
    struct hidsim_device *devs = malloc(HIDSIM_MAX_DEVICES * sizeof *devs);
    int n = hidsim_load(devs, HIDSIM_MAX_DEVICES);
    int index = hidsim_find(devs, n, path);
    void *handle = index < 0 ? INVALID_HANDLE : open_listed(&devs[index], desired);
    free(devs);
    if (index < 0) errno = 2; /* ERROR_FILE_NOT_FOUND */
    return handle;
}

static void *open_listed(const struct hidsim_device *dev, uint32_t desired)
{

    int master = posix_openpt(O_RDWR | O_NOCTTY);
    if (master < 0 || grantpt(master) || unlockpt(master)) return INVALID_HANDLE;
    char slave_name[128];
    ptsname_r(master, slave_name, sizeof slave_name);
    int slave = open(slave_name, O_RDWR | O_NOCTTY);
    struct termios t;
    tcgetattr(slave, &t);
    cfmakeraw(&t);
    int in_len = dev->in_len;
    t.c_cc[VMIN] = in_len > 0 && in_len < 256 ? (cc_t)in_len : 1;
    t.c_cc[VTIME] = 0;
    tcsetattr(slave, TCSANOW, &t);
    fcntl(master, F_SETFL, fcntl(master, F_GETFL) | O_NONBLOCK);

    void *handle = mono_open(slave_name);
    close(slave);
    if (handle == INVALID_HANDLE) {
        close(master);
        return INVALID_HANDLE;
    }
    int pipe_end = (desired & GENERIC_WRITE) ? -1 : pipe_under(handle, slave_name);
    if (pipe_end >= 0) {
        close(master);
        master = pipe_end;
    }

    pthread_mutex_lock(&lock);
    struct open_handle *h = find_handle(handle);
    for (int i = 0; !h && i < MAX_HANDLES; i++) {
        if (!handles[i].state) h = &handles[i];
    }
    struct device_state *s = h ? state_for(dev) : NULL;
    if (s) {
        h->handle = handle;
        h->state = s;
        h->master = master;
        h->pipe = pipe_end >= 0;
        h->dropped = 0;
        pthread_t thread;
        pthread_create(&thread, NULL, serve_handle, h);
        pthread_detach(thread);
    }
    pthread_mutex_unlock(&lock);
    return s ? handle : INVALID_HANDLE;
}

void *CreateFileW(const uint16_t *path, uint32_t access, uint32_t share, void *sa, uint32_t creation, uint32_t flags, void *tmpl)
{
    char narrow[512];
    hidsim_narrow(path, narrow, sizeof narrow);
    return open_hid(narrow, access);
}

void *CreateFileA(const char *path, uint32_t access, uint32_t share, void *sa, uint32_t creation, uint32_t flags, void *tmpl)
{
    return open_hid(path, access);
}

/* The device behind an open handle; 0 when the handle is not a simulated device's. */
int hidsim_handle_device(void *handle, struct hidsim_device *out)
{
    pthread_mutex_lock(&lock);
    struct open_handle *h = find_handle(handle);
    if (h) *out = h->state->dev;
    pthread_mutex_unlock(&lock);
    return h != NULL;
}

/* A feature or output report the program wrote through hid.dll. */
int hidsim_written(void *handle, const char *what, const uint8_t *buf, int len)
{
    pthread_mutex_lock(&lock);
    struct open_handle *h = find_handle(handle);
    if (h) written_locked(h->state, what, buf, len);
    pthread_mutex_unlock(&lock);
    return h != NULL;
}

/* Fills buf with the last rule answer since the device was written to, else with the last report
   written under buf[0]'s report ID (zeros when none was). */
int hidsim_last_report(void *handle, uint8_t *buf, int len)
{
    pthread_mutex_lock(&lock);
    struct open_handle *h = find_handle(handle);
    if (h) {
        uint8_t id = buf[0];
        struct device_state *s = h->state;
        int from_rule = s->answer_len > 0;
        int have = from_rule ? s->answer_len : s->last_len[id];
        int n = have < len ? have : len;
        memset(buf, 0, len);
        buf[0] = id;
        if (n > 0) memcpy(buf, from_rule ? s->answer : s->last[id], n);
    }
    pthread_mutex_unlock(&lock);
    return h != NULL;
}

/* An input report the device sends by itself (a "> <path> <hex>" line of the list, see user32). */
int hidsim_input(const char *path, const uint8_t *buf, int len)
{
    pthread_mutex_lock(&lock);
    int i = 0;
    while (i < nstates && strcasecmp(states[i]->dev.path, path) != 0) i++;
    if (i < nstates) queue_input(states[i], buf, len);
    pthread_mutex_unlock(&lock);
    return i < nstates;
}

/* Processes are those of this machine: the handle is the process id. */
void *OpenProcess(uint32_t desired, BOOL inherit, int32_t pid)
{
    char proc[64];
    snprintf(proc, sizeof proc, "/proc/%d", pid);
    return access(proc, F_OK) == 0 ? (void *)(intptr_t)pid : NULL;
}

static int image_name(void *process, char *out, int size)
{
    char proc[64];
    snprintf(proc, sizeof proc, "/proc/%d/exe", (int)(intptr_t)process);
    ssize_t n = readlink(proc, out, size > 0 ? size - 1 : 0);
    if (n < 0) return -1;
    out[n] = 0;
    return (int)n;
}

BOOL QueryFullProcessImageNameA(void *process, uint32_t flags, char *name, int32_t *size)
{
    int n = image_name(process, name, *size);
    if (n < 0) return 0;
    *size = n;
    return 1;
}

BOOL QueryFullProcessImageNameW(void *process, uint32_t flags, uint16_t *name, int32_t *size)
{
    char narrow[4096];
    int n = image_name(process, narrow, *size < (int)sizeof narrow ? *size : (int)sizeof narrow);
    if (n < 0) return 0;
    for (int i = 0; i <= n; i++) name[i] = (uint8_t)narrow[i];
    *size = n;
    return 1;
}

/* A process handle is the process id (see OpenProcess), so closing it frees nothing. */
BOOL CloseHandle(void *handle) { return handle != NULL; }

/* There is no file-system redirection here to turn off. */
BOOL Wow64DisableWow64FsRedirection(void **old) { if (old) *old = NULL; return 1; }

BOOL Wow64RevertWow64FsRedirection(void *old) { return 1; }
