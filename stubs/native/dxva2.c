/* Stand-in for dxva2.dll's monitor configuration calls (DDC/CI): every display handle (HMONITOR)
 * has one simulated physical monitor, an HX Armada with a table of VCP codes (current and maximum
 * value) that SetVCPFeature updates and GetVCPFeatureAndVCPFeatureReply reads back. The table is
 * kept per display handle, so it lasts across the handles that each listing hands out.
 *
 * The monitor follows the codes the program's HXArmada class documents: MCCS 0x04 factory reset,
 * 0x10 brightness, 0x12 contrast, 0x14 color preset, 0x16/0x18/0x1A RGB gains; vendor codes
 * 0xE0-0xE9 (response time, FreeSync, FPS counter, crosshair), 0xEA/0xEB FPS and crosshair reset,
 * each of which needs the password 0x4858 written to 0xF0 before it; 0xEC reads 1 while the OSD menu is
 * open, that is while the file named by VALRIREX_MONITOR_OSD_FILE exists. Every write but a
 * right password is printed to stderr. */
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define MAX_MONITORS 8
#define MAX_HANDLES 64
#define PASSWORD 0x4858

typedef struct { int supported; uint32_t current, max; } Vcp;

typedef struct {
    void *hmonitor;
    Vcp vcp[256];
    int unlocked;
} Monitor;

static Monitor monitors[MAX_MONITORS];
static int monitor_count;
static Monitor *handles[MAX_HANDLES]; /* physical monitor handle n+1 -> its monitor */
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static void set_default(Monitor *m, int code, uint32_t current, uint32_t max)
{
    m->vcp[code].supported = 1;
    m->vcp[code].current = current;
    m->vcp[code].max = max;
}

static void reset_fps(Monitor *m)
{
    set_default(m, 0xE2, 0, 1);
    set_default(m, 0xE3, 0, 7);
    set_default(m, 0xE4, 0, 3);
}

static void reset_crosshair(Monitor *m)
{
    set_default(m, 0xE5, 0, 1);
    set_default(m, 0xE6, 1, 15);
    set_default(m, 0xE7, 1, 7);
    set_default(m, 0xE8, 960, 1920);
    set_default(m, 0xE9, 540, 1080);
}

static void reset_factory(Monitor *m)
{
    set_default(m, 0x04, 0, 1);
    set_default(m, 0x10, 80, 100);
    set_default(m, 0x12, 50, 100);
    set_default(m, 0x14, 0x01, 0x12);
    set_default(m, 0x16, 128, 255);
    set_default(m, 0x18, 128, 255);
    set_default(m, 0x1A, 128, 255);
    set_default(m, 0xE0, 1, 3);
    set_default(m, 0xE1, 1, 1);
    reset_fps(m);
    reset_crosshair(m);
    set_default(m, 0xEA, 0, 1);
    set_default(m, 0xEB, 0, 1);
    set_default(m, 0xEC, 0, 1);
    set_default(m, 0xF0, 0, 0xFFFF);
}

static Monitor *monitor_for(void *hmonitor)
{
    for (int i = 0; i < monitor_count; i++)
        if (monitors[i].hmonitor == hmonitor)
            return &monitors[i];
    if (monitor_count == MAX_MONITORS)
        return NULL;
    Monitor *m = &monitors[monitor_count++];
    m->hmonitor = hmonitor;
    reset_factory(m);
    return m;
}

static Monitor *monitor_of_handle(void *handle)
{
    uintptr_t n = (uintptr_t)handle;
    return (n >= 1 && n <= MAX_HANDLES) ? handles[n - 1] : NULL;
}

static int is_vendor(int code) { return code >= 0xE0 && code <= 0xEB; }

/* A vendor code needs the password written before it; each vendor access locks again. */
static int allowed(Monitor *m, int code)
{
    if (!is_vendor(code))
        return 1;
    int ok = m->unlocked;
    m->unlocked = 0;
    return ok;
}

int GetNumberOfPhysicalMonitorsFromHMONITOR(void *hmonitor, uint32_t *count)
{
    if (!hmonitor || !count)
        return 0;
    *count = 1;
    return 1;
}

typedef struct {
    void *handle;
    uint16_t description[128];
} PHYSICAL_MONITOR;

int GetPhysicalMonitorsFromHMONITOR(void *hmonitor, uint32_t count, PHYSICAL_MONITOR *out)
{
    static const char name[] = "HX Armada 25";
    if (!hmonitor || count != 1 || !out)
        return 0;
    pthread_mutex_lock(&lock);
    Monitor *m = monitor_for(hmonitor);
    int slot = -1;
    for (int i = 0; m && i < MAX_HANDLES && slot < 0; i++)
        if (!handles[i])
            slot = i;
    if (slot >= 0)
        handles[slot] = m;
    pthread_mutex_unlock(&lock);
    if (slot < 0)
        return 0;
    out->handle = (void *)(uintptr_t)(slot + 1);
    memset(out->description, 0, sizeof(out->description));
    for (int i = 0; name[i]; i++)
        out->description[i] = (uint16_t)name[i];
    return 1;
}

int DestroyPhysicalMonitor(void *handle)
{
    pthread_mutex_lock(&lock);
    int ok = monitor_of_handle(handle) != NULL;
    if (ok)
        handles[(uintptr_t)handle - 1] = NULL;
    pthread_mutex_unlock(&lock);
    return ok;
}

int GetVCPFeatureAndVCPFeatureReply(void *handle, uint8_t code, uint32_t *type, uint32_t *current, uint32_t *max)
{
    pthread_mutex_lock(&lock);
    Monitor *m = monitor_of_handle(handle);
    int ok = m && m->vcp[code].supported && allowed(m, code);
    if (ok) {
        if (code == 0xEC) {
            const char *osd = getenv("VALRIREX_MONITOR_OSD_FILE");
            m->vcp[code].current = osd && access(osd, F_OK) == 0;
        }
        if (type)
            *type = 0; /* MC_SET_PARAMETER */
        if (current)
            *current = m->vcp[code].current;
        if (max)
            *max = m->vcp[code].max;
    }
    pthread_mutex_unlock(&lock);
    return ok;
}

int SetVCPFeature(void *handle, uint8_t code, uint32_t value)
{
    pthread_mutex_lock(&lock);
    Monitor *m = monitor_of_handle(handle);
    int ok = m && m->vcp[code].supported && code != 0xEC && value <= m->vcp[code].max && allowed(m, code);
    if (ok) {
        if (code == 0x04 && value)
            reset_factory(m);
        else if (code == 0xEA && value)
            reset_fps(m);
        else if (code == 0xEB && value)
            reset_crosshair(m);
        else if (code == 0xF0)
            m->unlocked = value == PASSWORD;
        else
            m->vcp[code].current = value;
    }
    if (code != 0xF0 || !ok)
        fprintf(stderr, "dxva2: monitor %p VCP 0x%02X set %u -> %s\n", m ? m->hmonitor : NULL, code, value, ok ? "ok" : "refused");
    pthread_mutex_unlock(&lock);
    return ok;
}
