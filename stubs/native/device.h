/* Stand-in for the phone behind IxbeVio's P/Invoke calls: shared part of the native stand-ins.
 * Values come from one key=value device settings file, named by IXBEVIO_DEVICE_SETTINGS or
 * else device.conf beside the library; each action that changes the phone is written to
 * standard error as one line starting with "device:". Handles are 32-bit values, as on the
 * phone. */
#ifndef IXBEVIO_DEVICE_H
#define IXBEVIO_DEVICE_H

#include <stddef.h>
#include <stdint.h>

/* Copies the setting's value into value; returns 0 when the key is not set. */
int device_setting(const char *key, char *value, size_t size);
/* The setting as a number, or fallback when it is not set. */
long device_number(const char *key, long fallback);
/* Resolves a path of the settings file relative to the file's folder. */
void device_path(const char *path, char *resolved, size_t size);
/* Writes one "device: ..." line to standard error. */
void device_action(const char *format, ...);
/* UTF-16 text of the phone's API to UTF-8. */
void device_utf8(const uint16_t *text, char *out, size_t size);

#endif
