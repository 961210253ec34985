/*
 * Runs the program's entry point end to end through TestMachine, with setting.ini pointed at a
 * local UpdateServer that serves SSDFWUpdate.ini and one firmware zip. The tests follow the listed
 * firmware through to a started kit, and they cover a failed download and a zip without its exe.
 * They also run the recovery path that offers a volume and calls format.com, and the ends for no
 * drive and a second start. Each test is judged by the message boxes its run showed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace FendaLix.Tests
{
    public class ProgramTests
    {
        static readonly string Kit = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "out", "kit", "FWUpdate.exe");

        /// <summary>
        /// Disposing the ZipOutputStream finishes the archive before ToArray, and ToArray still
        /// works on the MemoryStream once it is closed.
        /// </summary>
        static byte[] Zip(string name, byte[] content)
        {
            var bytes = new MemoryStream();
            using (var zip = new ZipOutputStream(bytes))
            {
                zip.PutNextEntry(new ZipEntry(name));
                zip.Write(content, 0, content.Length);
            }
            return bytes.ToArray();
        }

        /// <summary>
        /// The ini lists firmware 600ABBF0 with its zip and the exe to start from it, and Drive0
        /// reports that firmware.
        /// </summary>
        static Dictionary<string, byte[]> UpdateFiles(byte[] kit)
        {
            return new Dictionary<string, byte[]>
            {
                { "SSDFWUpdate.ini", System.Text.Encoding.ASCII.GetBytes("[QuadeTec SSD FW Update Tool]\r\n600ABBF0=QT600ABBF0.zip,FWUpdate.exe\r\n") },
                { "QT600ABBF0.zip", kit },
            };
        }

        [Fact]
        public void AListedFirmwareIsDownloadedUnzippedAndItsKitStarted()
        {
            // Removed first so that a started.log from an earlier run cannot satisfy the check
            // below.
            string folder = Path.Combine(Application.StartupPath, "600ABBF0");
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
            using (var machine = new TestMachine(TestMachine.Drive0))
            using (var server = new UpdateServer(UpdateFiles(Zip("tool/FWUpdate.exe", File.ReadAllBytes(Kit)))))
            {
                TestMachine.SetServer(server.Address);

                Assert.Empty(machine.RunProgram());

                string setting = File.ReadAllText(Path.Combine(Application.StartupPath, "setting.ini"));
                // setting.ini must now point the firmware key at the exe under the firmware's
                // folder, where the zip's tool/FWUpdate.exe was unpacked.
                Assert.Matches(@"600ABBF0=.*600ABBF0[\\/]tool[\\/]FWUpdate\.exe", setting);
                // The kit records its start in started.log, under the folder it was unzipped to.
                for (int i = 0; i < 100 && Directory.GetFiles(folder, "started.log", SearchOption.AllDirectories).Length == 0; i++)
                    Thread.Sleep(100);
                // Up to 100 waits of 100 ms, about 10 seconds, are allowed for the started kit to
                // write its log.
                Assert.NotEmpty(Directory.GetFiles(folder, "started.log", SearchOption.AllDirectories));
            }
        }

        [Fact]
        public void AnUnreachableServerAndAKitWithoutItsExeGiveTheirMessages()
        {
            using (var machine = new TestMachine(TestMachine.Drive0))
            {
                // FreePort gives a port that was just released, so nothing listens there and the
                // download fails.
                TestMachine.SetServer("http://127.0.0.1:" + TestMachine.FreePort());
                Assert.StartsWith("System.Net.WebException", Assert.Single(machine.RunProgram()));

                using (var server = new UpdateServer(UpdateFiles(Zip("readme.txt", new byte[] { 1, 2, 3 }))))
                {
                    TestMachine.SetServer(server.Address);
                    // The zip now holds no FWUpdate.exe, so the run ends with this message.
                    Assert.Equal(new[] { "startup file missing !" }, machine.RunProgram());
                }
            }
        }

        [Fact]
        public void AnUnlistedFirmwareOffersTheVolumeToRecoverAndFormatsTheChosenDrive()
        {
            // Firmware 600ABBF1 is not in the ini, which sends the run down the recovery path.
            using (var machine = new TestMachine(TestMachine.Drive0.Replace("600ABBF0", "600ABBF1")))
            using (var server = new UpdateServer(UpdateFiles(new byte[0])))
            {
                string args = Path.Combine(machine.Folder, "format.args");
                // The script, found first on PATH, records its arguments in format.args and then
                // waits on read for input.
                File.WriteAllText(Path.Combine(machine.Folder, "format.com"), "#!/bin/sh\necho \"$@\" > " + args + "\nread answer\n");
                System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(machine.Folder, "format.com")).WaitForExit();
                // Format.com runs in c:\windows\system32, and Mono puts the path E:\... in the folder E:.
                string volume = Path.Combine(Environment.CurrentDirectory, "E:");
                if (Directory.Exists(volume))
                    Directory.Delete(volume, true);
                Directory.CreateDirectory(volume);
                Directory.CreateDirectory(Path.Combine(Environment.CurrentDirectory, "c:", "windows", "system32"));
                TestMachine.SetServer(server.Address);
                string[] offered = null;

                List<string> messages = machine.RunProgram(form =>
                {
                    offered = form.driveLetter;
                    ((ComboBox)form.Controls["comboBoxType"]).SelectedItem = "NTFS";
                    ((Button)form.Controls["buttonOK"]).PerformClick();
                });

                Assert.Equal(new[] { @"E:\" }, offered);
                // NTFS comes from the chosen type, and E: comes from the letter of the only
                // offered mount point.
                Assert.Equal("/fs:NTFS /v:USB_Disk /q E:", File.ReadAllText(args).Trim());
                Assert.Equal("No device , Please plug in the device.", messages.First());
                Assert.StartsWith("Recover ", messages.Last());
            }
        }

        [Fact]
        public void NoDriveOrASecondStartEndsTheProgramWithItsMessage()
        {
            using (var machine = new TestMachine())
            {
                Assert.Equal(new[] { "No device , Please plug in the device." }, machine.RunProgram());

                mainForm first = null;
                // A mainForm created before the entry point runs makes this run find the program
                // already open.
                List<string> messages = machine.RunProgram(before: () => first = new mainForm());
                first.Dispose();
                Assert.Contains("Tool Already run , the program will be colsed.", messages);
            }
        }
    }
}
