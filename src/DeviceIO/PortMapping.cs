/*
 * Plain data structs that carry USB and disk details between enumeration, matching and polling
 * code. They hold a device's hub and port position, a storage device's paths, and the matched
 * port, storage path, VID and PID that the poller hands to its callback.
 */
using System;
using Microsoft.Win32.SafeHandles;
using DiskUtil;
using DeviceIO;

namespace DeviceIO
{
    public struct HardDiskInfo
    {
        public string ModelNumber;
        public string Firmware;
        public string SerialNumber;
        public UInt32 Capacity;
    }
    public struct usb_dev_info
    {
        public string devicePath;
        public string instanceId;
        public string driverKey;
        public int hubIdx;
        public int portIdx;
    }
    /// <summary>
    /// The poller tells devices apart by storagePath alone; hub, port, VID and PID are only carried
    /// along to the callback.
    /// </summary>
    public struct usb_port_device_info
    {
        public int deviceHubId;
        public int devicePortId;
        public string storagePath;
        public string deviceVid;
        public string devicePid;
    }
    public struct usb_storage_info
    {
        public string storage_device_path; // The disk number and volume information can be located here.  E.g. \DEVICE\HARDDISK3
        public string devicePath;   // \\?\scsi#disk&ven_sandisk&prod_cruzer#2027522a1f0ce010a082&0#{53f56307-b6bf-11d0-94f2-00a0c91efb8b}
    }
}
