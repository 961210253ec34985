/*
 * Stand-in for the Windows side of the program's machine: the simulated drives that the
 * stand-ins for setupapi.dll and kernel32.dll answer for. Not part of FendaLix itself.
 *
 * The machine is described in the plain-text file named by FENDALIX_MACHINE, read again at
 * every call that enumerates or opens a device, one drive a line:
 *   drive | model | firmware | serial | sectors | vid | pid | usb serial | port | volume
 * drive is N of \\.\PhysicalDriveN, vid and pid are hexadecimal, port is the root hub port and
 * volume the letter of the drive's volume, or - for none. Lines starting with # are comments.
 */
#ifndef MACHINE_H
#define MACHINE_H

/* The Windows calls that the stand-ins export; everything else stays inside them. */
#define WINAPI __attribute__((visibility("default")))

#define MAX_DRIVES 26

struct drive {
    int index;
    char model[64];
    char firmware[16];
    char serial[32];
    unsigned long long sectors;
    unsigned vid, pid;
    char usb_serial[64];
    int port;
    char letter;
};

struct machine {
    int count;
    struct drive drives[MAX_DRIVES];
};

/* Device instances: the root hub, the USB device of drive N and the disk of drive N. */
#define DEVINST_HUB 0x300
#define DEVINST_USB(n) (0x100 + (n))
#define DEVINST_DISK(n) (0x200 + (n))

#define GUID_HUB_INTERFACE "{f18a0e88-c30c-11d0-8815-00a0c906bed8}"
#define GUID_USB_INTERFACE "{a5dcbf10-6530-11d2-901f-00c04fb951ed}"
#define GUID_DISK_INTERFACE "{53f56307-b6bf-11d0-94f2-00a0c91efb8b}"
#define GUID_USB_CLASS "{36fc9e60-c465-11cf-8056-444553540000}"
#define GUID_DISK_CLASS "{4d36e967-e325-11ce-bfc1-08002be10318}"
#define HUB_PATH "\\\\?\\usb#root_hub20#4&1c6ef2a3&0#" GUID_HUB_INTERFACE

void machine_read(struct machine *m);
const struct drive *machine_drive(const struct machine *m, int index);
int machine_ports(const struct machine *m);
const struct drive *machine_port(const struct machine *m, int port);

/* Names of the devices, written into buf; each returns buf. */
char *usb_instance_id(const struct drive *d, char *buf, int size);
char *usb_interface_path(const struct drive *d, char *buf, int size);
char *disk_instance_id(const struct drive *d, char *buf, int size);
char *disk_interface_path(const struct drive *d, char *buf, int size);
char *driver_key(int devinst, char *buf, int size);
char *volume_name(const struct drive *d, char *buf, int size);

/* Drops the white space around s, in place. */
char *trim(char *s);

/* Copies s into buf when it fits with its terminating zero; returns the size it needs. */
int copy_string(const char *s, char *buf, int size);

#endif
