/* Stand-in for the phone's coredll.dll: only the entry points that IxbeVio calls. Events are
 * real (a mutex and a condition); a port opened with CreateFile reads the file that the device
 * settings name for it ("port.COM4:=gps.nmea"); the OEM name, the input method's CLSID, the
 * keyboard rectangle and its locked flag come from the settings. See device.h. */
#include <errno.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include "device.h"

#define EVENT_BASE 0x100
#define FILE_BASE 0x200
#define MAX_HANDLES 64
#define WAIT_TIMEOUT 258
#define WAIT_FAILED (-1)
#define SPI_GETOEMINFO 258
#define SIPF_ON 1
#define SIPF_DOCKED 2
#define SIPF_LOCKED 4

typedef struct { int32_t left, top, right, bottom; } RECT32;
typedef struct {
    int32_t cbSize, fdwFlags;
    RECT32 rcVisibleDesktop, rcSipRect;
    int32_t dwImDataSize, pvImData;
} SIPINFO32;
typedef struct { int32_t DCBlength, BaudRate; } DCB_HEAD;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t changed = PTHREAD_COND_INITIALIZER;
static struct { int used, manual, signaled; } events[MAX_HANDLES];
static FILE *files[MAX_HANDLES];
static int sip_shown = 0;
static int32_t baud_rate = 9600;

/* ---- System information ---- */

int SystemParametersInfo(int action, int param, char *buffer, int winIni)
{
    char name[256];
    if (action != SPI_GETOEMINFO || !buffer || param <= 0 || !device_setting("oem_name", name, sizeof name))
        return 0;
    snprintf(buffer, (size_t)param, "%s", name);
    return 1;
}

/* ---- Software input panel ---- */

int SipShowIM(int status)
{
    sip_shown = (status & SIPF_ON) != 0;
    device_action(sip_shown ? "sip keyboard shown" : "sip keyboard hidden");
    return 1;
}

int SipGetInfo(SIPINFO32 *info)
{
    char rect[128];
    if (!info)
        return 0;
    memset(&info->rcVisibleDesktop, 0, sizeof info->rcVisibleDesktop);
    memset(&info->rcSipRect, 0, sizeof info->rcSipRect);
    if (device_setting("sip_rect", rect, sizeof rect))
        sscanf(rect, "%d,%d,%d,%d", &info->rcSipRect.left, &info->rcSipRect.top,
               &info->rcSipRect.right, &info->rcSipRect.bottom);
    info->fdwFlags = SIPF_DOCKED | (sip_shown ? SIPF_ON : 0) | (device_number("sip_locked", 0) ? SIPF_LOCKED : 0);
    return 1;
}

/* Writes the 16 bytes of the current input method's CLSID, set as sip_clsid in the usual
 * {xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx} form. */
int SipGetCurrentIM(uint8_t *clsid)
{
    char text[64];
    unsigned int data1, data2, data3, rest[8];
    const char *start;
    int i;
    if (!clsid || !device_setting("sip_clsid", text, sizeof text))
        return 0;
    start = text[0] == '{' ? text + 1 : text;
    if (sscanf(start, "%8x-%4x-%4x-%2x%2x-%2x%2x%2x%2x%2x%2x", &data1, &data2, &data3,
               &rest[0], &rest[1], &rest[2], &rest[3], &rest[4], &rest[5], &rest[6], &rest[7]) != 11)
        return 0;
    memcpy(clsid, &data1, 4);
    clsid[4] = (uint8_t)data2; clsid[5] = (uint8_t)(data2 >> 8);
    clsid[6] = (uint8_t)data3; clsid[7] = (uint8_t)(data3 >> 8);
    for (i = 0; i < 8; i++)
        clsid[8 + i] = (uint8_t)rest[i];
    return 1;
}

/* ---- Events ---- */

intptr_t CreateEvent(void *attributes, int manualReset, int initialState, void *name)
{
    int i;
    pthread_mutex_lock(&lock);
    for (i = 0; i < MAX_HANDLES && events[i].used; i++)
        ;
    if (i < MAX_HANDLES) {
        events[i].used = 1;
        events[i].manual = manualReset;
        events[i].signaled = initialState != 0;
    }
    pthread_mutex_unlock(&lock);
    return i < MAX_HANDLES ? EVENT_BASE + i : 0;
}

static int event_index(int32_t handle)
{
    int i = handle - EVENT_BASE;
    return i >= 0 && i < MAX_HANDLES && events[i].used ? i : -1;
}

/* dwFunc: 1 pulse, 2 reset, 3 set. */
int EventModify(int32_t handle, int func)
{
    int i, ok;
    pthread_mutex_lock(&lock);
    i = event_index(handle);
    ok = i >= 0;
    if (ok) {
        events[i].signaled = func != 2;
        pthread_cond_broadcast(&changed);
    }
    pthread_mutex_unlock(&lock);
    return ok;
}

int WaitForMultipleObjects(int count, const int32_t *handles, int waitAll, int milliseconds)
{
    struct timespec until;
    int result = WAIT_TIMEOUT, i;

    clock_gettime(CLOCK_REALTIME, &until);
    until.tv_sec += milliseconds / 1000;
    until.tv_nsec += (long)(milliseconds % 1000) * 1000000L;
    if (until.tv_nsec >= 1000000000L) {
        until.tv_sec++;
        until.tv_nsec -= 1000000000L;
    }

    pthread_mutex_lock(&lock);
    for (;;) {
        int valid = 0;
        for (i = 0; i < count; i++) {
            int e = event_index(handles[i]);
            if (e < 0)
                continue;
            valid++;
            if (events[e].signaled) {
                if (!events[e].manual)
                    events[e].signaled = 0;
                result = i;
                break;
            }
        }
        if (i < count || valid == 0) {
            if (valid == 0)
                result = WAIT_FAILED;
            break;
        }
        if (pthread_cond_timedwait(&changed, &lock, &until) == ETIMEDOUT) {
            result = WAIT_TIMEOUT;
            break;
        }
    }
    pthread_mutex_unlock(&lock);
    return result;
}

/* ---- Files and ports ---- */

intptr_t CreateFile(const char *name, uint32_t access, uint32_t share, void *security,
                    uint32_t disposition, uint32_t flags, void *template_file)
{
    char key[300], setting[1024], path[4096];
    FILE *file;
    int i;

    snprintf(key, sizeof key, "port.%s", name ? name : "");
    if (!name || !device_setting(key, setting, sizeof setting)) {
        errno = 2;
        return -1;
    }
    device_path(setting, path, sizeof path);
    file = fopen(path, "rb");
    if (!file) {
        errno = 2;
        return -1;
    }
    pthread_mutex_lock(&lock);
    for (i = 0; i < MAX_HANDLES && files[i]; i++)
        ;
    if (i < MAX_HANDLES)
        files[i] = file;
    pthread_mutex_unlock(&lock);
    if (i == MAX_HANDLES) {
        fclose(file);
        return -1;
    }
    return FILE_BASE + i;
}

static FILE *file_of(int32_t handle)
{
    int i = handle - FILE_BASE;
    return i >= 0 && i < MAX_HANDLES ? files[i] : NULL;
}

int ReadFile(int32_t handle, uint8_t *buffer, int count, int32_t *read, int overlapped)
{
    FILE *file = file_of(handle);
    *read = 0;
    if (!file)
        return 0;
    *read = (int32_t)fread(buffer, 1, (size_t)count, file);
    return 1;
}

int CloseHandle(int32_t handle)
{
    int ok = 0, e;
    pthread_mutex_lock(&lock);
    e = event_index(handle);
    if (e >= 0) {
        events[e].used = 0;
        ok = 1;
    } else if (file_of(handle)) {
        fclose(files[handle - FILE_BASE]);
        files[handle - FILE_BASE] = NULL;
        ok = 1;
    }
    pthread_mutex_unlock(&lock);
    return ok;
}

int GetCommState(int32_t handle, DCB_HEAD *dcb)
{
    if (!file_of(handle))
        return 0;
    dcb->BaudRate = baud_rate;
    return 1;
}

int SetCommState(int32_t handle, DCB_HEAD *dcb)
{
    if (!file_of(handle))
        return 0;
    baud_rate = dcb->BaudRate;
    device_action("port baud rate %d", baud_rate);
    return 1;
}

/* ---- Memory ---- */

void *LocalAlloc(int flags, int bytes)
{
    return calloc(1, (size_t)bytes);
}

void *LocalFree(void *memory)
{
    free(memory);
    return NULL;
}

/* ---- Power and backlight ---- */

int SetSystemPowerState(const uint16_t *state, int stateFlags, int options)
{
    device_action("power state on");
    return 0;
}

intptr_t SetPowerRequirement(const uint16_t *device, int deviceState, int deviceFlags,
                             void *systemState, int stateFlags)
{
    char name[64];
    device_utf8(device, name, sizeof name);
    device_action("backlight on (%s D%d)", name, deviceState);
    return 0x300;
}

int ReleasePowerRequirement(int32_t handle)
{
    device_action("backlight off");
    return 0;
}

/* ---- Sound ---- */

/* Plays a WAV file to its end: checks its RIFF/WAVE header. The phone's backslashes are path
 * separators. */
int PlaySound(const uint16_t *sound, void *module, int flags)
{
    char path[4096], header[12];
    FILE *file;
    size_t i;
    int ok;

    device_utf8(sound, path, sizeof path);
    for (i = 0; path[i]; i++)
        if (path[i] == '\\')
            path[i] = '/';
    file = fopen(path, "rb");
    if (!file)
        return 0;
    ok = fread(header, 1, sizeof header, file) == sizeof header &&
         memcmp(header, "RIFF", 4) == 0 && memcmp(header + 8, "WAVE", 4) == 0;
    fclose(file);
    if (ok)
        device_action("sound played %s", path);
    return ok;
}
