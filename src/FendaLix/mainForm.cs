/*
 * Runs a one-shot recovery sequence for a plugged-in drive in one window. The constructor refuses
 * a second instance by window title, then starts device polling and a 200 ms timer; the poller
 * callback fills Global_HDD_Info and sets isFound, and the timer's next tick does the rest. That
 * tick downloads an ini from the address in setting.ini and looks up the drives' firmware strings
 * in it. On a match it downloads a tool kit zip whose completion starts a BackgroundWorker that
 * unpacks and launches it; otherwise it formats the storage device and tests the new volume. Steps
 * report through textBoxLog and by checking the matching radio button, and most outcomes end by
 * disposing the form.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Windows.Forms;

namespace FendaLix
{
    public partial class mainForm : Form
    {
        /// <summary>
        /// One slot per drive index 0 to 25; the poller callback fills every slot, and the timer
        /// tick uses each slot's Firmware as a key into the downloaded ini.
        /// </summary>
        DeviceIO.HardDiskInfo[] Global_HDD_Info = new DeviceIO.HardDiskInfo[26];
        /// <summary>
        /// Replaced with slot 0's firmware once any drive is found.
        /// </summary>
        string SSD_Revision = "600ABBF0"; 

        /// <summary>
        /// ExeFileName is replaced by the second field of the matched ini entry, and ExeFilePath by
        /// the folder where the unzip finds a file of that name; if no entry has that name, the
        /// launch path stays built on "Path".
        /// </summary>
        string ExeFileName = "exe";
        string ExeFilePath = "Path";
        /// <summary>
        /// Written by the poller callback and polled by the timer; it is what lets the timer tick
        /// start the recovery sequence.
        /// </summary>
        bool isFound = false;
        int debug = 0;
        private static object modeLock = new object();

        /// <summary>
        /// Used together for the single-instance check in the constructor: FindWindow looks up a
        /// top-level window by its title, and SetWindowText gives this form that title.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "FindWindow")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        [DllImport("user32.dll", EntryPoint = "SetWindowText")]
        public static extern bool SetWindowText(IntPtr hwnd, string lpString);

        public mainForm()
        {
            InitializeComponent();
            // Turns off the WinForms cross-thread check, so controls touched from handlers not
            // running on the UI thread do not raise an InvalidOperationException.
            Control.CheckForIllegalCrossThreadCalls = false;

            // A running instance is found by the title each instance sets on its own window just
            // below; the title set in the designer is not what is searched for.
            IntPtr existingWindow = FindWindow(null, " SSD firmware update software");
            if (existingWindow == IntPtr.Zero)
            {
                SetWindowText(this.Handle, " SSD firmware update software");
                // appRootPath ends with a backslash, so the other paths are built by plain
                // concatenation; a startup folder C:\Tool gives C:\Tool\setting.ini.
                appRootPath = Application.StartupPath + "\\";
                textBoxLog.AppendText(string.Format("scan device ..{0}", Environment.NewLine));
                toolFolder = appRootPath + "recovery";
                iniFile = appRootPath + "recoveryTool.ini";
                configFile = appRootPath + "setting.ini";

                // The timer only watches isFound; the work happens in its tick once the poller
                // callback has reported a drive.
                deviceFound = new System.Windows.Forms.Timer();
                deviceFound.Interval = 200;
                deviceFound.Tick += new EventHandler(deviceFound_Tick);
                deviceFound.Start();

                RentaLix.DevicePoller.ClearDeviceListing();
                RentaLix.DevicePoller.DeviceArrival();
                RentaLix.DevicePoller.StartDevicePoller(DevicePollerCallback);
            }
            else
            {
                // Disposing here makes Program.Main see IsDisposed and skip Application.Run, so a
                // second instance ends without showing its form.
                displayMessageAndExit("Tool Already run , the program will be colsed.");
            }

        }

        /// <summary>
        /// Disposes the form after the message box closes: before Application.Run this makes Main
        /// skip the message loop, and once the form is running it closes the form and ends
        /// Application.Run.
        /// </summary>
        private void displayMessageAndExit(string message)
        {
            MessageBox.Show(message, " SSD firmware update software");
            this.Dispose();
        }

        private void mainForm_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// State shared by the timer tick, the download handlers and the unzip worker: vid, pid and
        /// storagePath come from the first arrival in the poller callback, zipFolder, downloadZip
        /// and startFile are set in the tick, and zipState and failMessage are written by the
        /// worker and read when it completes.
        /// </summary>
        string appRootPath;
        string toolFolder;
        string iniFile;
        string configFile;
        string vid;
        string pid;
        string storagePath;
        string http;
        string zipFolder;
        string downloadZip;
        string startFile;
        string failMessage;
        bool zipState;

        private void DevicePollerCallback(object msg)
        {
            RentaLix.DevicePoller.DevicePollerStatus status = (RentaLix.DevicePoller.DevicePollerStatus)msg;
            // Only the first arrived device is kept; with an empty arrival list the previous vid,
            // pid and storagePath stay as they were.
            if (status.deviceArrival.Length > 0)
            {
                storagePath = status.deviceArrival[0].storagePath;
                vid = status.deviceArrival[0].deviceVid;
                pid = status.deviceArrival[0].devicePid;
            }
            byte foundCount = 0;
            for(int i = 0;i < 26; i++)
            {
                Global_HDD_Info[i].Firmware = "0";
                Global_HDD_Info[i].Capacity = 0;           
            }

            // Every index is queried, and a drive counts as present when its slot reports a
            // non-zero capacity; drives at indices 1 and 3 give foundCount 2.
            for (byte index = 0; index < 26; ++index)
            {
                DeviceIO.USB.EnumSSDDeviceWith9X(index, out Global_HDD_Info[index]);
                if (Global_HDD_Info[index].Capacity != 0)
                {
                    ++foundCount;
                }
                debug++;
            }

            // Any present drive sets isFound for the timer's next tick, and SSD_Revision takes
            // slot 0's firmware whichever slots were filled; with no drive at all the form is
            // disposed.
            if (foundCount > 0)
            {
                isFound = true;
                SSD_Revision = Global_HDD_Info[0].Firmware;
            }
            else
            {
                displayMessageAndExit("No device , Please plug in the device.");
            }
        }

        private void deviceFound_Tick(object sender, EventArgs e)
        {
            if (isFound)
            {
                // Stopping, disposing and nulling the timer makes the sequence run once, and the
                // null tells mainForm_FormClosing there is no timer left to stop.
                deviceFound.Stop();
                deviceFound.Dispose();
                deviceFound = null;

                zipFolder = vid + pid;
                bool isStepOk = true;
                // The base address comes from setting.ini, section SP Setting, key http; file
                // names are appended after a slash, so a value ending in /dir gives
                // .../dir/SSDFWUpdate.ini.
                if (File.Exists(configFile))
                {
                    MptoolAddon.IniFileReader configFileReader = new MptoolAddon.IniFileReader(configFile);
                    string SectionTool = "SP Setting";
                    http = configFileReader.GetString(SectionTool, "http");
                }
                if (isStepOk)
                {
                    textBoxLog.AppendText(string.Format("connection to quadetec ..{0}", Environment.NewLine));
                    radioButton2.Checked = true;
                    Application.DoEvents();                
                    // The old recoveryTool.ini is removed before the fresh copy is downloaded to
                    // the same path; File.Delete does not fail on a missing file, so only a file
                    // that cannot be removed ends the sequence here.
                    try
                    {
                        File.Delete(iniFile);
                    }
                    catch (Exception ex)
                    {
                        textBoxLog.AppendText(ex.ToString() + Environment.NewLine);
                        Application.DoEvents();
                        isStepOk = false;
                    }

                    if (isStepOk)
                    {
                        try
                        {
                            System.Net.WebClient client = new System.Net.WebClient();
                            // In the section read below, each key of the downloaded ini is a
                            // firmware string and its value names a zip file and an executable
                            // separated by a comma.
                            client.DownloadFile(http + "/SSDFWUpdate.ini", iniFile);
                        }
                        catch (Exception ex)
                        {
                            displayMessageAndExit(ex.ToString());
                            isStepOk = false;
                        }
                        if (isStepOk)
                        {
                            char[] separator = new char[] { ',' };
                            MptoolAddon.IniFileReader iniFileInfo = new MptoolAddon.IniFileReader(iniFile);
                            string section = "QuadeTec SSD FW Update Tool";
                            zipFolder = Global_HDD_Info[0].Firmware;
                            bool hadDevice = false;
                            string driveInfo = iniFileInfo.GetString(section, zipFolder);
                            // Slots are tried in order, and the first whose firmware key maps to
                            // exactly two fields wins; empty slots look up the key "0", and a
                            // missing key reads as an empty string and so as one field. A value of
                            // kit.zip,run.exe matches, while an empty value or one with three
                            // fields does not.
                            for (byte index = 0; index < 26; ++index)
                            {
                                zipFolder = Global_HDD_Info[index].Firmware;
                                driveInfo = iniFileInfo.GetString(section, zipFolder);
                                string[] candidateFields = driveInfo.Split(separator);
                                if (candidateFields.Length == 2)
                                {
                                    hadDevice = true;
                                    textBoxLog.AppendText(string.Format("device information : {0}Module = {1}{2}Serial = {3}{4}", Environment.NewLine, Global_HDD_Info[index].ModelNumber, 
                                        Environment.NewLine, Global_HDD_Info[index].SerialNumber, Environment.NewLine));
                                    break;
                                }
                            }
                            // With no match, driveInfo keeps the value read for the last slot,
                            // which has no two fields, so the code below takes the format branch
                            // after this message.
                            if (hadDevice == false)
                            {
                                MessageBox.Show("No device , Please plug in the device.", " SSD firmware update software");
                            }

                            string[] driveInfoFields = driveInfo.Split(separator);
                            if (driveInfoFields.Length == 2)
                            {
                                // zipFolder still holds the matched slot's firmware, so the kit is
                                // unpacked under appRootPath plus that firmware; startFile is
                                // rebuilt by the worker from where the executable is actually
                                // found.
                                downloadZip = driveInfoFields[0];
                                ExeFileName = driveInfoFields[1];
                                startFile = appRootPath + zipFolder + "\\" + driveInfoFields[1];
                                textBoxLog.AppendText(string.Format("Wait to download recovery file.{0}", Environment.NewLine));
                                radioButton3.Checked = true;

                                string url = string.Format("{0}/{1}", http, downloadZip);
                                try
                                {
                                    // This request only reads Content-Length, which is kept in
                                    // ContentLength for the size check after the asynchronous
                                    // download; without a parseable header the download is not
                                    // started.
                                    System.Net.WebRequest req = System.Net.WebRequest.Create(url);
                                    using (System.Net.WebResponse response = req.GetResponse())
                                    {
                                        if (int.TryParse(response.Headers.Get("Content-Length"), out ContentLength))
                                        {
                                            System.Net.WebClient downloadWC = new System.Net.WebClient();
                                            downloadWC.DownloadProgressChanged += new System.Net.DownloadProgressChangedEventHandler(this.downloadWC_DownloadProgressChanged);
                                            downloadWC.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(this.downloadWC_DownloadFileCompleted);
                                            Uri uri = new Uri(url);
                                            // DownloadFileAsync returns at once; progress and
                                            // completion come back through the two handlers wired
                                            // above.
                                            downloadWC.DownloadFileAsync(uri, appRootPath + downloadZip);
                                        }
                                        else
                                        {
                                            displayMessageAndExit("Download unsuccessful !");
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    displayMessageAndExit(ex.ToString());
                                }
                            }
                            else
                            {
                                // Format branch: the mount points of the arrived storage device
                                // are offered to FormatForm, which returns the chosen drive letter
                                // and file system type.
                                string[] drive = DiskUtil.DiskIO.GetVolumeInfoByDeviceGUID(storagePath).MountPoints;
                                FormatForm form = new FormatForm();
                                form.driveLetter = drive;
                                if (form.ShowDialog() == DialogResult.OK)
                                {
                                    radioButton6.Visible = true;
                                    radioButton6.Checked = true;
                                    textBoxLog.AppendText("Recovering Disk ..." + Environment.NewLine);
                                    Application.DoEvents();
                                    string fsType = string.Format("{0}", form.type);
                                    // Both values go into the format.com argument string, so the
                                    // drive must be one letter A to Z and the type only letters
                                    // and digits; drive e with type NTFS passes and builds
                                    // /fs:NTFS /v:USB_Disk /q E:.
                                    if (!System.Text.RegularExpressions.Regex.IsMatch(form.drive.ToUpper(), "^[A-Z]$") ||
                                        !System.Text.RegularExpressions.Regex.IsMatch(fsType, "^[A-Za-z0-9]*$"))
                                    {
                                        displayMessageAndExit("Recover Failed !");
                                        return;
                                    }
                                    ProcessStartInfo startInfo = new ProcessStartInfo();
                                    startInfo.FileName = "format.com";
                                    startInfo.WorkingDirectory = "c:\\windows\\system32";                              
                                    startInfo.Arguments = string.Format("/fs:{0} /v:USB_Disk /q {1}:", form.type, form.drive.ToUpper());
                                    startInfo.UseShellExecute = false;      // 是否使用操作系统shell启动  
                                    startInfo.CreateNoWindow = true;        // 是否在新窗口中启动该进程的值  
                                    startInfo.RedirectStandardOutput = true;// 由调用程序获取输出信息  
                                    startInfo.RedirectStandardInput = true; // 重定向标准输入  
                                    Process p = Process.Start(startInfo);
                                    StreamWriter input = p.StandardInput;
                                    // One Enter keystroke is written to standard input to answer
                                    // format's press-Enter prompt, since no console window is
                                    // shown.
                                    input.Write("\r\n");
                                    p.WaitForExit();    //等待程序执行完退出进程
                                    int exitCode = p.ExitCode;
                                    string driveLetter = form.drive.ToUpper();
                                    p.Close();
                                    // After exit code 0 the new volume is tested by copying
                                    // recoveryTool.ini to its root and comparing the copy's length
                                    // with the source before deleting the copy; only equal lengths
                                    // count as a successful recovery.
                                    if (exitCode == 0)
                                    {
                                        string file1 = Path.Combine(Application.StartupPath, "recoveryTool.ini");

                                        string driveFileName = driveLetter + ":\\recoveryTool.ini";

                                        var fileInfo1 = new FileInfo(file1);
                                        File.Copy(file1, driveFileName);
                                        if (File.Exists(driveFileName) == true)
                                        {
                                            var fileInfo2 = new FileInfo(driveFileName);
                                            bool isSizeMatch = (fileInfo1.Length == fileInfo2.Length);
                                            File.Delete(driveFileName);

                                            if (isSizeMatch == true)
                                                displayMessageAndExit("Recover Successful !");
                                            else
                                                displayMessageAndExit("Recover Failed !");
                                        }
                                        else
                                            displayMessageAndExit("Recover Failed !");
                                    }
                                    else
                                    {
                                        displayMessageAndExit("Recover Failed !");
                                    }
                                }
                                else
                                    this.Dispose();
                            }
                        }
                    }
                    else
                    {
                        // Reached when deleting the old ini threw; the exception text has already
                        // been written to the log.
                        displayMessageAndExit("Delete file/folder fail !");
                    }
                }
                else
                {
                    textBoxLog.AppendText(string.Format("startup recovery tool.{0}", Environment.NewLine));
                    radioButton5.Checked = true;
                    Process open = new Process();
                    open.StartInfo.FileName = startFile;
                    try
                    {
                        open.Start();
                        this.Dispose();
                    }
                    catch (Exception ex)
                    {
                        displayMessageAndExit(ex.ToString());
                    }
                }
            }
        }

        private void downloadWC_DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            if (File.Exists(appRootPath + downloadZip))
            {
                FileInfo info = new FileInfo(appRootPath + downloadZip);
                // The download counts as complete only when the saved file's length equals the
                // announced Content-Length; 1048576 bytes announced and 1048000 saved ends with
                // Download unsuccessful.
                if (info.Length == ContentLength)
                {
                    radioButton3.Text = "Download Update Tool Kit";
                    textBoxLog.AppendText(string.Format("download recovery tool finished.{0}", Environment.NewLine));
                    radioButton4.Checked = true;
                    // Unzipping runs on a BackgroundWorker; WorkerReportsProgress must be true for
                    // the ReportProgress calls in zipFile_DoWork.
                    zipFile = new BackgroundWorker();
                    zipFile.WorkerReportsProgress = true;
                    zipFile.DoWork += new DoWorkEventHandler(zipFile_DoWork);
                    zipFile.ProgressChanged += new ProgressChangedEventHandler(zipFile_ProgressChanged);
                    zipFile.RunWorkerCompleted += new RunWorkerCompletedEventHandler(zipFile_RunWorkerCompleted);
                    zipFile.RunWorkerAsync();
                }
                else
                {
                    displayMessageAndExit("Download unsuccessful !");
                }
            }
            else
            {
                displayMessageAndExit("Download unsuccessful !");
            }
        }

        /// <summary>
        /// Runs after zipFile_DoWork finishes: a successful launch of the tool kit executable ends
        /// this program quietly, otherwise failMessage is shown before exit.
        /// </summary>
        private void zipFile_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (zipState == true)
                this.Dispose();
            else
            {
                displayMessageAndExit(failMessage);
            }

        }

        private void downloadWC_DownloadProgressChanged(object sender, System.Net.DownloadProgressChangedEventArgs e)
        {
            // The percentage is shown in the step's own label; the completion handler restores the
            // plain label.
            radioButton3.Text = string.Format("Download Update Tool Kit : {0} %", e.ProgressPercentage);
        }

        /// <summary>
        /// Set from the Content-Length header before the download starts and compared with the
        /// saved file's length when it ends.
        /// </summary>
        int ContentLength = 0;
        public Timer deviceFound;

        public BackgroundWorker zipFile;

        /// <summary>
        /// zipFile_DoWork reports either log text in UserState or, with no state, the 100 percent
        /// signal that the executable was found, which moves the step marker to Execution Tool Kit.
        /// </summary>
        private void zipFile_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (e.UserState != null)
                textBoxLog.AppendText(e.UserState.ToString());
            else
                radioButton5.Checked = true;
        }

        private void zipFile_DoWork(object sender, DoWorkEventArgs e)
        {
            bool isFolderDeleted = true;
            try
            {
                // The kit is unpacked into appRootPath plus zipFolder; an existing folder of that
                // name is emptied first, and a failed or throwing delete ends the worker with
                // Delete file/folder fail !.
                if (Directory.Exists(appRootPath + zipFolder) == true)
                {
                    isFolderDeleted = deleteFolder(appRootPath + zipFolder);
                }
            }
            catch (Exception ex)
            {
                zipFile.ReportProgress(0, ex.ToString() + Environment.NewLine);
                isFolderDeleted = false;
            }
            if (isFolderDeleted)
            {
                string zipDirectory = appRootPath + zipFolder;
                // The root keeps one trailing separator so the prefix check below accepts only
                // paths inside the folder: for a folder C:\Tool\FW1, an entry resolving to
                // C:\Tool\FW1x\a.exe, or through ..\ to C:\Tool\a.exe, is skipped.
                string zipDirectoryRoot = Path.GetFullPath(zipDirectory).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                ICSharpCode.SharpZipLib.Zip.ZipFile file = null;
                try
                {
                    FileStream baseStream = File.OpenRead(appRootPath + downloadZip);
                    file = new ICSharpCode.SharpZipLib.Zip.ZipFile(baseStream);

                    // Directory entries need no handling of their own, because each file's folder
                    // is created from its own path before the file is written.
                    foreach (ICSharpCode.SharpZipLib.Zip.ZipEntry entry in file)
                    {
                        // 忽略目录
                        if (!entry.IsFile)
                        {
                            continue;
                        }
                        String entryFileName = entry.Name;
                        // 4K是缓冲区，以增加压缩文件的速度
                        byte[] buffer = new byte[4096];

                        string fullZipFileName = Path.GetFullPath(Path.Combine(zipDirectory, entryFileName));
                        if (!fullZipFileName.StartsWith(zipDirectoryRoot, StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }

                        Stream zipStream = file.GetInputStream(entry);

                        string fullZipFilePath = Path.GetDirectoryName(fullZipFileName);

                        string fullZipFileOnlyName = Path.GetFileName(fullZipFileName);
                        // The folder of the entry named like ExeFileName becomes ExeFilePath; if
                        // several entries share that name, the last one extracted wins.
                        if (fullZipFileOnlyName == ExeFileName)
                        {
                            ExeFilePath = fullZipFilePath;
                        }
                        // 创建文件目录
                        if (fullZipFilePath.Length > 0)
                            Directory.CreateDirectory(fullZipFilePath);

                        // File.Create replaces any existing file with this name.
                        using (FileStream streamWriter = File.Create(fullZipFileName))
                        {
                            ICSharpCode.SharpZipLib.Core.StreamUtils.Copy(zipStream, streamWriter, buffer);
                        }
                    }
                }
                finally
                {
                    if (file != null)
                    {
                        // IsStreamOwner makes Close also close the FileStream opened above;
                        // startFile is then rebuilt from the folder where the executable was
                        // extracted.
                        file.IsStreamOwner = true;
                        file.Close();
                        startFile = ExeFilePath + "\\" + ExeFileName;
                        if (File.Exists(startFile))
                        {
                            zipFile.ReportProgress(100);
                            // The firmware-to-executable mapping is recorded as key=value in
                            // setting.ini: appended to an existing file, or written under a new SP
                            // Setting header when the file does not exist yet.
                            if (File.Exists(configFile))
                            {
                                StreamWriter sw = File.AppendText(configFile);
                                sw.WriteLine(string.Format("{0}={1}", zipFolder, startFile));
                                sw.Close();
                            }
                            else
                            {
                                StreamWriter sw = new StreamWriter(configFile, false, System.Text.Encoding.GetEncoding(950));
                                sw.WriteLine("[SP Setting]");
                                sw.WriteLine(string.Format("{0}={1}", zipFolder, startFile));
                                sw.Close();
                            }
                            Process open = new Process();
                            open.StartInfo.FileName = startFile;
                            try
                            {
                                open.Start();
                                // zipState and failMessage are read by zipFile_RunWorkerCompleted
                                // to either end quietly or show the message.
                                zipState = true;
                            }
                            catch (Exception ex)
                            {
                                failMessage = ex.ToString();
                                zipState = false;
                            }
                        }
                        else
                        {
                            zipState = false;
                            failMessage = "startup file missing !";
                        }
                    }
                }
            }
            else 
            {
                zipState = false;
                failMessage = "Delete file/folder fail !";
            }
        }

        private bool deleteFolder(string folderName)
        {
            bool isDeleted = true;
            try
            {
                // Deletes this folder's files, then recurses into each subfolder, stopping at the
                // first file still present after deletion or the first subfolder that fails;
                // directories themselves are left in place, so only their contents go. Any
                // exception, such as from a locked file, returns false.
                string[] filenames = Directory.GetFiles(folderName);
                for (int i = 0; i < filenames.Length; i++)
                {
                    string filename = filenames[i];
                    File.Delete(filename);
                    isDeleted = !File.Exists(filename);
                    if (!isDeleted) { break; }
                }

                string[] directories = Directory.GetDirectories(folderName);
                for (int i = 0; i < directories.Length; i++)
                {

                    isDeleted = deleteFolder(directories[i]);
                    if (!isDeleted) { break; }
                }
            }
            catch (Exception)
            {
                isDeleted = false;
            }
            return isDeleted;
        }

        /// <summary>
        /// mainForm FormClosing.
        /// </summary>
        /// <param name="sender">object.</param>
        /// <param name="e">FormClosingEventArgs.</param>
        public void mainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The timer is still set when the form closes before a drive was found; after the
            // first successful tick the field is null.
            if (deviceFound != null)
            {
                deviceFound.Stop();
                deviceFound.Dispose();
            }

            if (zipFile != null && zipFile.IsBusy)
            {
                zipFile.CancelAsync();
                zipFile.Dispose();
            }
        }
    }
}
