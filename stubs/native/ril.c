/* Stand-in for the phone's ril.dll (radio interface layer): each request answers at once
 * through the result callback, with the cell tower (cell_id, lac, mcc, mnc) and the IMEI (imei)
 * of the device settings. */
#include <stdint.h>
#include <string.h>
#include "device.h"

#define RIL_RESULT_OK 1
#define MAXLENGTH_EQUIPINFO 128

typedef void (*RESULT_CALLBACK)(int32_t code, int32_t commandID, const void *data, int32_t size, int32_t param);

typedef struct {
    int32_t cbSize, dwParams, dwMobileCountryCode, dwMobileNetworkCode, dwLocationAreaCode, dwCellID;
    int32_t rest[13];
    uint8_t BCCH[48], NMR[16];
} RILCELLTOWERINFO32;

typedef struct {
    int32_t cbSize, dwParams;
    uint16_t szManufacturer[MAXLENGTH_EQUIPINFO], szModel[MAXLENGTH_EQUIPINFO];
    uint16_t szRevision[MAXLENGTH_EQUIPINFO], szSerialNumber[MAXLENGTH_EQUIPINFO];
} RILEQUIPMENTINFO32;

static RESULT_CALLBACK result_callback;
static int32_t callback_param;
static int32_t next_command = 1;

int32_t RIL_Initialize(int32_t index, RESULT_CALLBACK result, void *notify, int32_t classes, int32_t param, intptr_t *ril)
{
    result_callback = result;
    callback_param = param;
    *ril = 0x500;
    return 0;
}

int32_t RIL_GetCellTowerInfo(intptr_t ril)
{
    RILCELLTOWERINFO32 info;
    int32_t command = next_command++;
    memset(&info, 0, sizeof info);
    info.cbSize = sizeof info;
    info.dwParams = 0xF;
    info.dwMobileCountryCode = (int32_t)device_number("mcc", 0);
    info.dwMobileNetworkCode = (int32_t)device_number("mnc", 0);
    info.dwLocationAreaCode = (int32_t)device_number("lac", 0);
    info.dwCellID = (int32_t)device_number("cell_id", 0);
    if (result_callback)
        result_callback(RIL_RESULT_OK, command, &info, sizeof info, callback_param);
    return command;
}

int32_t RIL_GetEquipmentInfo(intptr_t ril)
{
    RILEQUIPMENTINFO32 info;
    char imei[MAXLENGTH_EQUIPINFO];
    int32_t command = next_command++;
    size_t i;
    memset(&info, 0, sizeof info);
    info.cbSize = sizeof info;
    if (device_setting("imei", imei, sizeof imei))
        for (i = 0; imei[i] && i < MAXLENGTH_EQUIPINFO - 1; i++)
            info.szSerialNumber[i] = (uint8_t)imei[i];
    if (result_callback)
        result_callback(RIL_RESULT_OK, command, &info, sizeof info, callback_param);
    return command;
}

int32_t RIL_Deinitialize(intptr_t ril)
{
    result_callback = 0;
    return 0;
}
