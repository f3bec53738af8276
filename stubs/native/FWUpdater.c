/* Stand-in for the vendor's FWUpdater.dll (also imported as HasteWirelessUpdater\FWUpdater.dll
 * and Haste2WirelessFWUpdate\FWUpdater.dll): the firmware-file flasher of the wireless mice.
 * It has no device to flash: it records the image path it is given, walks the callback through
 * states 1..10 with progress 0..100, and succeeds only when the image file can be read. The
 * path is a Windows one: its backslashes are read as slashes, as MONO_IOMAP=all does. */
#include <errno.h>
#include <stdio.h>
#include <stdint.h>

typedef void (*fwu_progress_cb)(int state, int progress);

static uint32_t last_error;

int FWU_Update(const char *fw_path, fwu_progress_cb cb)
{
    char path[4096];
    snprintf(path, sizeof path, "%s", fw_path ? fw_path : "");
    for (char *c = path; *c; c++)
        if (*c == '\\')
            *c = '/';
    FILE *f = fw_path ? fopen(path, "rb") : NULL;
    long size = -1;
    if (f) {
        if (fseek(f, 0, SEEK_END) == 0)
            size = ftell(f);
        fclose(f);
    }
    fprintf(stderr, "FWUpdater: FWU_Update(%s) size %ld\n", fw_path ? fw_path : "(null)", size);
    if (size < 0) {
        last_error = 2; /* ERROR_FILE_NOT_FOUND */
        return 0;
    }
    for (int state = 1; state <= 10; state++)
        for (int progress = 0; progress <= 100; progress += 25)
            if (cb)
                cb(state, progress);
    last_error = 0;
    return 1;
}

uint32_t FWU_Get_FW_ErrorCode(void)
{
    return last_error;
}
