/*
 * Simulated HID devices shared by the setupapi, hid, kernel32 and user32 stand-ins.
 *
 * The devices present are listed in the text file named by VALRIREX_HID_DEVICES, one HID
 * interface a line ('#' starts a comment):
 *
 *   <path> <usage page> <usage> <input len> <output len> <feature len> [<prefix>=<answer> ...]
 *
 * The path is written as Windows writes it (\\?\hid#vid_0951&pid_16be&mi_02&col01#...#{guid});
 * a "rev_XXXX" (hex) anywhere in it is the device's version number (HidD_GetAttributes), 0 when
 * there is none. Usage page and usage are hex, the lengths decimal. Each <prefix>=<answer> pair
 * (hex bytes) is a reply rule: a report written to any interface of the same device (VID and
 * PID) that starts with <prefix> queues <answer> as the next input report of the interface whose
 * line holds the rule; <answer>+<answer>... queues several in turn. The first rule of a line that
 * matches answers. HidD_GetFeature and HidD_GetInputReport on that interface give the last
 * such answer, as it stands, until the device is written to again; without one they give the
 * last report written under the report ID asked for. A line "> <path> <hex>" added while the program runs has that interface send
 * the input report <hex> once, as a key pressed on the device would. Every report written is appended, as hex, to the file named by
 * VALRIREX_HID_LOG (standard error when unset).
 */
#ifndef HIDSIM_H
#define HIDSIM_H

#include <ctype.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define HIDSIM_MAX_DEVICES 64
#define HIDSIM_MAX_RULES 16
#define HIDSIM_MAX_REPORT 1024

typedef int BOOL;

struct hidsim_rule {
    uint8_t prefix[HIDSIM_MAX_REPORT];
    int prefix_len;
    uint8_t answer[HIDSIM_MAX_REPORT];
    int answer_len;
    int chained; /* a further answer of the rule before it */
};

struct hidsim_device {
    char path[512];
    uint16_t vid, pid, usage_page, usage;
    int in_len, out_len, feature_len;
    int nrules;
    struct hidsim_rule rules[HIDSIM_MAX_RULES];
};

static inline int hidsim_hex(const char *s, uint8_t *out, int max)
{
    int n = 0;
    while (s[0] && s[1] && n < max) {
        unsigned v;
        if (sscanf(s, "%2x", &v) != 1) break;
        out[n++] = (uint8_t)v;
        s += 2;
    }
    return n;
}

static inline uint16_t hidsim_id(const char *path, const char *key)
{
    size_t klen = strlen(key);
    for (const char *p = path; *p; p++) {
        if (strncasecmp(p, key, klen) == 0) return (uint16_t)strtoul(p + klen, NULL, 16);
    }
    return 0;
}

/* Reads the device list; returns the number of devices, 0 when there is no list. */
static inline int hidsim_load(struct hidsim_device *devs, int max)
{
    const char *file = getenv("VALRIREX_HID_DEVICES");
    FILE *f = file ? fopen(file, "r") : NULL;
    if (!f) return 0;
    char line[8192];
    int n = 0;
    while (n < max && fgets(line, sizeof line, f)) {
        struct hidsim_device *d = &devs[n];
        char *save = NULL, *tok = strtok_r(line, " \t\r\n", &save);
        if (!tok || tok[0] == '#' || tok[0] == '>') continue;
        memset(d, 0, sizeof *d);
        snprintf(d->path, sizeof d->path, "%s", tok);
        unsigned up = 0, u = 0;
        char *f2 = strtok_r(NULL, " \t\r\n", &save), *f3 = strtok_r(NULL, " \t\r\n", &save);
        char *f4 = strtok_r(NULL, " \t\r\n", &save), *f5 = strtok_r(NULL, " \t\r\n", &save);
        char *f6 = strtok_r(NULL, " \t\r\n", &save);
        if (!f6) continue;
        sscanf(f2, "%x", &up);
        sscanf(f3, "%x", &u);
        d->usage_page = (uint16_t)up;
        d->usage = (uint16_t)u;
        d->in_len = atoi(f4);
        d->out_len = atoi(f5);
        d->feature_len = atoi(f6);
        d->vid = hidsim_id(d->path, "vid_");
        d->pid = hidsim_id(d->path, "pid_");
        while ((tok = strtok_r(NULL, " \t\r\n", &save)) && d->nrules < HIDSIM_MAX_RULES) {
            char *eq = strchr(tok, '=');
            if (!eq) continue;
            *eq = 0;
            char *answers = eq + 1, *answer;
            while ((answer = strsep(&answers, "+")) && d->nrules < HIDSIM_MAX_RULES) {
                struct hidsim_rule *r = &d->rules[d->nrules++];
                r->chained = answer != eq + 1;
                r->prefix_len = hidsim_hex(tok, r->prefix, HIDSIM_MAX_REPORT);
                r->answer_len = hidsim_hex(answer, r->answer, HIDSIM_MAX_REPORT);
            }
        }
        n++;
    }
    fclose(f);
    return n;
}

static inline int hidsim_find(struct hidsim_device *devs, int n, const char *path)
{
    for (int i = 0; i < n; i++) {
        if (strcasecmp(devs[i].path, path) == 0) return i;
    }
    return -1;
}

/* The log stays open (appending, a line at a time) while its name stays the same. */
static inline void hidsim_log(const char *fmt, ...)
{
    static pthread_mutex_t log_lock = PTHREAD_MUTEX_INITIALIZER;
    static FILE *log;
    static char log_name[512];
    const char *file = getenv("VALRIREX_HID_LOG");
    pthread_mutex_lock(&log_lock);
    if (file && *file && (!log || strcmp(file, log_name) != 0)) {
        if (log) fclose(log);
        log = fopen(file, "a");
        if (log) setvbuf(log, NULL, _IOLBF, 0);
        snprintf(log_name, sizeof log_name, "%s", file);
    }
    FILE *f = (file && *file) ? log : stderr;
    if (f) {
        va_list ap;
        va_start(ap, fmt);
        vfprintf(f, fmt, ap);
        va_end(ap);
    }
    pthread_mutex_unlock(&log_lock);
}

static inline void hidsim_log_report(const char *what, const char *path, const uint8_t *buf, int len)
{
    char hex[2 * HIDSIM_MAX_REPORT + 1];
    int n = len < HIDSIM_MAX_REPORT ? len : HIDSIM_MAX_REPORT;
    for (int i = 0; i < n; i++) sprintf(hex + 2 * i, "%02x", buf[i]);
    hex[2 * n] = 0;
    hidsim_log("%s %s %s\n", what, path, hex);
}

/* UTF-16 to UTF-8 (the paths are ASCII). */
static inline void hidsim_narrow(const uint16_t *w, char *out, size_t max)
{
    size_t i = 0;
    for (; w && w[i] && i + 1 < max; i++) out[i] = w[i] < 0x80 ? (char)w[i] : '?';
    out[i] = 0;
}

#endif
