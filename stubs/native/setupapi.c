/*
 * Stand-in for setupapi.dll: enumerates the simulated HID devices listed in the file named by
 * VALRIREX_HID_DEVICES (see hidsim.h). A device information set is a snapshot of that list.
 */
#include "hidsim.h"
#include <errno.h>

#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_NO_MORE_ITEMS 259
#define REG_SZ 1

struct device_set {
    int count;
    struct hidsim_device devs[HIDSIM_MAX_DEVICES];
};

/* SP_DEVINFO_DATA and SP_DEVICE_INTERFACE_DATA as the program lays them out. */
struct devinfo_data {
    int32_t size;
    uint8_t class_guid[16];
    uint32_t dev_inst;
    void *reserved;
};

struct interface_data {
    int32_t size;
    uint8_t class_guid[16];
    int32_t flags;
    void *reserved;
};

static const uint8_t hid_guid[16] = {
    0xb2, 0x55, 0x1e, 0x4d, 0x6f, 0xf1, 0xcf, 0x11, 0x88, 0xcb, 0x00, 0x11, 0x11, 0x00, 0x00, 0x30
};

static void *class_devs(void)
{
    struct device_set *set = calloc(1, sizeof *set);
    set->count = hidsim_load(set->devs, HIDSIM_MAX_DEVICES);
    return set;
}

void *SetupDiGetClassDevsW(const uint8_t *guid, const uint16_t *enumerator, void *hwnd, uint32_t flags) { return class_devs(); }

void *SetupDiGetClassDevsA(const uint8_t *guid, const char *enumerator, void *hwnd, uint32_t flags) { return class_devs(); }

BOOL SetupDiDestroyDeviceInfoList(void *set)
{
    free(set);
    return 1;
}

BOOL SetupDiEnumDeviceInfo(struct device_set *set, uint32_t index, struct devinfo_data *data)
{
    if (!set || index >= (uint32_t)set->count) {
        errno = ERROR_NO_MORE_ITEMS;
        return 0;
    }
    memcpy(data->class_guid, hid_guid, 16);
    data->dev_inst = index + 1;
    return 1;
}

BOOL SetupDiEnumDeviceInterfaces(struct device_set *set, void *devinfo, const uint8_t *guid, uint32_t index, struct interface_data *data)
{
    if (!set || index >= (uint32_t)set->count) {
        errno = ERROR_NO_MORE_ITEMS;
        return 0;
    }
    data->size = sizeof *data;
    memcpy(data->class_guid, guid ? guid : hid_guid, 16);
    data->flags = 1; /* SPINT_ACTIVE */
    data->reserved = (void *)(intptr_t)index;
    return 1;
}

/* Writes the device path after the detail's 4-byte cbSize, in UTF-16 or in single bytes. */
static BOOL interface_detail(struct device_set *set, struct interface_data *data, uint8_t *detail, uint32_t size, uint32_t *required, int wide)
{
    int index = (int)(intptr_t)data->reserved;
    if (!set || index < 0 || index >= set->count) {
        errno = ERROR_NO_MORE_ITEMS;
        return 0;
    }
    const char *path = set->devs[index].path;
    size_t len = strlen(path) + 1;
    uint32_t need = 4 + (uint32_t)(wide ? 2 * len : len);
    if (required) *required = need;
    if (!detail || size < need) {
        errno = ERROR_INSUFFICIENT_BUFFER;
        return 0;
    }
    for (size_t i = 0; i < len; i++) {
        if (wide) {
            detail[4 + 2 * i] = (uint8_t)path[i];
            detail[5 + 2 * i] = 0;
        } else {
            detail[4 + i] = (uint8_t)path[i];
        }
    }
    return 1;
}

BOOL SetupDiGetDeviceInterfaceDetailW(struct device_set *set, struct interface_data *data, uint8_t *detail, uint32_t size, uint32_t *required, void *devinfo)
{
    return interface_detail(set, data, detail, size, required, 1);
}

BOOL SetupDiGetDeviceInterfaceDetailA(struct device_set *set, struct interface_data *data, uint8_t *detail, uint32_t size, uint32_t *required, void *devinfo)
{
    return interface_detail(set, data, detail, size, required, 0);
}

/* Every property reads as the device's hardware id, HID\VID_xxxx&PID_yyyy. */
static BOOL registry_property(struct device_set *set, struct devinfo_data *info, int32_t *type, uint8_t *buf, int32_t size, int32_t *required, int wide)
{
    int index = (int)info->dev_inst - 1;
    if (!set || index < 0 || index >= set->count) {
        errno = ERROR_NO_MORE_ITEMS;
        return 0;
    }
    char id[64];
    int len = snprintf(id, sizeof id, "HID\\VID_%04X&PID_%04X", set->devs[index].vid, set->devs[index].pid) + 1;
    int need = wide ? 2 * len : len;
    if (type) *type = REG_SZ;
    if (required) *required = need;
    if (!buf || size < need) {
        errno = ERROR_INSUFFICIENT_BUFFER;
        return 0;
    }
    for (int i = 0; i < len; i++) {
        if (wide) {
            buf[2 * i] = (uint8_t)id[i];
            buf[2 * i + 1] = 0;
        } else {
            buf[i] = (uint8_t)id[i];
        }
    }
    return 1;
}

BOOL SetupDiGetDeviceRegistryPropertyW(struct device_set *set, struct devinfo_data *info, uint32_t property, int32_t *type, uint8_t *buf, int32_t size, int32_t *required)
{
    return registry_property(set, info, type, buf, size, required, 1);
}

BOOL SetupDiGetDeviceRegistryPropertyA(struct device_set *set, struct devinfo_data *info, uint32_t property, int32_t *type, uint8_t *buf, int32_t size, int32_t *required)
{
    return registry_property(set, info, type, buf, size, required, 0);
}
