/* Stand-in for the phone behind IxbeVio's P/Invoke calls: reads the device settings file and
 * writes the "device:" lines. See device.h. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include "device.h"

static void settings_file(char *path, size_t size)
{
    const char *named = getenv("IXBEVIO_DEVICE_SETTINGS");
    Dl_info info;
    if (named && *named) {
        snprintf(path, size, "%s", named);
    } else if (dladdr((void *)settings_file, &info) && info.dli_fname) {
        const char *slash = strrchr(info.dli_fname, '/');
        int length = slash ? (int)(slash - info.dli_fname) : 1;
        snprintf(path, size, "%.*s/device.conf", length, slash ? info.dli_fname : ".");
    } else {
        snprintf(path, size, "device.conf");
    }
}

int device_setting(const char *key, char *value, size_t size)
{
    char path[4096], line[4096];
    size_t key_length = strlen(key);
    int found = 0;
    FILE *file;

    settings_file(path, sizeof path);
    file = fopen(path, "r");
    if (!file)
        return 0;
    while (!found && fgets(line, sizeof line, file)) {
        line[strcspn(line, "\r\n")] = 0;
        if (strncmp(line, key, key_length) == 0 && line[key_length] == '=') {
            snprintf(value, size, "%s", line + key_length + 1);
            found = 1;
        }
    }
    fclose(file);
    return found;
}

long device_number(const char *key, long fallback)
{
    char value[64];
    return device_setting(key, value, sizeof value) ? strtol(value, NULL, 0) : fallback;
}

void device_path(const char *path, char *resolved, size_t size)
{
    char file[4096];
    const char *slash;

    settings_file(file, sizeof file);
    slash = strrchr(file, '/');
    if (path[0] == '/' || !slash)
        snprintf(resolved, size, "%s", path);
    else
        snprintf(resolved, size, "%.*s/%s", (int)(slash - file), file, path);
}

void device_action(const char *format, ...)
{
    va_list args;
    va_start(args, format);
    fputs("device: ", stderr);
    vfprintf(stderr, format, args);
    fputc('\n', stderr);
    fflush(stderr);
    va_end(args);
}

void device_utf8(const uint16_t *text, char *out, size_t size)
{
    size_t n = 0;
    if (size == 0)
        return;
    for (; text && *text && n + 4 < size; text++) {
        uint16_t c = *text;
        if (c < 0x80) {
            out[n++] = (char)c;
        } else if (c < 0x800) {
            out[n++] = (char)(0xC0 | (c >> 6));
            out[n++] = (char)(0x80 | (c & 0x3F));
        } else {
            out[n++] = (char)(0xE0 | (c >> 12));
            out[n++] = (char)(0x80 | ((c >> 6) & 0x3F));
            out[n++] = (char)(0x80 | (c & 0x3F));
        }
    }
    out[n] = 0;
}
