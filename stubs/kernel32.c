/*
 * Stand-in for kernel32.dll: the INI file calls of src/MptoolAddon/IniFileReader.cs, and the
 * device and volume calls of src/DeviceIO/USB.cs and src/DiskUtil/DiskIO.cs on the simulated
 * machine of machine.h. Not part of FendaLix itself. Handles hold the machine as it was when
 * they were opened.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include "machine.h"

/* ---- INI files ---- */

/* Gives the section name of a "[name]" line, or NULL for another line; changes the line. */
static char *section_name(char *line)
{
    char *s = trim(line), *end;
    if (*s != '[' || !(end = strchr(s, ']')))
        return NULL;
    *end = 0;
    return trim(s + 1);
}

/* Gives the value of a "key=value" line for that key, or NULL; changes the line. */
static char *key_value(char *line, const char *key)
{
    char *eq = strchr(line, '=');
    if (!eq)
        return NULL;
    *eq = 0;
    return strcasecmp(trim(line), key) ? NULL : trim(eq + 1);
}

/* Windows paths separate folders with \ as well as /. */
static FILE *open_file(const char *path, const char *mode)
{
    char host[4096], *p;
    snprintf(host, sizeof host, "%s", path);
    for (p = host; *p; p++)
        if (*p == '\\')
            *p = '/';
    return fopen(host, mode);
}

WINAPI int GetPrivateProfileString(const char *section, const char *key, const char *def, char *buf, int size, const char *path)
{
    char line[4096], *name, *value;
    const char *found = def ? def : "";
    int in_section = 0, n;
    FILE *f = open_file(path, "r");
    while (f && fgets(line, sizeof line, f)) {
        if ((name = section_name(line)) != NULL)
            in_section = !strcasecmp(name, section);
        else if (in_section && (value = key_value(line, key)) != NULL) {
            found = value;
            break;
        }
    }
    n = (int)strlen(found);
    if (n > size - 1)
        n = size - 1;
    if (n >= 0) {
        memmove(buf, found, n);
        buf[n] = 0;
    }
    if (f)
        fclose(f);
    return n < 0 ? 0 : n;
}

/* Ends the output line when the text written so far does not end with one. */
static void end_line(FILE *out, const char *last)
{
    if (last && *last && last[strlen(last) - 1] != '\n')
        fputs("\r\n", out);
}

WINAPI long WritePrivateProfileString(const char *section, const char *key, const char *value, const char *path)
{
    char **lines = NULL, *line = NULL, *copy, *name;
    size_t cap = 0;
    int count = 0, i, in_section = 0, found = 0, key_line = -1, insert_after = -1, written = 0;
    FILE *f;
    if (!section || !key || !value)
        return 0;
    if ((f = open_file(path, "r")) != NULL) {
        while (getline(&line, &cap, f) >= 0) {
            lines = realloc(lines, (count + 1) * sizeof *lines);
            lines[count++] = strdup(line);
        }
        fclose(f);
    }
    /* Only the first section of that name counts. The key replaces its line there, or else
       follows the section's last line that is not blank. */
    for (i = 0; i < count; i++) {
        copy = strdup(lines[i]);
        if ((name = section_name(copy)) != NULL) {
            in_section = !found && !strcasecmp(name, section);
            if (in_section) {
                found = 1;
                insert_after = i;
            }
        } else if (in_section && *trim(copy)) {
            insert_after = i;
            if (key_line < 0 && key_value(copy, key))
                key_line = i;
        }
        free(copy);
    }
    if ((f = open_file(path, "w")) != NULL) {
        for (i = 0; i < count; i++) {
            if (i == key_line)
                fprintf(f, "%s=%s\r\n", key, value);
            else
                fputs(lines[i], f);
            if (i == insert_after && key_line < 0) {
                end_line(f, lines[i]);
                fprintf(f, "%s=%s\r\n", key, value);
            }
        }
        if (!found) {
            end_line(f, count ? lines[count - 1] : NULL);
            fprintf(f, "[%s]\r\n%s=%s\r\n", section, key, value);
        }
        written = fclose(f) == 0;
    }
    for (i = 0; i < count; i++)
        free(lines[i]);
    free(lines);
    free(line);
    return written;
}

/* ---- Devices and volumes ---- */

#define IOCTL_USB_GET_NODE_INFORMATION 0x220408
#define IOCTL_USB_GET_NODE_CONNECTION_INFORMATION_EX 0x220448
#define IOCTL_USB_GET_NODE_CONNECTION_DRIVERKEY_NAME 0x220420
#define DFP_GET_VERSION 0x00074080
#define DFP_RECEIVE_DRIVE_DATA 0x0007c088
#define IOCTL_STORAGE_GET_DEVICE_NUMBER 0x002D1080
#define FILE_DEVICE_DISK 7
#define ATA_IDENTIFY 0xEC
#define MAX_HANDLES 64
/* Handles lie above the 32-bit range, as they can in a 64-bit process. */
#define FILE_HANDLE 0x100001000

enum handle_kind { HANDLE_HUB = 1, HANDLE_DISK, HANDLE_VOLUME, HANDLE_FIND_VOLUME };

static struct handle {
    enum handle_kind kind;
    struct machine machine;
    int drive;  /* index into machine.drives, or the next volume to find */
} handles[MAX_HANDLES];

static intptr_t open_handle(enum handle_kind kind, const struct machine *m, int drive)
{
    int i;
    for (i = 0; i < MAX_HANDLES; i++) {
        if (!handles[i].kind) {
            handles[i].kind = kind;
            handles[i].machine = *m;
            handles[i].drive = drive;
            return FILE_HANDLE + i;
        }
    }
    return -1;
}

static struct handle *find_handle(intptr_t h, enum handle_kind kind)
{
    intptr_t i = h - FILE_HANDLE;
    return i >= 0 && i < MAX_HANDLES && handles[i].kind == kind ? &handles[i] : NULL;
}

WINAPI intptr_t CreateFile(const char *name, unsigned access, int share, void *security, int disposition, int flags, void *template_file)
{
    struct machine m;
    char path[512];
    int i, number = -1;
    (void)access, (void)share, (void)security, (void)disposition, (void)flags, (void)template_file;
    if (!name)
        return -1;
    machine_read(&m);
    if (!strncasecmp(name, "\\\\.\\PhysicalDrive", 17) && sscanf(name + 17, "%d", &number) != 1)
        number = -1;
    if (!strcasecmp(name, HUB_PATH))
        return open_handle(HANDLE_HUB, &m, -1);
    for (i = 0; i < m.count; i++) {
        if (number == m.drives[i].index || !strcasecmp(name, disk_interface_path(&m.drives[i], path, sizeof path)))
            return open_handle(HANDLE_DISK, &m, i);
        /* A volume opens by its name without the trailing backslash. */
        volume_name(&m.drives[i], path, sizeof path);
        path[strlen(path) - 1] = 0;
        if (m.drives[i].letter && !strcasecmp(name, path))
            return open_handle(HANDLE_VOLUME, &m, i);
    }
    return -1;
}

WINAPI int CloseHandle(intptr_t h)
{
    intptr_t i = h - FILE_HANDLE;
    if (i < 0 || i >= MAX_HANDLES || !handles[i].kind)
        return 0;
    handles[i].kind = 0;
    return 1;
}

/* Identify strings hold two characters a word, the first in the high byte, padded with spaces. */
static void identify_string(unsigned char *at, const char *s, int size)
{
    int i;
    for (i = 0; i < size; i++)
        at[i ^ 1] = i < (int)strlen(s) ? s[i] : ' ';
}

static void put32(unsigned char *at, uint32_t v)
{
    at[0] = v, at[1] = v >> 8, at[2] = v >> 16, at[3] = v >> 24;
}

static int hub_control(const struct machine *m, int code, const unsigned char *in, unsigned char *out, int out_size, int *returned)
{
    int port = in ? in[0] | in[1] << 8 | in[2] << 16 | in[3] << 24 : 0;
    const struct drive *d = machine_port(m, port);
    char key[64];
    int need;
    switch (code) {
    case IOCTL_USB_GET_NODE_INFORMATION:
        /* NodeType, then the hub descriptor: length, type, number of ports, ... */
        if (out_size < 76)
            return 0;
        memset(out, 0, 76);
        out[4] = 9, out[5] = 0x29, out[6] = machine_ports(m);
        *returned = 76;
        return 1;
    case IOCTL_USB_GET_NODE_CONNECTION_INFORMATION_EX:
        if (out_size < 35 || port < 1 || port > machine_ports(m))
            return 0;
        memset(out + 4, 0, 31);
        if (d) {
            /* Device descriptor at 4, then configuration, speed, hub flag, address, pipes, status. */
            out[4] = 18, out[5] = 1, out[7] = 2;
            out[12] = d->vid, out[13] = d->vid >> 8, out[14] = d->pid, out[15] = d->pid >> 8;
            out[18] = 1, out[19] = 2, out[20] = 3, out[21] = 1;
            out[22] = 1, out[23] = 2, out[25] = port, out[27] = 2;
            out[31] = 1;
        }
        *returned = 35;
        return 1;
    case IOCTL_USB_GET_NODE_CONNECTION_DRIVERKEY_NAME:
        if (!d || out_size < 8)
            return 0;
        need = 8 + copy_string(driver_key(DEVINST_USB(d->index), key, sizeof key), (char *)out + 8, out_size - 8);
        put32(out + 4, need);
        *returned = need <= out_size ? need : 8;
        return need <= out_size;
    }
    return 0;
}

static int disk_control(const struct handle *h, int code, const unsigned char *in, unsigned char *out, int out_size, int *returned)
{
    const struct drive *d = &h->machine.drives[h->drive];
    unsigned char *id = out + 16;
    switch (code) {
    case IOCTL_STORAGE_GET_DEVICE_NUMBER:
        if (out_size < 12)
            return 0;
        put32(out, FILE_DEVICE_DISK);
        put32(out + 4, d->index);
        put32(out + 8, h->kind == HANDLE_VOLUME);
        *returned = 12;
        return 1;
    case DFP_GET_VERSION:
        if (h->kind != HANDLE_DISK || out_size < 24)
            return 0;
        /* Version, revision, reserved, device map, then capabilities: bit 0 is identify. */
        memset(out, 0, 24);
        out[0] = 1, out[1] = 1, out[3] = 1, out[4] = 1;
        *returned = 24;
        return 1;
    case DFP_RECEIVE_DRIVE_DATA:
        /* The command register is at byte 10 of the input; the sector follows a 16-byte header. */
        if (h->kind != HANDLE_DISK || !in || in[10] != ATA_IDENTIFY || out_size < 16 + 512)
            return 0;
        memset(out, 0, 16 + 512);
        put32(out, 512);
        id[0] = 0x40;
        identify_string(id + 20, d->serial, 20);
        identify_string(id + 46, d->firmware, 8);
        identify_string(id + 54, d->model, 40);
        /* Words 60-61 count at most 0x0FFFFFFF sectors; words 100-103 hold the full count. */
        put32(id + 120, d->sectors > 0x0FFFFFFF ? 0x0FFFFFFF : (uint32_t)d->sectors);
        put32(id + 200, (uint32_t)d->sectors);
        put32(id + 204, (uint32_t)(d->sectors >> 32));
        *returned = 16 + 512;
        return 1;
    }
    return 0;
}

WINAPI int DeviceIoControl(intptr_t h, int code, void *in, int in_size, void *out, int out_size, int *returned, void *overlapped)
{
    struct handle *hub = find_handle(h, HANDLE_HUB), *disk = find_handle(h, HANDLE_DISK);
    int ignored;
    (void)in_size, (void)overlapped;
    if (!disk)
        disk = find_handle(h, HANDLE_VOLUME);
    if (!returned)
        returned = &ignored;
    *returned = 0;
    if (!out)
        return 0;
    if (hub)
        return hub_control(&hub->machine, code, in, out, out_size, returned);
    return disk ? disk_control(disk, code, in, out, out_size, returned) : 0;
}

/* Volumes are listed in the order of their drives in the description. */
static int next_volume(struct handle *h, char *buf, int size)
{
    char name[128];
    const struct machine *m = &h->machine;
    while (h->drive < m->count && !m->drives[h->drive].letter)
        h->drive++;
    if (h->drive >= m->count)
        return 0;
    return copy_string(volume_name(&m->drives[h->drive++], name, sizeof name), buf, size) <= size;
}

WINAPI intptr_t FindFirstVolume(char *buf, int size)
{
    struct machine m;
    intptr_t h;
    machine_read(&m);
    h = open_handle(HANDLE_FIND_VOLUME, &m, 0);
    if (h != -1 && !next_volume(find_handle(h, HANDLE_FIND_VOLUME), buf, size)) {
        CloseHandle(h);
        return -1;
    }
    return h;
}

WINAPI int FindNextVolume(intptr_t h, char *buf, int size)
{
    struct handle *find = find_handle(h, HANDLE_FIND_VOLUME);
    return find && next_volume(find, buf, size);
}

WINAPI int FindVolumeClose(intptr_t h)
{
    return find_handle(h, HANDLE_FIND_VOLUME) && CloseHandle(h);
}

/* The mount point list ends with an empty string. */
WINAPI int GetVolumePathNamesForVolumeName(const char *volume, char *buf, int size, int *returned)
{
    struct machine m;
    char name[128];
    int i;
    machine_read(&m);
    for (i = 0; i < m.count; i++) {
        if (m.drives[i].letter && !strcasecmp(volume, volume_name(&m.drives[i], name, sizeof name))) {
            *returned = 5;
            if (size < 5)
                return 0;
            memcpy(buf, (char[]){m.drives[i].letter, ':', '\\', 0, 0}, 5);
            return 1;
        }
    }
    return 0;
}
