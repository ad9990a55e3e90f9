/*
 * Checks that the StartupUri in App.xaml names a page compiled into the evratra assembly. It does
 * this by finding the lowercased .baml name among the keys of evratra.g.resources, so
 * MainWindow.xaml, for example, must appear as mainwindow.baml.
 */
using System.Collections;
using System.IO;
using System.Linq;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using RFLauncher.utility;
using Xunit;

namespace RFLauncher.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartupUriNamesACompiledPageAtTheApplicationRoot()
        {
            // App.xaml is found relative to this test's source file, whose path the compiler fills
            // in through CallerFilePath.
            var appXaml = Path.Combine(Path.GetDirectoryName(SourcePath()), "..", "src", "evratra", "App.xaml");
            var startupUri = (string)XDocument.Load(appXaml).Root.Attribute("StartupUri");
            var page = Path.ChangeExtension(startupUri.ToLowerInvariant(), ".baml");

            using (var resources = typeof(r3EngineConfig).Assembly.GetManifestResourceStream("evratra.g.resources"))
            using (var reader = new ResourceReader(resources))
                Assert.Contains(page, reader.Cast<DictionaryEntry>().Select(entry => (string)entry.Key));
        }

        private static string SourcePath([CallerFilePath] string path = null) => path;
    }
}
