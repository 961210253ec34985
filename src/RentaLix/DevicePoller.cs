/*
 * Watches for USB storage changes in the background and reports which devices came and went.
 * Callers signal a change by queueing a timestamp. A BackgroundWorker polls every 250 ms and, once
 * no new signal has arrived for StableTime ms, clears the queue and rescans under
 * lockDeviceListing. It compares the new storage-to-port list with the previous one by
 * storagePath. Results go through ReportProgress to ProgressChanged, which passes them to the
 * callback given to StartDevicePoller. All state is static and shared by every worker this class
 * creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Collections;
using System.ComponentModel;
using DeviceIO;

namespace RentaLix
{
    public delegate void StatusCallback(object msg);
    public class DevicePoller
    {
        /// <summary>
        /// Boxed into ReportProgress's user state, so each report carries its own copy of the two
        /// array references even though one local is reused.
        /// </summary>
        public struct DevicePollerStatus
        {
            public String Msg;
            public usb_port_device_info[] deviceArrival;
            public usb_port_device_info[] deviceRemoval;
        }
        static object lockDeviceChangeQ = new object();
        static object lockDeviceListing = new object();
        /// <summary>
        /// Holds only DateTime stamps; just the newest one is read, and the rest are discarded when
        /// the queue is cleared.
        /// </summary>
        static Queue qDeviceChangeEvents = new Queue();
        /// <summary>
        /// Quiet period in milliseconds that a burst of signals must settle for before a rescan.
        /// </summary>
        static int StableTime = 500;
        static BackgroundWorker bwDevicePoller = null;
        /// <summary>
        /// With no current list, the next scan has no previous list to compare against, so every
        /// device then present is reported as an arrival.
        /// </summary>
        public static void ClearDeviceListing ()
        {
            lock (lockDeviceListing) { pcMSDPortInfo = null; }
        }
        /// <summary>
        /// Arrival and removal queue the same stamp; the rescan itself works out what changed.
        /// </summary>
        public static void DeviceArrival ()
        {
            lock (lockDeviceChangeQ) { // critical section
                qDeviceChangeEvents.Enqueue(DateTime.Now);
            }
        }
        public static void DeviceRemoval ()
        {
            lock (lockDeviceChangeQ) { // critical section
                qDeviceChangeEvents.Enqueue(DateTime.Now);
            }
        }
        /// <summary>
        /// Debounces the signals: with signals at 0, 100 and 300 ms, a poll at 600 ms sees 300 ms
        /// of quiet and returns false, while a poll at 850 ms sees 550 ms, clears the queue and
        /// returns true.
        /// </summary>
        private static bool TestAndClearEventQueue ()
        {
            bool fChanged = false;
            lock (lockDeviceChangeQ) { // critical section
                if (qDeviceChangeEvents.Count > 0) // anything happen since our last query?
                {
                    // The queue is first-in first-out, so the last array element is the newest
                    // signal.
                    DateTime dateTime = (DateTime) qDeviceChangeEvents.ToArray()[qDeviceChangeEvents.Count - 1];
                    if ((DateTime.Now - dateTime).TotalMilliseconds > StableTime) {
                        qDeviceChangeEvents.Clear();
                        fChanged = true;
                    }
                }
            }
            return fChanged;
        }
        public static void StartDevicePoller (StatusCallback ReportFunc)
        {
            // CancelAsync only sets a flag, so the old worker can still finish a scan; scans take
            // lockDeviceListing, so it runs before or after the new one's, never alongside.
            if (bwDevicePoller != null && bwDevicePoller.IsBusy) {
                bwDevicePoller.CancelAsync();
                bwDevicePoller.Dispose();
            }
            bwDevicePoller = new BackgroundWorker();
            bwDevicePoller.WorkerReportsProgress = true;
            bwDevicePoller.WorkerSupportsCancellation = true;
            bwDevicePoller.DoWork += new DoWorkEventHandler(bwDevicePoller_DoWork);
            bwDevicePoller.ProgressChanged += new ProgressChangedEventHandler(bwDevicePoller_ProgressChanged);
            bwDevicePoller.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bwDevicePoller_RunWorkerCompleted);
            // The callback field is static, so progress still raised by an older worker being
            // cancelled goes to the newest callback.
            cbfDevicePoller = ReportFunc;
            bwDevicePoller.RunWorkerAsync();
        }
        static StatusCallback cbfDevicePoller;
        static void bwDevicePoller_DoWork (object sender, DoWorkEventArgs e)
        {
            BackgroundWorker bw = sender as BackgroundWorker;
            DevicePollerStatus pollerStatus;
            pollerStatus = new DevicePollerStatus();
            // With a 250 ms sleep and a 500 ms StableTime, a rescan starts roughly 500 to 750 ms
            // after the last signal.
            while (!bw.CancellationPending) {
                if (TestAndClearEventQueue ()) {
                    usb_port_device_info[] deviceArrival, deviceRemoval;
                    // The lock keeps ClearDeviceListing, and any older worker still scanning, from
                    // touching the shared listings mid-scan.
                    lock (lockDeviceListing) { GetDeviceChangeList (out deviceArrival, out deviceRemoval); }
                    if (deviceRemoval != null || deviceArrival != null) {
                        pollerStatus.deviceArrival = deviceArrival;
                        pollerStatus.deviceRemoval = deviceRemoval;
                        bw.ReportProgress(1, pollerStatus);
                    }
                }
                Thread.Sleep(250);
            }
        }
        static void bwDevicePoller_ProgressChanged (object sender, ProgressChangedEventArgs e)
        {
            // This runs on whatever synchronization context BackgroundWorker captured at
            // RunWorkerAsync, such as a UI thread, not on the polling thread.
            DevicePollerStatus pollerStatus = (DevicePollerStatus) e.UserState;
            cbfDevicePoller(pollerStatus);
        }
        static void bwDevicePoller_RunWorkerCompleted (object sender, RunWorkerCompletedEventArgs e)
        {
        }
        static usb_hub_info[] pcUSBHubInfo = null;
        static usb_dev_info[] pcUSBPortInfo = null;
        static usb_storage_info[] pcUSBPortStorage = null;
        static usb_port_device_info[] pcMSDPortInfo = null;
        static usb_port_device_info[] pcPrevMSDPortInfo = null;

        /// <summary>
        /// Rebuilds the hub, port, storage and matched listings in order, each step feeding the
        /// next, and diffs the matched listing against the one from the previous scan.
        /// </summary>
        private static void GetDeviceChangeList (out usb_port_device_info[] ArrivalDevices, out usb_port_device_info[] RemovalDevices)
        {
            List<usb_port_device_info> ArrivalDeviceList = new List<usb_port_device_info>();
            List<usb_port_device_info> RemovalDeviceList = new List<usb_port_device_info>();
            List<usb_port_device_info> DeviceIntersect = new List<usb_port_device_info>();
            // Saves the last listing before Match, which takes pcMSDPortInfo by ref, can replace
            // it.
            pcPrevMSDPortInfo = pcMSDPortInfo;
            USB.EnumUsbHub(ref pcUSBHubInfo);
            USB.EnumUsbDevice(pcUSBHubInfo, ref pcUSBPortInfo);
            USB.EnumUsbStorageDevice(ref pcUSBPortStorage);
            StoragePortMapping.Match(pcUSBPortInfo, pcUSBPortStorage, ref pcMSDPortInfo);
            // Worked example: previous {A,B} and current {B,C} give the intersection {B}, so the
            // removals are {A} and the arrivals are {C}.
            if (pcPrevMSDPortInfo != null && pcMSDPortInfo != null)
            {
                for (int i = 0; i < pcPrevMSDPortInfo.Length; i++) {
                    for (int j = 0; j < pcMSDPortInfo.Length; j++) {
                        if (pcPrevMSDPortInfo[i].storagePath == pcMSDPortInfo[j].storagePath) {
                            DeviceIntersect.Add(pcPrevMSDPortInfo[i]);
                        }
                    }
                }
                for (int i = 0; i < pcPrevMSDPortInfo.Length; i++) {
                    bool fMatched = false;
                    for (int j = 0; j < DeviceIntersect.Count; j++) {
                        if (pcPrevMSDPortInfo[i].storagePath == DeviceIntersect[j].storagePath) {
                            fMatched = true;
                            break;
                        }
                    } // remove any devices
                    if (!fMatched)
                        RemovalDeviceList.Add(pcPrevMSDPortInfo[i]);
                }
                for (int i = 0; i < pcMSDPortInfo.Length; i++) {
                    bool fMatched = false;
                    for (int j = 0; j < DeviceIntersect.Count; j++) {
                        if (pcMSDPortInfo[i].storagePath == DeviceIntersect[j].storagePath) {
                            fMatched = true;
                            break;
                        }
                    }
                    if (!fMatched) {
                        ArrivalDeviceList.Add(pcMSDPortInfo[i]);
                    }
                }
            } else {
                // On the first scan, or after ClearDeviceListing, every current device is an
                // arrival; if both listings are null, both output arrays are empty.
                if (pcPrevMSDPortInfo == null && pcMSDPortInfo != null) {
                    ArrivalDeviceList.AddRange(pcMSDPortInfo);
                } else if (pcPrevMSDPortInfo != null && pcMSDPortInfo == null) {
                    RemovalDeviceList.AddRange(pcPrevMSDPortInfo);
                }
            }
            ArrivalDevices = ArrivalDeviceList.ToArray();
            RemovalDevices = RemovalDeviceList.ToArray();
        }
        /// <summary>
        /// Within DevicePoller, the name HardDiskInfo resolves to this nested struct rather than to
        /// the DeviceIO struct of the same shape.
        /// </summary>
        public struct HardDiskInfo
        {
            public string ModelNumber;
            public string Firmware;
            public string SerialNumber;
            public UInt32 Capacity;
        }
    }
}
