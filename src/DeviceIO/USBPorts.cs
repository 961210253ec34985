/*
 * Describes USB hubs and pairs USB devices with storage volumes. usb_hub_info holds a hub's path,
 * id, type, port count and bus-power flag, and turns the type code into a display label.
 * StoragePortMapping.Match joins a device list with a storage list on instance ID and builds port
 * records carrying hub index, port index, storage path, VID and PID.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace DeviceIO
{
    /// <summary>
    /// Root hub kinds as usb_hub_info.hub_type stores them; the values are those that HubName
    /// reads.
    /// </summary>
    public enum HUB_TYPE
    {
        NONE = 0,
        USB1 = 1,
        USB2 = 2,
        USB3 = 3
    }

    public struct usb_hub_info
    {
        public string devicePath;
        public int hub_id;
        public int hub_type;
        public int port_num;
        public bool is_bus_power;
        /// <summary>
        /// Codes 1 to 3 give root hub labels, 4 gives an external hub label, and any other value, 0
        /// included, gives Other; the first four labels all share a width of 13 characters.
        /// </summary>
        public string HubName
        {
            get
            {
                string str = "";
                if (this.hub_type == 1)
                    str = "USB RootHub  ";
                else
                {
                    if (this.hub_type == 2)
                        str = "USB RootHub20";
                    else
                    {
                        if (this.hub_type == 3)
                            str = "USB RootHub30";
                        else
                        {
                            if (this.hub_type == 4)
                                str = "External Hub ";
                            else
                                str = "Other";
                        }
                    }
                }
                return str;
            }
        }
    }

    //匹配存储器的端口,并且获取详细数据
    public class StoragePortMapping
    {
        /// <summary>
        /// Each device is paired with the first storage whose devicePath equals its instanceId, so
        /// a device gets at most one record, in usbdevs order; port_devs is replaced by the result,
        /// which is empty when nothing matches.
        /// </summary>
        public static void Match(usb_dev_info[] usbdevs, usb_storage_info[] storages, ref usb_port_device_info[] port_devs)
        {

            List<usb_port_device_info> cprtds = new List<usb_port_device_info>();
            for (int i = 0; i < usbdevs.Length; i++)
            {
                for (int j = 0; j < storages.Length; j++)
                {
                    if (usbdevs[i].instanceId == storages[j].devicePath)//匹配一个  storage 上带的instance
                    {
                        usb_port_device_info prtd = new usb_port_device_info();
                        prtd.deviceHubId = usbdevs[i].hubIdx;
                        prtd.devicePortId = usbdevs[i].portIdx;
                        prtd.storagePath = storages[j].storage_device_path;
                        // VID and PID come from the second backslash-separated part of the
                        // instance ID: USB\VID_1234&PID_5678\X gives VID_1234&PID_5678, which
                        // splits on underscores into VID, 1234&PID and 5678, so vid is 1234 and
                        // pid is 5678.
                        string[] arrInstance = usbdevs[i].instanceId.Trim().Split('\\');
                        string[] arrVidPid = arrInstance[1].Trim().Split('_');
                        prtd.deviceVid = arrVidPid[1].Substring(0, 4);
                        prtd.devicePid = arrVidPid[2];
                        cprtds.Add(prtd);
                        break;
                    }
                }
            }
            port_devs = cprtds.ToArray();
        }
        public static void GetDetialInfo(usb_port_device_info[] port_devs)
        {
            int len = 0;
            if (port_devs == null)
                len = 0;
            else
            {
                len = port_devs.Length;
            }
            for (int i = 0; i < len; i++)
            {

            }
        }
    }
}
