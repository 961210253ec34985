/*
 * Checks that StoragePortMapping.Match pairs a USB device with the storage entry whose devicePath
 * equals the device's instanceId. The device and the storage entry that have no partner must be
 * dropped.
 */
using DeviceIO;
using Xunit;

namespace FendaLix.Tests
{
    public class PortMappingTests
    {
        [Fact]
        public void MatchTakesTheUsbDiskWhoseInstanceIdMatchesAndLeavesOutOthers()
        {
            usb_dev_info[] devices =
            {
                new usb_dev_info { instanceId = @"USB\VID_0951&PID_1666\0123456789AB", hubIdx = 0, portIdx = 3 },
                new usb_dev_info { instanceId = @"USB\VID_046D&PID_C077\5&2A3F&0&2", hubIdx = 0, portIdx = 2 },
            };
            usb_storage_info[] storages =
            {
                new usb_storage_info { devicePath = @"USB\VID_0951&PID_1666\0123456789AB", storage_device_path = @"\\?\usbstor#disk&ven_&prod_ssd#0123456789ab&0#{53f56307-b6bf-11d0-94f2-00a0c91efb8b}" },
                new usb_storage_info { devicePath = @"USB\VID_1234&PID_5678\OTHER", storage_device_path = @"\\?\usbstor#disk#other" },
            };
            usb_port_device_info[] ports = null;

            // ports starts null, and Match fills it through ref.
            StoragePortMapping.Match(devices, storages, ref ports);

            usb_port_device_info port = Assert.Single(ports);
            Assert.Equal(3, port.devicePortId);
            Assert.Equal(0, port.deviceHubId);
            Assert.Equal(storages[0].storage_device_path, port.storagePath);
            // VID and PID are taken from the instance id, so "VID_0951&PID_1666" gives "0951" and
            // "1666"; the port and hub come from the device entry.
            Assert.Equal("0951", port.deviceVid);
            Assert.Equal("1666", port.devicePid);
        }
    }
}
