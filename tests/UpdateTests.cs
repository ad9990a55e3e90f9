/*
 * Exercises the launcher's update code end to end against the shared FileServer, through the
 * LauncherDomain proxy. The Update collection runs these tests one after another, since they all
 * change the same served files.
 */
using System.IO;
using Xunit;

namespace RFLauncher.Tests
{
    [Collection("Update")]
    public class UpdateTests
    {
        private readonly FileServer server = FileServer.Instance;

        [Fact]
        public void SelfUpdateDownloadsANewerLauncherOnlyWhenTheServerListsOne()
        {
            var newer = new byte[] { 1, 2, 3, 4, 5 };
            server.Put("/new2/version.xml", "[{\"RelativePath\":\"evratra.exe\",\"Seria\":\"2026\",\"Version\":\"9.9.9.9\"}]");
            server.Put("/new2/evratra.exe", newer);

            Assert.True(server.Launcher.UpdateClient());
            Assert.Equal(newer, File.ReadAllBytes(server.Launcher.BaseDirectory + "temp\\evratra.exe"));

            // Serving the launcher's own version.xml back makes the server's list match the local
            // one. The second call must then download nothing, so only the list is requested.
            var local = File.ReadAllText("version.xml");
            Assert.Contains("\"evratra.exe\"", local);
            server.Put("/new2/version.xml", local);
            server.Requests.Clear();

            Assert.False(server.Launcher.UpdateClient());
            Assert.Equal(new[] { "/new2/version.xml" }, server.Requests);
        }

        [Fact]
        public void DownloadFileHasTheWholeFileWhenItReturns()
        {
            var data = new byte[1 << 20];
            // The fixed seed gives the same 1 MiB on every run. Comparing right after DownloadFile
            // returns checks that the file is already complete, not still being written.
            new System.Random(1).NextBytes(data);
            server.Put("/new2/client.zip", data);
            var file = server.Launcher.BaseDirectory + "client.zip";

            server.Launcher.DownloadFile("client.zip", file);
            Assert.Equal(data, File.ReadAllBytes(file));
        }

        [Fact]
        public void ClientUpdateCheckFollowsTheSavedVersion()
        {
            server.Put("/new2/version.txt", "1.0.0.1|client.zip\r\n1.0.0.2|lang/update2.zip\r\n1.0.0.3|lang/update3.zip\r\n");

            Assert.Equal("DefaultDownload client.zip", server.Launcher.CheckClientVersion(null));
            Assert.Equal("NewVersion 1.0.0.3", server.Launcher.CheckClientVersion("1.0.0.2"));
            Assert.Equal("", server.Launcher.CheckClientVersion("1.0.0.3"));

            server.Remove("/new2/version.txt");
            // With the list gone the server answers 404. Either an Error or a Message event is
            // accepted, but only one of them.
            Assert.Matches("^(Error|Message)$", server.Launcher.CheckClientVersion("1.0.0.2"));
        }
    }
}
