/*
 * Decides at startup whether the game client needs a full download or an update. Initialize loads
 * the saved version from client.ver in the application base directory and fetches the server's
 * version list into AccessVersions. It then raises at most one of Error, Message, DefaultDownload
 * or NewVersion, and none when the client is current. DefaultUpdate downloads the first listed
 * entry's key file into temp\, so it needs Initialize to have filled the list first.
 * SaveCurrentVersion writes CurrentVersion back for the next start.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using RFLauncher.controls;
using RFLauncher.utility;

namespace RFLauncher.Updater
{
    public static class UpdaterFiles
    {
        public delegate void VersionEventHandler(Version version);
        public delegate void ErrorEventHandler(Exception ex);

        public static event VersionEventHandler NewVersion;
        public static event ErrorEventHandler Error;
        public static event StringEventHandler Message;
        public static event EventHandler DefaultDownload;

        private const string VersionList = "version.txt";
        public static readonly Version DefaultVersion = new Version(1, 0, 0, 0);
        /// <summary>
        /// Built by plain concatenation, so it names a file inside the folder only when
        /// BaseDirectory ends with a separator.
        /// </summary>
        private static string CurrentVersionFile => AppDomain.CurrentDomain.BaseDirectory + "client.ver";

        public static Version CurrentVersion { get; set; } = DefaultVersion;
        public static List<VersionFile> AccessVersions { get; private set; } = new List<VersionFile>();

        public static async Task Initialize()
        {
            CurrentVersion = File.Exists(CurrentVersionFile) && Version.TryParse(File.ReadAllText(CurrentVersionFile).Trim(), out var saved)
                ? saved
                : DefaultVersion;

            try
            {
                var lines = await Selectel.ReadAllLines(VersionList);
                if (lines == null || lines.Length == 0)
                {
                    Message?.Invoke("The list of client versions could not be read.");
                    return;
                }

                // Any line that Version.Parse rejects throws here and is reported through Error,
                // and AccessVersions keeps its previous list because the assignment never happens.
                AccessVersions = lines.Select(l => new VersionFile(l)).ToList();
            }
            catch (Exception ex)
            {
                Error?.Invoke(ex);
                return;
            }

            if (CurrentVersion == DefaultVersion)
            {
                DefaultDownload?.Invoke(null, EventArgs.Empty);
                return;
            }

            var last = AccessVersions.Last().Version;
            if (last > CurrentVersion)
                NewVersion?.Invoke(last);
        }

        public static void SaveCurrentVersion()
        {
            File.WriteAllText(CurrentVersionFile, CurrentVersion.ToString());
        }

        public static async Task DefaultUpdate(ProgressBar bar, Label title)
        {
            // First() throws on an empty list, so this works only after Initialize has read at
            // least one line.
            var keyFile = AccessVersions.First().KeyFile;
            await Selectel.DownloadFile("https://files.example/new2/" + keyFile, AppDomain.CurrentDomain.BaseDirectory + "temp\\" + keyFile, bar, title);
        }
    }

    public class VersionFile
    {
        public Version Version { get; private set; }
        public string KeyFile { get; private set; }

        public VersionFile(string line)
        {
            var parts = line.Split('|');
            Version = Version.Parse(parts[0].Trim());
            KeyFile = parts.Length > 1 ? parts[1].Trim() : "";
        }
    }
}
