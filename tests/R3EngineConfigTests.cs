/*
 * Checks r3EngineConfig against an R3Engine.ini in the working directory. Loading maps the keys of
 * Setup, RenderState, Sound and Hive_User to the config's fields or to UserData. The remember-me
 * preference round-trips through the file, and SetLanguage rewrites a single line. Each test
 * writes or deletes the file first, so none depends on what another test left behind.
 */
using System.IO;
using RFLauncher.controls;
using RFLauncher.utility;
using Xunit;

namespace RFLauncher.Tests
{
    public class R3EngineConfigTests
    {
        private const string Ini = @".\R3Engine.ini";

        [Fact]
        public void LoadSettingsReadsTheGameSettings()
        {
            File.WriteAllLines(Ini, new[]
            {
                "[Setup]", "Language=English",
                "[RenderState]", "ScreenXSize=1280", "ScreenYSize=1024", "TextureDetail=2", "DynamicLight=1",
                "ShadowDetail=3", "bMouseAccelation=FALSE", "bFullScreen=TRUE", "bDetailTexture=TRUE", "BboShasi=0",
                "[Sound]", "Sound=TRUE", "Music=FALSE",
                "[Hive_User]", "username=player", "rememberMe=TRUE"
            });
            var config = new r3EngineConfig();

            config.LoadSettings();

            // Values come back as the file's raw text, so "TRUE", "FALSE" and the numbers stay
            // strings.
            Assert.Equal(new[] { "English", "1280", "1024", "2", "1", "3", "FALSE", "TRUE", "TRUE", "0", "TRUE", "FALSE" },
                new[] { config.r3Language, config.r3ScreenXSize, config.r3ScreenYSize, config.r3TextureDetail, config.r3DynamicLight,
                    config.r3ShadowDetail, config.r3bMouseAccelation, config.r3bFullScreen, config.r3bDetailTexture, config.r3BboShasi,
                    config.r3Sound, config.r3Music });
            // The Hive_User values are not kept on the config but on the UserData singleton.
            Assert.Equal("player", UserData.Instance.Username);
            Assert.True(UserData.Instance.RememberMe);
        }

        [Fact]
        public void RememberMeIsWrittenAndReadBack()
        {
            // Starting with no file checks that writing the preference creates it.
            File.Delete(Ini);
            var config = new r3EngineConfig();

            config.writeRememberMePreferencesToConfig("player", true);
            config.LoadSettings();
            Assert.True(UserData.Instance.RememberMe);
            Assert.Equal("player", UserData.Instance.Username);

            config.writeRememberMePreferencesToConfig("player", false);
            config.LoadSettings();
            Assert.False(UserData.Instance.RememberMe);
            // Turning remember-me off also clears the saved user name to empty.
            Assert.Equal("", UserData.Instance.Username);
        }

        [Fact]
        public void SetLanguageWritesTheLanguagesIniNameAndKeepsTheRest()
        {
            File.WriteAllLines(Ini, new[] { "; game settings", "[Setup]", "Language=English", "Nation=1", "", "[Sound]", "Music=TRUE" });
            // The third field is the name written to the INI, so "Russia", not the display name,
            // becomes the Language value.
            var item = new LangItem("Русский|ru|Russia|ru_full.zip");

            new r3EngineConfig().SetLanguage(item);

            // Only the Language line changes; the comment, the blank line, the other keys and
            // their order are all kept.
            Assert.Equal(new[] { "; game settings", "[Setup]", "Language=Russia", "Nation=1", "", "[Sound]", "Music=TRUE" }, File.ReadAllLines(Ini));
            Assert.Equal(new[] { "Русский", "ru", "Russia", "ru_full.zip" }, new[] { item.Name, item.Code, item.NameFromINI, item.FileKey });
            var shorter = new LangItem("English|en");
            // Missing trailing fields read back as empty strings.
            Assert.Equal(new[] { "English", "en", "", "" }, new[] { shorter.Name, shorter.Code, shorter.NameFromINI, shorter.FileKey });
        }
    }
}
