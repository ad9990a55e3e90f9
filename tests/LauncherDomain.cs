/*
 * Start builds a separate AppDomain, creates this class inside it and returns a proxy. Every later
 * method therefore runs in that domain, with its own copy of UpdaterFiles' static state and its
 * own web-request prefix table. Connect is called once through the proxy: it redirects the update
 * host and subscribes to UpdaterFiles' events, which append to raised. The test-facing methods
 * then call the launcher's code synchronously and return plain values across the domain boundary.
 */
using System;
using System.IO;
using System.Net;
using RFLauncher.Updater;
using RFLauncher.utility;

namespace RFLauncher.Tests
{
    /// <summary>
    /// Runs the launcher's code in an AppDomain whose base directory ends with a separator, as it does when
    /// evratra.exe starts (the test runner's domain has none), with "https://files.example/" mapped onto
    /// the FileServer through WebRequest.Create.
    /// </summary>
    public class LauncherDomain : MarshalByRefObject, IWebRequestCreate
    {
        private string local;
        private string raised = "";

        public static LauncherDomain Start(string local)
        {
            // Trimming and then adding one separator means "bin" and "bin\" both become "bin\".
            var setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\') + Path.DirectorySeparatorChar };
            var domain = AppDomain.CreateDomain("launcher", null, setup);
            var launcher = (LauncherDomain)domain.CreateInstanceAndUnwrap(typeof(LauncherDomain).Assembly.FullName, typeof(LauncherDomain).FullName);
            launcher.Connect(local);
            return launcher;
        }

        public void Connect(string local)
        {
            this.local = local;
            // Requests whose URI begins with this prefix are created by Create below instead of
            // the default HTTPS handler.
            WebRequest.RegisterPrefix("https://files.example/", this);
            UpdaterFiles.NewVersion += v => raised += "NewVersion " + v;
            UpdaterFiles.DefaultDownload += (s, e) => raised += "DefaultDownload";
            UpdaterFiles.Error += ex => raised += "Error";
            UpdaterFiles.Message += m => raised += "Message";
        }

        public WebRequest Create(Uri uri)
        {
            return WebRequest.Create(local + uri.PathAndQuery.TrimStart('/'));
        }

        public string BaseDirectory => AppDomain.CurrentDomain.BaseDirectory;

        public bool UpdateClient()
        {
            return new Selectel2().UpdateClient();
        }

        public void DownloadFile(string filename, string toFile)
        {
            Selectel.DownloadFile(filename, toFile).Wait();
        }

        /// <summary>UpdaterFiles.Initialize() with this saved version (none when null): the events it raised.</summary>
        public string CheckClientVersion(string saved)
        {
            // The saved version is cleared first every time, so a null argument tests the
            // no-client case rather than whatever file the previous call left behind.
            File.Delete(BaseDirectory + "client.ver");
            if (saved != null)
            {
                UpdaterFiles.CurrentVersion = Version.Parse(saved);
                UpdaterFiles.SaveCurrentVersion();
            }

            raised = "";
            UpdaterFiles.Initialize().Wait();
            // Only a lone DefaultDownload gets the first listed key file appended, which gives,
            // for example, "DefaultDownload client.zip".
            return raised + (raised == "DefaultDownload" ? " " + UpdaterFiles.AccessVersions[0].KeyFile : "");
        }

        public override object InitializeLifetimeService()
        {
            // Returning null gives the proxy an unlimited lease, so it stays usable however long
            // the test run lasts.
            return null;
        }
    }
}
