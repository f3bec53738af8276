/*
 * Stand-in for hid.dll over the simulated HID devices (see hidsim.h). The handles are the ones
 * the kernel32 stand-in's CreateFile returned; its hidsim_* functions give the device behind
 * each handle.
 */
#define _GNU_SOURCE
#include "hidsim.h"
#include <dlfcn.h>
#include <errno.h>

typedef int (*handle_device_fn)(void *, struct hidsim_device *);
typedef int (*written_fn)(void *, const char *, const uint8_t *, int);
typedef int (*last_report_fn)(void *, uint8_t *, int);

struct hidd_attributes {
    uint32_t size;
    uint16_t vendor_id, product_id, version;
};

/* HIDP_CAPS as hid.dll fills it. */
struct hidp_caps {
    uint16_t usage, usage_page, input_len, output_len, feature_len;
    uint16_t reserved[17];
    uint16_t counts[10];
};

static const uint8_t hid_guid[16] = {
    0xb2, 0x55, 0x1e, 0x4d, 0x6f, 0xf1, 0xcf, 0x11, 0x88, 0xcb, 0x00, 0x11, 0x11, 0x00, 0x00, 0x30
};

static int device_of(void *handle, struct hidsim_device *dev)
{
    handle_device_fn fn = (handle_device_fn)dlsym(RTLD_DEFAULT, "hidsim_handle_device");
    if (fn && fn(handle, dev)) return 1;
    errno = 6; /* ERROR_INVALID_HANDLE */
    return 0;
}

void HidD_GetHidGuid(uint8_t *guid) { memcpy(guid, hid_guid, sizeof hid_guid); }

BOOL HidD_GetAttributes(void *handle, struct hidd_attributes *attributes)
{
    struct hidsim_device dev;
    if (!device_of(handle, &dev)) return 0;
    attributes->vendor_id = dev.vid;
    attributes->product_id = dev.pid;
    attributes->version = (uint16_t)hidsim_id(dev.path, "rev_");
    return 1;
}

/* The preparsed data is a copy of the device's description. */
BOOL HidD_GetPreparsedData(void *handle, void **preparsed)
{
    struct hidsim_device dev;
    if (!device_of(handle, &dev)) return 0;
    *preparsed = malloc(sizeof dev);
    memcpy(*preparsed, &dev, sizeof dev);
    return 1;
}

BOOL HidD_FreePreparsedData(void *preparsed)
{
    free(preparsed);
    return 1;
}

#define HIDP_STATUS_SUCCESS 0x00110000
#define HIDP_STATUS_INVALID_PREPARSED_DATA 0xC0110001

int32_t HidP_GetCaps(void *preparsed, struct hidp_caps *caps)
{
    if (!preparsed) return (int32_t)HIDP_STATUS_INVALID_PREPARSED_DATA;
    const struct hidsim_device *dev = preparsed;
    memset(caps, 0, sizeof *caps);
    caps->usage = dev->usage;
    caps->usage_page = dev->usage_page;
    caps->input_len = (uint16_t)dev->in_len;
    caps->output_len = (uint16_t)dev->out_len;
    caps->feature_len = (uint16_t)dev->feature_len;
    return HIDP_STATUS_SUCCESS;
}

static BOOL written(void *handle, const char *what, const uint8_t *buf, int len)
{
    written_fn fn = (written_fn)dlsym(RTLD_DEFAULT, "hidsim_written");
    if (fn && fn(handle, what, buf, len)) return 1;
    errno = 6;
    return 0;
}

static BOOL last_report(void *handle, uint8_t *buf, int len)
{
    last_report_fn fn = (last_report_fn)dlsym(RTLD_DEFAULT, "hidsim_last_report");
    if (fn && fn(handle, buf, len)) return 1;
    errno = 6;
    return 0;
}

BOOL HidD_SetFeature(void *handle, const uint8_t *buf, int len) { return written(handle, "feature", buf, len); }

BOOL HidD_SetOutputReport(void *handle, const uint8_t *buf, int len) { return written(handle, "output", buf, len); }

BOOL HidD_GetFeature(void *handle, uint8_t *buf, int len) { return last_report(handle, buf, len); }

BOOL HidD_GetInputReport(void *handle, uint8_t *buf, int len) { return last_report(handle, buf, len); }
