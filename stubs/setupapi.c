/*
 * Stand-in for setupapi.dll, the Windows device installer API: answers the device
 * enumeration calls of src/DeviceIO/USB.cs for the simulated machine of machine.h. Not part of
 * FendaLix itself. Device information sets hold the machine as it was when they were made.
 */
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>
#include "machine.h"

#define DIGCF_ALLCLASSES 0x04
#define DIGCF_DEVICEINTERFACE 0x10
#define SPDRP_DRIVER 0x09
#define REG_SZ 1
#define CR_SUCCESS 0
#define CR_NO_SUCH_DEVNODE 0x0D
#define CR_BUFFER_SMALL 0x1A
#define MAX_SETS 16
/* Handles lie above the 32-bit range, as they can in a 64-bit process. */
#define SET_HANDLE 0x100002000

typedef struct {
    uint32_t cbSize;
    unsigned char InterfaceClassGuid[16];
    uint32_t Flags;
    uintptr_t Reserved;
} SP_DEVICE_INTERFACE_DATA;

typedef struct {
    uint32_t cbSize;
    unsigned char ClassGuid[16];
    uint32_t DevInst;
    uintptr_t Reserved;
} SP_DEVINFO_DATA;

enum set_kind { SET_NONE, SET_HUBS, SET_USB_DEVICES, SET_USB_INTERFACES, SET_DISKS };

static struct set {
    int used;
    enum set_kind kind;
    struct machine machine;
} sets[MAX_SETS];

/* Reads a GUID as Windows lays it out in memory and writes it in its text form. */
static void guid_text(const unsigned char *g, char *buf)
{
    sprintf(buf, "{%08x-%04x-%04x-%02x%02x-%02x%02x%02x%02x%02x%02x}",
            g[0] | g[1] << 8 | g[2] << 16 | (unsigned)g[3] << 24, g[4] | g[5] << 8, g[6] | g[7] << 8,
            g[8], g[9], g[10], g[11], g[12], g[13], g[14], g[15]);
}

static void guid_bytes(const char *text, unsigned char *g)
{
    unsigned v[11];
    int i;
    sscanf(text, "{%8x-%4x-%4x-%2x%2x-%2x%2x%2x%2x%2x%2x}", &v[0], &v[1], &v[2], &v[3], &v[4], &v[5], &v[6], &v[7], &v[8], &v[9], &v[10]);
    for (i = 0; i < 4; i++)
        g[i] = v[0] >> (8 * i);
    g[4] = v[1], g[5] = v[1] >> 8, g[6] = v[2], g[7] = v[2] >> 8;
    for (i = 0; i < 8; i++)
        g[8 + i] = v[3 + i];
}

static struct set *find_set(intptr_t handle)
{
    intptr_t i = handle - SET_HANDLE;
    return i >= 0 && i < MAX_SETS && sets[i].used ? &sets[i] : NULL;
}

static int member_count(const struct set *s)
{
    if (s->kind == SET_HUBS)
        return 1;
    return s->kind == SET_NONE ? 0 : s->machine.count;
}

static int member_devinst(const struct set *s, int index)
{
    if (s->kind == SET_HUBS)
        return DEVINST_HUB;
    index = s->machine.drives[index].index;
    return s->kind == SET_DISKS ? DEVINST_DISK(index) : DEVINST_USB(index);
}

static void fill_devinfo(const struct set *s, int index, SP_DEVINFO_DATA *info)
{
    info->DevInst = member_devinst(s, index);
    guid_bytes(s->kind == SET_DISKS ? GUID_DISK_CLASS : GUID_USB_CLASS, info->ClassGuid);
}

WINAPI intptr_t SetupDiGetClassDevs(const unsigned char *guid, const char *enumerator, void *parent, int flags)
{
    int i;
    char text[40];
    enum set_kind kind = SET_NONE;
    (void)parent;
    if (flags & DIGCF_DEVICEINTERFACE) {
        guid_text(guid, text);
        if (!strcasecmp(text, GUID_HUB_INTERFACE))
            kind = SET_HUBS;
        else if (!strcasecmp(text, GUID_USB_INTERFACE))
            kind = SET_USB_INTERFACES;
        else if (!strcasecmp(text, GUID_DISK_INTERFACE))
            kind = SET_DISKS;
    } else if ((flags & DIGCF_ALLCLASSES) && enumerator && !strcasecmp(enumerator, "USB")) {
        kind = SET_USB_DEVICES;
    }
    for (i = 0; i < MAX_SETS; i++) {
        if (!sets[i].used) {
            sets[i].used = 1;
            sets[i].kind = kind;
            machine_read(&sets[i].machine);
            return SET_HANDLE + i;
        }
    }
    return -1;
}

WINAPI int SetupDiDestroyDeviceInfoList(intptr_t handle)
{
    struct set *s = find_set(handle);
    if (s)
        s->used = 0;
    return s != NULL;
}

WINAPI int SetupDiEnumDeviceInterfaces(intptr_t handle, void *devinfo, const unsigned char *guid, int index, SP_DEVICE_INTERFACE_DATA *data)
{
    struct set *s = find_set(handle);
    (void)devinfo;
    if (!s || s->kind == SET_USB_DEVICES || index < 0 || index >= member_count(s))
        return 0;
    memcpy(data->InterfaceClassGuid, guid, 16);
    data->Flags = 1;
    data->Reserved = index;
    return 1;
}

WINAPI int SetupDiGetDeviceInterfaceDetail(intptr_t handle, const SP_DEVICE_INTERFACE_DATA *data, char *detail, int size, int *required, SP_DEVINFO_DATA *devinfo)
{
    struct set *s = find_set(handle);
    char path[512];
    int index = (int)data->Reserved, need;
    if (!s || index >= member_count(s))
        return 0;
    if (s->kind == SET_HUBS)
        snprintf(path, sizeof path, "%s", HUB_PATH);
    else if (s->kind == SET_DISKS)
        disk_interface_path(&s->machine.drives[index], path, sizeof path);
    else
        usb_interface_path(&s->machine.drives[index], path, sizeof path);
    need = 4 + copy_string(path, detail ? detail + 4 : NULL, size - 4);
    if (required)
        *required = need;
    if (devinfo)
        fill_devinfo(s, index, devinfo);
    return need <= size;
}

WINAPI int SetupDiEnumDeviceInfo(intptr_t handle, int index, SP_DEVINFO_DATA *devinfo)
{
    struct set *s = find_set(handle);
    if (!s || index < 0 || index >= member_count(s))
        return 0;
    fill_devinfo(s, index, devinfo);
    return 1;
}

WINAPI int SetupDiGetDeviceRegistryProperty(intptr_t handle, const SP_DEVINFO_DATA *devinfo, int property, int *type, char *buffer, int size, int *required)
{
    char key[64];
    int need;
    if (!find_set(handle) || property != SPDRP_DRIVER)
        return 0;
    need = copy_string(driver_key(devinfo->DevInst, key, sizeof key), buffer, size);
    if (type)
        *type = REG_SZ;
    if (required)
        *required = need;
    return need <= size;
}

/* Writes the instance id of a device instance of machine m; 0 for none. */
static int instance_id(const struct machine *m, int devinst, char *buf, int size)
{
    const struct drive *d;
    if (devinst == DEVINST_HUB) {
        snprintf(buf, size, "USB\\ROOT_HUB20\\4&1C6EF2A3&0");
        return 1;
    }
    d = machine_drive(m, devinst & 0xFF);
    if (!d || devinst < DEVINST_USB(0) || devinst >= DEVINST_HUB)
        return 0;
    if (devinst >= DEVINST_DISK(0))
        disk_instance_id(d, buf, size);
    else
        usb_instance_id(d, buf, size);
    return 1;
}

WINAPI int SetupDiGetDeviceInstanceId(intptr_t handle, const SP_DEVINFO_DATA *devinfo, char *buffer, int size, int *required)
{
    struct set *s = find_set(handle);
    char id[256];
    int need;
    if (!s || !instance_id(&s->machine, devinfo->DevInst, id, sizeof id))
        return 0;
    need = copy_string(id, buffer, size);
    if (required)
        *required = need;
    return need <= size;
}

WINAPI int CM_Get_Parent(intptr_t *parent, int devinst, int flags)
{
    (void)flags;
    if (devinst >= DEVINST_DISK(0) && devinst < DEVINST_HUB)
        *parent = DEVINST_USB(devinst - DEVINST_DISK(0));
    else if (devinst >= DEVINST_USB(0) && devinst < DEVINST_DISK(0))
        *parent = DEVINST_HUB;
    else
        return CR_NO_SUCH_DEVNODE;
    return CR_SUCCESS;
}

WINAPI int CM_Get_Device_ID(intptr_t devinst, char *buffer, int size, int flags)
{
    struct machine m;
    char id[256];
    (void)flags;
    machine_read(&m);
    if (!instance_id(&m, (int)devinst, id, sizeof id))
        return CR_NO_SUCH_DEVNODE;
    return copy_string(id, buffer, size) <= size ? CR_SUCCESS : CR_BUFFER_SMALL;
}
