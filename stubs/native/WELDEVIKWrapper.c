/* Stand-in for WELDEVIKWrapper.dll, the webcam capture SDK wrapper. It keeps the video format
 * and the commands it is sent, reports ready once started, and while started feeds the callback
 * a made-up YUY2 frame (every byte the frame number) at the requested frame rate until Stop. */
#include <pthread.h>
#include <stdbool.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

typedef int (*weldevik_frame_cb)(void *data, int length);

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static bool initialized, running;
static int cur_width = 640, cur_height = 480;
static float cur_rate = 30.0f;
static char cur_fourcc[5] = "YUY2";

bool Initialize(const char *app_dir, const char *store_dir)
{
    fprintf(stderr, "WELDEVIK: Initialize(%s, %s)\n", app_dir ? app_dir : "", store_dir ? store_dir : "");
    pthread_mutex_lock(&lock);
    initialized = true;
    pthread_mutex_unlock(&lock);
    return true;
}

static void set_format(int width, int height, float rate, const char *fourcc)
{
    cur_width = width;
    cur_height = height;
    cur_rate = rate;
    if (fourcc) {
        strncpy(cur_fourcc, fourcc, 4);
        cur_fourcc[4] = 0;
    }
}

/* Returns only after Stop, as the SDK's capture loop does. */
bool Start(int cam_id, int api, const char *friendly_name, const char *sym_link, int width, int height,
           float frame_rate, const char *codec, weldevik_frame_cb cb)
{
    pthread_mutex_lock(&lock);
    if (!initialized || running || width <= 0 || height <= 0 || frame_rate <= 0) {
        pthread_mutex_unlock(&lock);
        return false;
    }
    set_format(width, height, frame_rate, codec);
    running = true;
    pthread_mutex_unlock(&lock);
    fprintf(stderr, "WELDEVIK: Start(%d, %d, %s, %s, %dx%d@%.2f %s)\n", cam_id, api, friendly_name ? friendly_name : "",
            sym_link ? sym_link : "", width, height, frame_rate, codec ? codec : "");

    unsigned char frame_no = 0;
    for (;;) {
        pthread_mutex_lock(&lock);
        bool go = running;
        int length = cur_width * cur_height * 2;
        useconds_t period = (useconds_t)(1000000.0f / cur_rate);
        pthread_mutex_unlock(&lock);
        if (!go)
            break;
        unsigned char *frame = malloc(length);
        if (frame) {
            memset(frame, frame_no++, length);
            if (cb)
                cb(frame, length);
            free(frame);
        }
        usleep(period);
    }
    return true;
}

bool Stop(void)
{
    pthread_mutex_lock(&lock);
    bool was_running = running;
    running = false;
    pthread_mutex_unlock(&lock);
    fprintf(stderr, "WELDEVIK: Stop -> %d\n", was_running);
    return was_running;
}

bool CommandBoolean(int type, int is_on)
{
    fprintf(stderr, "WELDEVIK: CommandBoolean(%d, %d)\n", type, is_on);
    return initialized;
}

bool CommandInt(int type, int value)
{
    fprintf(stderr, "WELDEVIK: CommandInt(%d, %d)\n", type, value);
    return initialized;
}

bool GetCurrentVideoFormat(int *width, int *height, float *frame_rate, char *fourcc)
{
    pthread_mutex_lock(&lock);
    *width = cur_width;
    *height = cur_height;
    *frame_rate = cur_rate;
    memcpy(fourcc, cur_fourcc, 4);
    pthread_mutex_unlock(&lock);
    return initialized;
}

bool SetCurrentVideoFormat(int width, int height, float frame_rate, const char *fourcc)
{
    if (width <= 0 || height <= 0 || frame_rate <= 0 || !fourcc || strlen(fourcc) != 4)
        return false;
    pthread_mutex_lock(&lock);
    set_format(width, height, frame_rate, fourcc);
    pthread_mutex_unlock(&lock);
    fprintf(stderr, "WELDEVIK: SetCurrentVideoFormat(%dx%d@%.2f %s)\n", width, height, frame_rate, fourcc);
    return true;
}

bool WELDEVIKIsReady(void)
{
    pthread_mutex_lock(&lock);
    bool ready = initialized && running;
    pthread_mutex_unlock(&lock);
    return ready;
}
