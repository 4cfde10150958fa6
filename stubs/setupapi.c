/* Stand-in for Windows' setupapi.dll, for the tests: one class of devices, held in memory. */
#include <errno.h>
#include <string.h>

#define DIF_PROPERTYCHANGE 0x12
#define DICS_ENABLE 1

typedef struct { int cbSize; char classGuid[16]; int devInst; void *reserved; } DevInfoData;
typedef struct { int cbSize, installFunction, stateChange, scope, hwProfile; } PropChangeParams;

static struct { char id[200]; int inUse, enabled, stateChange; } devices[16];
static int deviceCount;

static int fail(int error)
{
    errno = error;
    return 0;
}

void TestAddDevice(const char *id, int inUse)
{
    strcpy(devices[deviceCount].id, id);
    devices[deviceCount].inUse = inUse;
    devices[deviceCount++].enabled = 1;
}

int TestIsEnabled(const char *id)
{
    for (int i = 0; i < deviceCount; i++)
        if (strcmp(devices[i].id, id) == 0)
            return devices[i].enabled;
    return -1;
}

void *SetupDiGetClassDevs(void *classGuid, void *enumerator, void *parent, int flags)
{
    return devices;
}

int SetupDiEnumDeviceInfo(void *set, int index, DevInfoData *data)
{
    data->devInst = index;
    return data->cbSize == sizeof(DevInfoData) && index < deviceCount;
}

int SetupDiGetDeviceInstanceId(void *set, DevInfoData *data, char *id, int size, int *requiredSize)
{
    strcpy(id, devices[data->devInst].id);
    return 1;
}

int SetupDiSetClassInstallParams(void *set, DevInfoData *data, PropChangeParams *params, int size)
{
    if (size != sizeof(PropChangeParams) || params->cbSize != 8 || params->installFunction != DIF_PROPERTYCHANGE)
        return fail(EINVAL);
    devices[data->devInst].stateChange = params->stateChange;
    return 1;
}

int SetupDiCallClassInstaller(int function, void *set, DevInfoData *data)
{
    int enable = devices[data->devInst].stateChange == DICS_ENABLE;
    if (!enable && devices[data->devInst].inUse)
        return fail(EBUSY);
    devices[data->devInst].enabled = enable;
    return 1;
}

int SetupDiDestroyDeviceInfoList(void *set)
{
    return 1;
}
