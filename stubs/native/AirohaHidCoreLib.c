/*
 * Stand-in for the Airoha DFU library AirohaHidCoreLib.dll (imported by 002 as
 * Airoha_SDK_2_10_2/, Airoha_SDK_3_3_1/ and Airoha_SDK_3_3_4/AirohaHidCoreLib.dll; see the
 * AirohaSDK_* wrappers). It finds the headset in the simulated HID device list (hidsim.h) and
 * flashes nothing: it keeps the state it is given (device type, VID/PID, target, mode, image
 * paths), reads the package header and the images from disk, and
 * reports through the registered result callback as the updaters wait for it: the DFU info query,
 * transfer progress in percent, the reboot after the transfer and the result of applying it.
 * Each call is recorded as one line in the file named by AIROHA_LOG (standard error when unset).
 */
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#include "hidsim.h"

#if defined(__i386__)
#define SDKCALL __attribute__((stdcall))
#else
#define SDKCALL
#endif

/* StatusCode and MessageID as the wrappers number them. */
enum { ST_SUCCESS = 0, ST_DFU_SUCCESS = 1, ST_TIMEOUT = 2, ST_FAIL = 4, ST_REBOOT = 5, ST_NOTIFY = 9 };
enum { MSG_PROGRESS = 10000, MSG_QUERY_DUAL_FOTA_INFO = 10003, MSG_DFU_SUCCESS = 10011, MSG_DFU_FAIL = 10012 };

typedef void (SDKCALL *result_cb)(uint32_t status, uint32_t msg_id, const char *msg);

/* FotaPackageInformation: 64 + 64 + 28 bytes, read from the start of the package file. */
typedef struct {
    uint8_t product_category[64];
    uint8_t fw_name[64];
    uint8_t version[28];
} fota_package_info;

static int device_type = -1, battery, dfu_mode, target, initialized, transferred;
static uint16_t dev_vid, dev_pid;
static result_cb callback;
static char agent_path[1024], partner_path[1024];

static void record(const char *fmt, ...)
{
    const char *path = getenv("AIROHA_LOG");
    FILE *f = path ? fopen(path, "a") : stderr;
    if (!f)
        return;
    va_list ap;
    va_start(ap, fmt);
    fprintf(f, "AirohaHidCoreLib: ");
    vfprintf(f, fmt, ap);
    fprintf(f, "\n");
    va_end(ap);
    if (f != stderr)
        fclose(f);
}

static void report(uint32_t status, uint32_t msg_id, const char *msg)
{
    record("callback status %u msg %u \"%s\"", status, msg_id, msg);
    if (callback)
        callback(status, msg_id, msg);
}

static long file_size(const char *path)
{
    FILE *f = path && *path ? fopen(path, "rb") : NULL;
    long size = -1;
    if (f) {
        if (fseek(f, 0, SEEK_END) == 0)
            size = ftell(f);
        fclose(f);
    }
    return size;
}

void setConnectedDeviceType(int type) { device_type = type; record("setConnectedDeviceType %d", type); }
void setBatteryLevel(int level) { battery = level; record("setBatteryLevel %d", level); }
void setDfuMode(int mode) { dfu_mode = mode; record("setDfuMode %d", mode); }
void setTargetDevice(uint8_t recipient) { target = recipient; record("setTargetDevice %u", recipient); }

/* The paths are Windows ones: their backslashes are read as slashes, as MONO_IOMAP=all does. */
static char *slashes(char *path)
{
    for (char *c = path; *c; c++)
        if (*c == '\\')
            *c = '/';
    return path;
}

void setDfuAgentFilepath(const char *path)
{
    snprintf(agent_path, sizeof agent_path, "%s", path ? path : "");
    slashes(agent_path);
    record("setDfuAgentFilepath %s", agent_path);
}

void setDfuPartnerFilepath(const char *path)
{
    snprintf(partner_path, sizeof partner_path, "%s", path ? path : "");
    slashes(partner_path);
    record("setDfuPartnerFilepath %s", partner_path);
}

/* 0 once the library holds the device: one listed in the simulated HID device list (hidsim.h)
 * with this VID and PID; -1 when none is. */
int initialize(uint16_t vid, uint16_t pid)
{
    struct hidsim_device *devs = malloc(HIDSIM_MAX_DEVICES * sizeof *devs);
    int n = devs ? hidsim_load(devs, HIDSIM_MAX_DEVICES) : 0;
    initialized = 0;
    for (int i = 0; i < n && !initialized; i++)
        initialized = vid != 0 && devs[i].vid == vid && devs[i].pid == pid;
    free(devs);
    transferred = 0;
    dev_vid = vid;
    dev_pid = pid;
    record("initialize %04X:%04X type %d -> %d", vid, pid, device_type, initialized ? 0 : -1);
    return initialized ? 0 : -1;
}

void SDKCALL registerUpdateResultCallback(result_cb cb)
{
    callback = cb;
    record("registerUpdateResultCallback");
}

int getProductCategory(void)
{
    record("getProductCategory -> %d", device_type);
    return device_type;
}

/* Reads the package header; 0 on success, -1 when the file is missing or shorter than it. */
int getDfuBinPackageInfo(const char *filename, fota_package_info *head)
{
    int ret = -1;
    char path[4096];
    snprintf(path, sizeof path, "%s", filename ? filename : "");
    memset(head, 0, sizeof *head);
    FILE *f = filename ? fopen(slashes(path), "rb") : NULL;
    if (f) {
        if (fread(head, 1, sizeof *head, f) == sizeof *head)
            ret = 0;
        fclose(f);
    }
    record("getDfuBinPackageInfo %s -> %d", filename ? filename : "(null)", ret);
    return ret;
}

void requestDFUInfo(void)
{
    char msg[64];
    record("requestDFUInfo");
    snprintf(msg, sizeof msg, "%04X:%04X", dev_vid, dev_pid);
    report(initialized ? ST_SUCCESS : ST_FAIL, MSG_QUERY_DUAL_FOTA_INFO, msg);
}

/* Sends the agent image (and the partner image, when one is set) in 4 KiB blocks, reporting the
 * progress in percent, then the reboot that follows a complete transfer. */
void startDataTransfer(void)
{
    long agent = file_size(agent_path), partner = *partner_path ? file_size(partner_path) : 0;
    record("startDataTransfer agent %ld partner %ld target %d mode %d battery %d", agent, partner, target, dfu_mode, battery);
    if (!initialized || agent < 0 || partner < 0) {
        report(ST_FAIL, MSG_DFU_FAIL, "image not readable");
        return;
    }
    long total = agent + partner, sent = 0;
    int last = -1;
    char msg[16];
    while (sent < total) {
        sent += 4096;
        if (sent > total)
            sent = total;
        int percent = (int)(sent * 100 / total);
        if (percent != last) {
            snprintf(msg, sizeof msg, "%d", percent);
            report(ST_NOTIFY, MSG_PROGRESS, msg);
            last = percent;
        }
    }
    transferred = 1;
    report(ST_REBOOT, MSG_DFU_SUCCESS, "");
}

/* Applying succeeds after a complete transfer; the result comes as DFU_SUCCESS with the DFU_FAIL
 * message id, the pair the updaters wait for. */
void applyNewFirmware(int battery_level)
{
    record("applyNewFirmware battery %d transferred %d", battery_level, transferred);
    if (transferred)
        report(ST_DFU_SUCCESS, MSG_DFU_FAIL, "");
    else
        report(ST_FAIL, MSG_DFU_FAIL, "nothing transferred");
}

void close(void)
{
    record("close");
    initialized = transferred = 0;
    callback = NULL;
    agent_path[0] = partner_path[0] = 0;
}
