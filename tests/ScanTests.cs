/*
 * Runs the USB enumeration against machines described by TestMachine. It covers the scan from hubs
 * to devices to storage paths and their port mapping, and the identify data of a drive by index.
 * It also covers the poller's arrival and removal reports, the stabilizing wait, and DiskIO's
 * mount points for the scanned storage paths.
 */
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using DeviceIO;
using RentaLix;
using Xunit;

namespace FendaLix.Tests
{
    public class ScanTests
    {
        /// <summary>
        /// Hubs come first because devices are enumerated from them; the result is sorted by port
        /// so that the assertions do not depend on Match's order.
        /// </summary>
        static usb_port_device_info[] Scan()
        {
            usb_hub_info[] hubs = null;
            usb_dev_info[] devices = null;
            usb_storage_info[] storages = null;
            usb_port_device_info[] ports = null;
            USB.EnumUsbHub(ref hubs);
            USB.EnumUsbDevice(hubs, ref devices);
            USB.EnumUsbStorageDevice(ref storages);
            StoragePortMapping.Match(devices, storages, ref ports);
            return ports.OrderBy(port => port.devicePortId).ToArray();
        }

        [Fact]
        public void TheScanGivesEachDrivesPortStoragePathVidAndPid()
        {
            // Drive0 sits on port 1 with letter E and Drive2 on port 3 with none, as the ninth and
            // tenth fields of their descriptions give.
            using (new TestMachine(TestMachine.Drive0, TestMachine.Drive2))
            {
                usb_port_device_info[] ports = Scan();

                Assert.Equal(new[] { 1, 3 }, ports.Select(port => port.devicePortId));
                Assert.Equal(new[] { "0951", "0951" }, ports.Select(port => port.deviceVid));
                Assert.Equal(new[] { "1666", "1667" }, ports.Select(port => port.devicePid));
                Assert.StartsWith(@"\\?\usbstor#disk&ven_&prod_quadetec_ssd_128gb&rev_600abbf0#0123456789ab&0#", ports[0].storagePath);
                Assert.Contains("#0123456789cd&0#", ports[1].storagePath);
            }
        }

        [Fact]
        public void IdentifyDataGivesModelFirmwareSerialAndMebibytesOrZeroForNoDrive()
        {
            using (new TestMachine(TestMachine.Drive0))
            {
                HardDiskInfo info;
                USB.EnumSSDDeviceWith9X(0, out info);
                Assert.Equal("QuadeTec SSD 128GB", info.ModelNumber);
                Assert.Equal("600ABBF0", info.Firmware);
                Assert.Equal("QT2026000001", info.SerialNumber);
                // The sector count becomes mebibytes: 250069680 / 2 = 125034840, and / 1024 =
                // 122104 by integer division.
                Assert.Equal(250069680u / 2 / 1024, info.Capacity);

                // Index 1 names no described drive, so the capacity is 0 and each string is "0".
                USB.EnumSSDDeviceWith9X(1, out info);
                Assert.Equal(0u, info.Capacity);
                Assert.Equal(new[] { "0", "0", "0" }, new[] { info.ModelNumber, info.Firmware, info.SerialNumber });
            }
        }

        [Fact]
        public void ThePollerReportsArrivalsOnItsFirstScanAndARemovalLater()
        {
            using (var machine = new TestMachine(TestMachine.Drive0, TestMachine.Drive2))
            {
                var reports = new BlockingCollection<DevicePoller.DevicePollerStatus>();
                DevicePoller.DevicePollerStatus status;
                // The poller's worker never completes, which xunit's context would wait for.
                SynchronizationContext.SetSynchronizationContext(null);
                // Clearing the listing and signalling an arrival before starting the poller lets
                // its first report, within 10 seconds, carry both drives as arrivals.
                DevicePoller.ClearDeviceListing();
                DevicePoller.DeviceArrival();
                DevicePoller.StartDevicePoller(msg => reports.Add((DevicePoller.DevicePollerStatus)msg));

                Assert.True(reports.TryTake(out status, 10000));
                Assert.Equal(new[] { "1666", "1667" }, status.deviceArrival.Select(port => port.devicePid).OrderBy(pid => pid));
                Assert.Empty(status.deviceRemoval);

                // Describing only Drive0 takes Drive2, with PID 1667, off the machine, and the
                // report after DeviceRemoval must list it as the single removal.
                machine.Describe(TestMachine.Drive0);
                DevicePoller.DeviceRemoval();
                Assert.True(reports.TryTake(out status, 10000));
                Assert.Empty(status.deviceArrival);
                Assert.Equal("1667", Assert.Single(status.deviceRemoval).devicePid);
            }
        }

        [Fact]
        public void WaitForUsbSystemStabilizingIsTrueForASteadyMachine()
        {
            using (new TestMachine(TestMachine.Drive0))
            {
                Assert.True(USB.WaitForUsbSystemStabilizing(2, 10, 10, 10));
            }
        }

        [Fact]
        public void DiskIOGivesTheMountPointOfTheDrivesVolume()
        {
            using (new TestMachine(TestMachine.Drive0, TestMachine.Drive2))
            {
                usb_port_device_info[] ports = Scan();

                // Drive0's volume has the mount point E:\, while Drive2 has no letter and gives an
                // empty array rather than null.
                Assert.Equal(new[] { @"E:\" }, DiskUtil.DiskIO.GetVolumeInfoByDeviceGUID(ports[0].storagePath).MountPoints);
                Assert.Empty(DiskUtil.DiskIO.GetVolumeInfoByDeviceGUID(ports[1].storagePath).MountPoints);
            }
        }
    }
}
