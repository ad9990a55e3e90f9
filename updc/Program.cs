using System;
using System.Diagnostics;
using System.IO;

namespace updc
{
    /// <summary>
    /// Started by evratra from its temp\ folder: waits for evratra to exit, moves the newer
    /// evratra.exe and sirin-launcher.dll up into the launcher's folder and starts evratra.exe again.
    /// </summary>
    internal static class Program
    {
        private static readonly string[] Files = { "evratra.exe", "sirin-launcher.dll" };

        private static void Main()
        {
            foreach (var process in Process.GetProcessesByName("evratra"))
                process.WaitForExit();

            var temp = AppDomain.CurrentDomain.BaseDirectory;
            var launcher = Path.GetFullPath(Path.Combine(temp, ".."));

            foreach (var name in Files)
            {
                var source = Path.Combine(temp, name);
                if (!File.Exists(source))
                    continue;

                var target = Path.Combine(launcher, name);
                var lastWrite = File.GetLastWriteTime(source);
                File.Delete(target);
                File.Move(source, target);
                File.SetLastWriteTime(target, lastWrite);
            }

            Process.Start(new ProcessStartInfo(Path.Combine(launcher, "evratra.exe")) { WorkingDirectory = launcher });
        }
    }
}
