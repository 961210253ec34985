/*
 * Finds the mount points of the volumes that lie on one disk. GetVolumeInfoByDeviceGUID reads the
 * disk's storage device number through GetDeviceNumber. It then walks every volume with
 * FindFirstVolume and FindNextVolume and reads each volume's number the same way. Each volume
 * whose device type and number equal the disk's goes to GetMountPoints, which splits the path
 * names Windows returns. Each helper allocates its own unmanaged buffer or handle and releases it
 * before returning.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace DiskUtil
{
    public class VolumeInfo
    {
        /// <summary>
        /// Mount points of every volume on the disk, such as "E:\".
        /// </summary>
        public string[] MountPoints;
    }

    public class DiskIO
    {
        /// <summary>
        /// Sequential layout of three Int32 fields mirrors the native structure that
        /// IOCTL_STORAGE_GET_DEVICE_NUMBER fills, so Marshal.SizeOf gives 12 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct STORAGE_DEVICE_NUMBER
        {
            public Int32 DeviceType;
            public Int32 DeviceNumber;
            public Int32 PartitionNumber;
        }

        private const int BUFFER_SIZE = 2048;
        private const Int32 IOCTL_STORAGE_GET_DEVICE_NUMBER = 0x002D1080;
        private const Int32 FILE_SHARE_READ = 0x00000001;
        private const Int32 FILE_SHARE_WRITE = 0x00000002;
        private const Int32 OPEN_EXISTING = 3;
        /// <summary>
        /// Compared against handle.ToInt64(): the Int32 -1 widens to the long -1, which an all-ones
        /// handle also gives in both 32-bit and 64-bit processes.
        /// </summary>
        private const Int32 INVALID_HANDLE_VALUE = -1;

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern IntPtr CreateFile(String lpFileName, UInt32 dwDesiredAccess, Int32 dwShareMode, IntPtr lpSecurityAttributes, Int32 dwCreationDisposition, Int32 dwFlagsAndAttributes, IntPtr hTemplateFile);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern Boolean DeviceIoControl(IntPtr hDevice, Int32 dwIoControlCode, IntPtr lpInBuffer, Int32 nInBufferSize, IntPtr lpOutBuffer, Int32 nOutBufferSize, out Int32 lpBytesReturned, IntPtr lpOverlapped);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern Boolean CloseHandle(IntPtr hObject);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern IntPtr FindFirstVolume(StringBuilder lpszVolumeName, Int32 cchBufferLength);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern Boolean FindNextVolume(IntPtr hFindVolume, StringBuilder lpszVolumeName, Int32 cchBufferLength);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern Boolean FindVolumeClose(IntPtr hFindVolume);

        /// <summary>
        /// The path names come back as a multi-string, so they go into a raw buffer instead of a
        /// String, which would stop at the first null character.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern Boolean GetVolumePathNamesForVolumeName(String lpszVolumeName, IntPtr lpszVolumePathNames, Int32 cchBufferLength, out Int32 lpcchReturnLength);

        /// <summary>
        /// Gives the volumes of the disk behind devicePath, a disk device interface path such as
        /// \\?\usbstor#disk&amp;...#{53f56307-b6bf-11d0-94f2-00a0c91efb8b}, with their mount points.
        /// A volume belongs to the disk when both report the same device number; a disk that does
        /// not open gives no mount points.
        /// </summary>
        public static VolumeInfo GetVolumeInfoByDeviceGUID(string devicePath)
        {
            VolumeInfo info = new VolumeInfo();
            List<string> mountPoints = new List<string>();
            STORAGE_DEVICE_NUMBER disk, volume;
            // When the disk does not open or the query fails, the volume walk is skipped and
            // MountPoints ends up empty.
            if (GetDeviceNumber(devicePath, out disk))
            {
                StringBuilder volumeName = new StringBuilder(BUFFER_SIZE);
                IntPtr find = FindFirstVolume(volumeName, BUFFER_SIZE);
                if (find.ToInt64() != INVALID_HANDLE_VALUE)
                {
                    // FindFirstVolume has already put the first volume in volumeName, so the body
                    // runs before FindNextVolume; the walk stops when FindNextVolume returns
                    // false.
                    do
                    {
                        // Volume names end with a backslash, which CreateFile does not take.
                        string name = volumeName.ToString();
                        // PartitionNumber is not compared, so a volume reporting device number 1,
                        // partition 2 joins a disk reporting device number 1. The untrimmed name,
                        // with its backslash, goes to GetMountPoints.
                        if (GetDeviceNumber(name.TrimEnd('\\'), out volume) && volume.DeviceType == disk.DeviceType && volume.DeviceNumber == disk.DeviceNumber)
                        {
                            mountPoints.AddRange(GetMountPoints(name));
                        }
                    }
                    while (FindNextVolume(find, volumeName, BUFFER_SIZE));
                    FindVolumeClose(find);
                }
            }
            info.MountPoints = mountPoints.ToArray();
            return info;
        }

        /// <summary>
        /// Opens path and reads its device number into number; it returns false when the open or
        /// the query fails, and number then stays all zero.
        /// </summary>
        private static bool GetDeviceNumber(string path, out STORAGE_DEVICE_NUMBER number)
        {
            number = new STORAGE_DEVICE_NUMBER();
            IntPtr handle = CreateFile(path, 0, FILE_SHARE_READ | FILE_SHARE_WRITE, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);
            if (handle.ToInt64() == INVALID_HANDLE_VALUE)
            {
                return false;
            }
            int returned;
            int size = Marshal.SizeOf(number);
            IntPtr buffer = Marshal.AllocHGlobal(size);
            bool ok = DeviceIoControl(handle, IOCTL_STORAGE_GET_DEVICE_NUMBER, IntPtr.Zero, 0, buffer, size, out returned, IntPtr.Zero);
            if (ok)
            {
                // Copied out only on success and before the buffer is freed; the buffer and the
                // handle are released on both outcomes.
                number = (STORAGE_DEVICE_NUMBER)Marshal.PtrToStructure(buffer, typeof(STORAGE_DEVICE_NUMBER));
            }
            Marshal.FreeHGlobal(buffer);
            CloseHandle(handle);
            return ok;
        }

        /// <summary>
        /// The mount points come back as a list of strings, each ended by a null character, with
        /// one more null character after the last.
        /// </summary>
        private static List<string> GetMountPoints(string volumeName)
        {
            List<string> paths = new List<string>();
            int returned;
            // Sized as BUFFER_SIZE characters in bytes, 2048 × 2 = 4096 when characters are two
            // bytes wide; the call takes the length in characters, and on failure the list stays
            // empty.
            IntPtr buffer = Marshal.AllocHGlobal(BUFFER_SIZE * Marshal.SystemDefaultCharSize);
            if (GetVolumePathNamesForVolumeName(volumeName, buffer, BUFFER_SIZE, out returned))
            {
                int offset = 0;
                string path = Marshal.PtrToStringAuto(buffer);
                while (path.Length > 0)
                {
                    paths.Add(path);
                    // Offsets are in bytes: after a first path "E:\" of length 3 with two-byte
                    // characters, the next string starts at (3 + 1) × 2 = 8 bytes; the empty
                    // string after the final terminator ends the loop.
                    offset += (path.Length + 1) * Marshal.SystemDefaultCharSize;
                    path = Marshal.PtrToStringAuto(buffer + offset);
                }
            }
            Marshal.FreeHGlobal(buffer);
            return paths;
        }
    }
}
