// Stand-in for the firmware update program that the update kit carries, not part of FendaLix:
// FendaLix unzips the kit and starts this program, which records that it ran in started.log
// beside itself.
using System;
using System.IO;

class FWUpdate
{
    static void Main()
    {
        string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "started.log");
        File.AppendAllText(log, DateTime.Now.ToString("s") + " firmware update tool started" + Environment.NewLine);
        Console.WriteLine("firmware update tool started");
    }
}
