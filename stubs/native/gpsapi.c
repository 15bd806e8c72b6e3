/* Stand-in for the phone's gpsapi.dll (GPS Intermediate Driver): opening the device gives a
 * handle; the NMEA data itself is read from the virtual port (see coredll.c). */
#include <stdint.h>
#include "device.h"

intptr_t GPSOpenDevice(intptr_t newLocationData, intptr_t deviceStateChange, const char *deviceName, int flags)
{
    device_action("gps device opened");
    return 0x400;
}

int GPSCloseDevice(int32_t device)
{
    device_action("gps device closed");
    return 0;
}
