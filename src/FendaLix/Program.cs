/*
 * Entry point: shows mainForm only if its constructor has not already disposed it, as it does when
 * another instance is running.
 */
using System;
using System.Windows.Forms;

namespace FendaLix
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            mainForm form = new mainForm();
            if (!form.IsDisposed)
                Application.Run(form);
        }
    }
}
