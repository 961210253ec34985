/*
 * Stand-in for the Windows side of the program's machine: reads the description of the
 * simulated drives (see machine.h) and names their devices the way Windows does.
 */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include "machine.h"

char *trim(char *s)
{
    char *end;
    while (isspace((unsigned char)*s))
        s++;
    end = s + strlen(s);
    while (end > s && isspace((unsigned char)end[-1]))
        *--end = 0;
    return s;
}

void machine_read(struct machine *m)
{
    char line[512];
    const char *path = getenv("FENDALIX_MACHINE");
    FILE *f = path ? fopen(path, "r") : NULL;
    m->count = 0;
    if (!f)
        return;
    while (m->count < MAX_DRIVES && fgets(line, sizeof line, f)) {
        char *field[10], *rest = line;
        int n = 0;
        struct drive *d = &m->drives[m->count];
        if (*trim(line) == '#')
            continue;
        while (n < 10 && rest) {
            char *bar = strchr(rest, '|');
            if (bar)
                *bar++ = 0;
            field[n++] = trim(rest);
            rest = bar;
        }
        if (n < 10)
            continue;
        d->index = atoi(field[0]);
        snprintf(d->model, sizeof d->model, "%s", field[1]);
        snprintf(d->firmware, sizeof d->firmware, "%s", field[2]);
        snprintf(d->serial, sizeof d->serial, "%s", field[3]);
        d->sectors = strtoull(field[4], NULL, 10);
        d->vid = strtoul(field[5], NULL, 16);
        d->pid = strtoul(field[6], NULL, 16);
        snprintf(d->usb_serial, sizeof d->usb_serial, "%s", field[7]);
        d->port = atoi(field[8]);
        d->letter = isalpha((unsigned char)field[9][0]) ? toupper((unsigned char)field[9][0]) : 0;
        m->count++;
    }
    fclose(f);
}

const struct drive *machine_drive(const struct machine *m, int index)
{
    int i;
    for (i = 0; i < m->count; i++)
        if (m->drives[i].index == index)
            return &m->drives[i];
    return NULL;
}

/* The root hub has as many ports as the highest port that a drive is described on. */
int machine_ports(const struct machine *m)
{
    int i, ports = 0;
    for (i = 0; i < m->count; i++)
        if (m->drives[i].port > ports)
            ports = m->drives[i].port;
    return ports;
}

const struct drive *machine_port(const struct machine *m, int port)
{
    int i;
    for (i = 0; i < m->count; i++)
        if (m->drives[i].port == port)
            return &m->drives[i];
    return NULL;
}

int copy_string(const char *s, char *buf, int size)
{
    int need = (int)strlen(s) + 1;
    if (buf && need <= size)
        memcpy(buf, s, need);
    return need;
}

/* Interface paths are the instance id in lower case, with # for \, under \\?\. */
static char *interface_path(const char *instance_id, const char *guid, char *buf, int size)
{
    char *p;
    snprintf(buf, size, "\\\\?\\%s#%s", instance_id, guid);
    for (p = buf + 4; *p; p++)
        *p = *p == '\\' ? '#' : tolower((unsigned char)*p);
    return buf;
}

char *usb_instance_id(const struct drive *d, char *buf, int size)
{
    snprintf(buf, size, "USB\\VID_%04X&PID_%04X\\%s", d->vid, d->pid, d->usb_serial);
    return buf;
}

char *usb_interface_path(const struct drive *d, char *buf, int size)
{
    char id[128];
    return interface_path(usb_instance_id(d, id, sizeof id), GUID_USB_INTERFACE, buf, size);
}

char *disk_instance_id(const struct drive *d, char *buf, int size)
{
    char *p;
    snprintf(buf, size, "USBSTOR\\DISK&VEN_&PROD_%s&REV_%s\\%s&0", d->model, d->firmware, d->usb_serial);
    for (p = buf; *p; p++)
        *p = *p == ' ' ? '_' : toupper((unsigned char)*p);
    return buf;
}

char *disk_interface_path(const struct drive *d, char *buf, int size)
{
    char id[256];
    return interface_path(disk_instance_id(d, id, sizeof id), GUID_DISK_INTERFACE, buf, size);
}

char *driver_key(int devinst, char *buf, int size)
{
    if (devinst >= DEVINST_DISK(0))
        snprintf(buf, size, "%s\\%04d", devinst == DEVINST_HUB ? GUID_USB_CLASS : GUID_DISK_CLASS, devinst - DEVINST_DISK(0));
    else
        snprintf(buf, size, "%s\\%04d", GUID_USB_CLASS, devinst - DEVINST_USB(0));
    return buf;
}

char *volume_name(const struct drive *d, char *buf, int size)
{
    snprintf(buf, size, "\\\\?\\Volume{5e7a1c00-%04x-11d0-94f2-00a0c91efb8b}\\", d->index);
    return buf;
}
