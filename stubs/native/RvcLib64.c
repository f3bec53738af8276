/*
 * Stand-in for the codec vendor's updater library RvcLib64.dll (003_CodecFWUpdater/src/Common/RvcLib.cs).
 * There is no codec here: the stand-in keeps the last device and image it was handed and answers
 * from that. Each call is recorded as one line in the file named by RVCLIB_LOG (standard output
 * when unset).
 */
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef int BOOL;

static uint16_t last_vid, last_pid;
static int seen;
static uint32_t last_size, last_crc, progress;

static void record(const char *fmt, ...)
{
    const char *path = getenv("RVCLIB_LOG");
    FILE *f = (path && *path) ? fopen(path, "a") : stdout;
    if (!f) return;
    va_list ap;
    va_start(ap, fmt);
    vfprintf(f, fmt, ap);
    va_end(ap);
    fputc('\n', f);
    if (f != stdout) fclose(f); else fflush(f);
}

static uint32_t crc32(const uint8_t *p, uint32_t n)
{
    uint32_t c = 0xFFFFFFFFu;
    for (uint32_t i = 0; i < n; i++) {
        c ^= p[i];
        for (int k = 0; k < 8; k++) c = (c >> 1) ^ (0xEDB88320u & -(c & 1));
    }
    return ~c;
}

static int is_last(uint16_t vid, uint16_t pid)
{
    return seen && vid == last_vid && pid == last_pid;
}

int UpdateFW_USB(uint16_t vid, uint16_t pid, const void *buf, uint32_t size)
{
    if (!buf || size == 0) {
        record("UpdateFW_USB vid=%04X pid=%04X no image", vid, pid);
        return -1;
    }
    last_vid = vid; last_pid = pid; seen = 1;
    last_size = size;
    last_crc = crc32(buf, size);
    progress = 100;
    record("UpdateFW_USB vid=%04X pid=%04X size=%u crc32=%08X", vid, pid, size, last_crc);
    return 0;
}

/* Writes the checksum of the image last flashed to this device as its firmware info. */
BOOL GetDevFirmwareInfo(uint16_t vid, uint16_t pid, void *fwver)
{
    if (!is_last(vid, pid) || !fwver) return 0;
    memcpy(fwver, &last_crc, sizeof last_crc);
    return 1;
}

BOOL GetManufacturerProduct(uint16_t vid, uint16_t pid, char *mfr, char *product, char *friendly, int size)
{
    if (!is_last(vid, pid) || size <= 0) return 0;
    if (mfr) snprintf(mfr, size, "VID_%04X", vid);
    if (product) snprintf(product, size, "PID_%04X", pid);
    if (friendly) snprintf(friendly, size, "USB\\VID_%04X&PID_%04X", vid, pid);
    return 1;
}

static BOOL last_ids(uint16_t *vid, uint16_t *pid)
{
    if (!seen || !vid || !pid) return 0;
    *vid = last_vid;
    *pid = last_pid;
    return 1;
}

BOOL GetNewVIDPID(uint16_t *vid, uint16_t *pid) { return last_ids(vid, pid); }

BOOL GetDevVIDPID(uint16_t *vid, uint16_t *pid) { return last_ids(vid, pid); }

BOOL GetVIDPID(int index, uint16_t *vid, uint16_t *pid) { return index == 0 && last_ids(vid, pid); }

uint32_t GetUpdatFWprogress(void) { return progress; }

BOOL RebootDevice(uint16_t vid, uint16_t pid)
{
    if (!is_last(vid, pid)) return 0;
    record("RebootDevice vid=%04X pid=%04X", vid, pid);
    return 1;
}
