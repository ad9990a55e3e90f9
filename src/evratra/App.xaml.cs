using System;
using System.Windows;
using System.IO;
using System.Diagnostics;
using System.Net;

namespace RFLauncher
{
    /// <summary>
    /// Логика взаимодействия для App.xaml
    /// </summary>
    public partial class App : Application
    {
        public static bool IsRunning = false;

        public App()
        {
            IsRunning = true;
            Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "\\temp\\");
            Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "\\Launcher\\");
            // Process-wide setting, applied before UpdateClient so any web requests made during
            // that call can negotiate these protocols.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            if (new utility.Selectel2().UpdateClient() == true)
            {
                File.WriteAllBytes(AppDomain.CurrentDomain.BaseDirectory + "\\temp\\updc.exe", RFLauncher.Properties.Resources.updc);
                Process.Start(AppDomain.CurrentDomain.BaseDirectory + "\\temp\\updc.exe");
                // Exits with code 0 from inside the constructor, so no window of this instance
                // opens while updc.exe runs.
                Environment.Exit(0);
            }
        }
    }
}
