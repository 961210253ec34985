using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace FendaLix.Tests
{
    /// <summary>
    /// The simulated machine of the stand-ins for one test: its description file, the folder of
    /// window records and a folder for programs put first on PATH.
    /// </summary>
    public sealed class TestMachine : IDisposable
    {
        public const string Drive0 = "0 | QuadeTec SSD 128GB | 600ABBF0 | QT2026000001 | 250069680 | 0951 | 1666 | 0123456789AB | 1 | E";
        public const string Drive2 = "2 | QuadeTec SSD 256GB | 610ABBF0 | QT2026000002 | 500118192 | 0951 | 1667 | 0123456789CD | 3 | -";

        public readonly string Folder = Path.Combine(Path.GetTempPath(), "fendalix-test-" + Guid.NewGuid().ToString("N"));
        readonly string path = Environment.GetEnvironmentVariable("PATH");
        int runs;

        public TestMachine(params string[] drives)
        {
            Directory.CreateDirectory(Folder);
            Environment.SetEnvironmentVariable("FENDALIX_MACHINE", Path.Combine(Folder, "machine.txt"));
            Environment.SetEnvironmentVariable("PATH", Folder + ":" + path);
            Describe(drives);
        }

        public void Describe(params string[] drives)
        {
            File.WriteAllLines(Environment.GetEnvironmentVariable("FENDALIX_MACHINE"), drives);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("PATH", path);
            Directory.Delete(Folder, true);
        }

        /// <summary>
        /// Runs the program's entry point and gives the text of every message box it showed,
        /// closing each; a FormatForm is handed to answer.
        /// </summary>
        public List<string> RunProgram(Action<FormatForm> answer = null, Action before = null)
        {
            // Each run starts with no window of an earlier run recorded.
            Environment.SetEnvironmentVariable("FENDALIX_WINDOWS", Path.Combine(Folder, "windows" + ++runs));
            return Show(() =>
            {
                if (before != null)
                    before();
                typeof(mainForm).Assembly.EntryPoint.Invoke(null, null);
            }, answer);
        }

        static readonly BlockingCollection<Action> windowJobs = new BlockingCollection<Action>();

        /// <summary>
        /// Mono's Windows Forms hands the work of every later thread, such as the poller's
        /// reports, to the thread that made its first window, so all the tests' windows are
        /// shown from one thread that stays.
        /// </summary>
        static TestMachine()
        {
            var thread = new Thread(() =>
            {
                foreach (Action job in windowJobs.GetConsumingEnumerable())
                    job();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        /// <summary>
        /// Runs show on the window thread and gives the text of every message box shown
        /// meanwhile, closing each; a FormatForm is handed to answer.
        /// </summary>
        public static List<string> Show(Action show, Action<FormatForm> answer = null)
        {
            var messages = new List<string>();
            var handled = new HashSet<Form>();
            FieldInfo text = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic)
                .GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            Exception error = null;
            var done = new ManualResetEvent(false);
            windowJobs.Add(() =>
            {
                var timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += (s, e) =>
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Visible && !(f is mainForm) && handled.Add(f)).ToArray())
                    {
                        if (form is FormatForm)
                            answer((FormatForm)form);
                        else
                        {
                            messages.Add((string)text.GetValue(form));
                            form.Close();
                        }
                    }
                };
                timer.Start();
                try
                {
                    show();
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                timer.Dispose();
                foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                    form.Dispose();
                done.Set();
            });
            Assert.True(done.WaitOne(60000), "the windows were not closed");
            Assert.Null(error);
            return messages;
        }

        /// <summary>
        /// Points the program's setting.ini, beside FendaLix.exe, at the update server.
        /// </summary>
        public static void SetServer(string address)
        {
            File.WriteAllText(Path.Combine(Application.StartupPath, "setting.ini"), "[SP Setting]\r\nhttp=" + address + "\r\n");
        }

        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }

    /// <summary>
    /// A static HTTP server on 127.0.0.1 that sends the given files with their Content-Length.
    /// </summary>
    public sealed class UpdateServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        public readonly string Address = "http://127.0.0.1:" + TestMachine.FreePort();

        public UpdateServer(Dictionary<string, byte[]> files)
        {
            listener.Prefixes.Add(Address + "/");
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        HttpListenerContext context = listener.GetContext();
                        byte[] body;
                        if (files.TryGetValue(context.Request.Url.AbsolutePath.TrimStart('/'), out body))
                        {
                            context.Response.ContentLength64 = body.Length;
                            context.Response.OutputStream.Write(body, 0, body.Length);
                        }
                        else
                            context.Response.StatusCode = 404;
                        context.Response.Close();
                    }
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
