/* Stand-in for AitUVCExtApiWrapper.dll, the camera ISP extension-unit library. A device is opened
 * by its DirectShow path (UTF-16, as Mono passes CharSet.Unicode strings here); the library keeps
 * the HDR state of each path, set by the command FF 02 <on> 00 00 00 00 00. Every command is
 * printed to stderr and echoed into the reply buffer. All calls return 0 on success. */
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define MAX_DEVICES 16
#define MAX_PATH_CHARS 260

typedef struct {
    uint16_t path[MAX_PATH_CHARS];
    int hdr;
} Device;

static Device devices[MAX_DEVICES];
static int device_count;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static int path_equal(const uint16_t *a, const uint16_t *b)
{
    while (*a && *a == *b) {
        a++;
        b++;
    }
    return *a == *b;
}

static void print_path(const uint16_t *p)
{
    for (; *p; p++)
        fputc(*p < 128 ? (char)*p : '?', stderr);
}

int OpenDeviceByPath(const uint16_t *path, void **handle)
{
    if (!path || !handle || !path[0])
        return -1;
    pthread_mutex_lock(&lock);
    Device *dev = NULL;
    for (int i = 0; i < device_count; i++)
        if (path_equal(devices[i].path, path))
            dev = &devices[i];
    if (!dev && device_count < MAX_DEVICES) {
        dev = &devices[device_count++];
        int n = 0;
        while (path[n] && n < MAX_PATH_CHARS - 1) {
            dev->path[n] = path[n];
            n++;
        }
        dev->path[n] = 0;
    }
    pthread_mutex_unlock(&lock);
    if (!dev)
        return -1;
    *handle = dev;
    return 0;
}

int IspCommand(void *handle, const uint8_t *cmd_in, uint8_t *cmd_out)
{
    Device *dev = handle;
    if (!dev || !cmd_in || !cmd_out)
        return -1;
    pthread_mutex_lock(&lock);
    if (cmd_in[0] == 0xFF && cmd_in[1] == 0x02)
        dev->hdr = cmd_in[2] != 0;
    memcpy(cmd_out, cmd_in, 8);
    fprintf(stderr, "AitUVC: ");
    print_path(dev->path);
    fprintf(stderr, " cmd %02X %02X %02X %02X %02X %02X %02X %02X, HDR %s\n", cmd_in[0], cmd_in[1], cmd_in[2],
            cmd_in[3], cmd_in[4], cmd_in[5], cmd_in[6], cmd_in[7], dev->hdr ? "on" : "off");
    pthread_mutex_unlock(&lock);
    return 0;
}

void CloseDevice(void *handle)
{
    (void)handle;
}
