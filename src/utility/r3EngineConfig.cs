/*
 * Moves game client settings between R3Engine.ini and the settings page. LoadSettings reads raw
 * strings into the r3 fields and copies the saved username and remember-me flag into the shared
 * UserData. updateUIWithSavedValues turns those strings into radio and checkbox states and fills
 * the resolution list. SaveSettings reads SettingsPage.Instance back into the fields and writes
 * them to the file. LoadSettings must run before the other two, because they read the fields it
 * fills.
 */
using RFLauncher.controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RFLauncher.utility
{
    class r3EngineConfig
    {
        UserData userData;
        ScreenResolutions screen;
        /// <summary>
        /// Reader and writer for R3Engine.ini, used by every load and save in this class.
        /// </summary>
        INIFile ini;

        //r3Engine properties
        internal string r3Language;
        /// <summary>
        /// Each r3 field holds the raw INI text, such as "1024", "2" or "TRUE", not a parsed value.
        /// </summary>
        internal string r3ScreenXSize;
        internal string r3ScreenYSize;
        internal string r3TextureDetail;
        internal string r3DynamicLight;
        internal string r3BboShasi;
        internal string r3bMouseAccelation;
        internal string r3bDetailTexture;
        internal string r3Music;
        internal string r3Sound;
        internal string r3ShadowDetail;
        internal string r3bFullScreen;
        internal string savedUser;
        internal string rememberMe;

        public r3EngineConfig()
        {
            this.userData = UserData.Instance;
            // The relative path means the file is looked up in the process's current directory,
            // not beside the executable.
            this.ini = new INIFile(@".\R3Engine.ini");
        }


        /// <summary>
        /// Only forwards to LoadSettings.
        /// </summary>
        public void initSettings()
        {
            LoadSettings();
        }

        public void LoadSettings()
        {
            r3Language = ini.ReadValue("Setup", "Language");
            r3ScreenXSize = ini.ReadValue("RenderState", "ScreenXSize");
            r3ScreenYSize = ini.ReadValue("RenderState", "ScreenYSize");
            r3TextureDetail = ini.ReadValue("RenderState", "TextureDetail");
            r3DynamicLight = ini.ReadValue("RenderState", "DynamicLight");
            r3ShadowDetail = ini.ReadValue("RenderState", "ShadowDetail");
            r3bMouseAccelation = ini.ReadValue("RenderState", "bMouseAccelation");
            r3bFullScreen = ini.ReadValue("RenderState", "bFullScreen");
            r3bDetailTexture = ini.ReadValue("RenderState", "bDetailTexture");
            r3BboShasi = ini.ReadValue("RenderState", "BboShasi");
            r3Sound = ini.ReadValue("Sound", "Sound");
            r3Music = ini.ReadValue("Sound", "Music");
            savedUser = ini.ReadValue("Hive_User", "username");
            rememberMe = ini.ReadValue("Hive_User", "rememberme");

            //Set state from R3Engine.ini
            userData.Username = savedUser;
            // Only the exact text TRUE counts; "true" or any other text gives false.
            userData.RememberMe = rememberMe == "TRUE";

        }

        /// <summary>
        /// Every extract call runs first, so the fields hold the page's choices. A radio group with
        /// nothing checked keeps the value loaded from the file.
        /// </summary>
        public void SaveSettings()
        {

            //Extract values from UI elements (reverse how we set the UI elements)
            extractNewResolutionFromUI();
            extractNewTextureDetailValueFromUI();
            extractNewDynamicLightValueFromUI();
            extractNewGlowEffectValueFromUI();
            extractNewShadowDetailValueFromUI();
            ExtractNewSoundEffectsValueFromUi();
            extractNewMusicValueFromUI();
            extractNewWindowModeValueFromUI();
            extractNewMouseAccellerationValueFromUI();
            extractNewDetailedTexturesValueFromUI();

            //Save settings to .INI
            if (r3ScreenXSize.Length > 1 && r3ScreenYSize.Length > 1)
            {
                ini.WriteValue("RenderState", "ScreenXSize", r3ScreenXSize);
                ini.WriteValue("RenderState", "ScreenYSize", r3ScreenYSize);
            }
            else
            {
                ini.WriteValue("RenderState", "ScreenXSize", "1024");
                ini.WriteValue("RenderState", "ScreenYSize", "768");
            }

            // Language and the remembered user are not written here; SetLanguage and
            // writeRememberMePreferencesToConfig write those keys.
            ini.WriteValue("RenderState", "TextureDetail", r3TextureDetail);
            ini.WriteValue("RenderState", "DynamicLight", r3DynamicLight);
            ini.WriteValue("RenderState", "BboShasi", r3BboShasi);
            ini.WriteValue("RenderState", "ShadowDetail", r3ShadowDetail);
            ini.WriteValue("Sound", "Sound", r3Sound);
            ini.WriteValue("Sound", "Music", r3Music);
            ini.WriteValue("RenderState", "bFullScreen", r3bFullScreen);
            ini.WriteValue("RenderState", "bMouseAccelation", r3bMouseAccelation);
            ini.WriteValue("RenderState", "bDetailTexture", r3bDetailTexture);
        }

        /// <summary>
        /// Turning remember-me off also blanks the stored username.
        /// </summary>
        public void writeRememberMePreferencesToConfig(string username, bool rememberMe)
        {
            if (rememberMe == true)
            {
                ini.WriteValue("Hive_User", "rememberMe", "TRUE");
                ini.WriteValue("Hive_User", "username", username);
            }
            else
            {
                ini.WriteValue("Hive_User", "rememberMe", "FALSE");
                ini.WriteValue("Hive_User", "username", "");
            }
        }

        public void SetLanguage(LangItem item)
        {
            // A null NameFromINI falls back to Philippines.
            ini.WriteValue("Setup", "Language", item.NameFromINI == null ? "Philippines" : item.NameFromINI);
        }

        /// <summary>
        /// Expects WIDTHxHEIGHT, so "1280x720" gives 1280 and 720. Text without an x leaves both
        /// fields unchanged, and anything after a second x is ignored.
        /// </summary>
        public void extractNewResolutionFromUI()
        {
            string resolution = SettingsPage.Instance.cboResolutions;
            if (resolution.Contains("x"))
            {
                string[] parts = resolution.Split('x');
                r3ScreenXSize = parts[0];
                r3ScreenYSize = parts[1];
            }
        }

        /// <summary>
        /// Maps the four radio buttons to 0 through 3, the codes setTextureDetailUI reads, and the
        /// first checked button in order wins.
        /// </summary>
        public void extractNewTextureDetailValueFromUI()
        {
            if (SettingsPage.Instance.rdoTextureDetailLow == true)
            {
                r3TextureDetail = "0";
            }
            else if (SettingsPage.Instance.rdoTextureDetailMid == true)
            {
                r3TextureDetail = "1";
            }
            else if (SettingsPage.Instance.rdoTextureDetailHigh == true)
            {
                r3TextureDetail = "2";
            }
            else if (SettingsPage.Instance.rdoTextureDetailVeryHigh == true)
            {
                r3TextureDetail = "3";
            }
        }

        /// <summary>
        /// Off, Low, Mid and High map to 0 through 3, matching setDynamicLightUI.
        /// </summary>
        public void extractNewDynamicLightValueFromUI()
        {
            if (SettingsPage.Instance.rdoDynamicLightOff == true)
            {
                r3DynamicLight = "0";
            }
            else if (SettingsPage.Instance.rdoDynamicLightLow == true)
            {
                r3DynamicLight = "1";
            }
            else if (SettingsPage.Instance.rdoDynamicLightMid == true)
            {
                r3DynamicLight = "2";
            }
            else if (SettingsPage.Instance.rdoDynamicLightHigh == true)
            {
                r3DynamicLight = "3";
            }
        }

        /// <summary>
        /// Glow is stored under the BboShasi key and has only three levels, 0 to 2.
        /// </summary>
        public void extractNewGlowEffectValueFromUI()
        {
            if (SettingsPage.Instance.rdoGlowEffectOff == true)
            {
                r3BboShasi = "0";
            }
            else if (SettingsPage.Instance.rdoGlowEffectLow == true)
            {
                r3BboShasi = "1";
            }
            else if (SettingsPage.Instance.rdoGlowEffectHigh == true)
            {
                r3BboShasi = "2";
            }
        }

        /// <summary>
        /// Off, Low, Mid and High map to 0 through 3, matching setShadowDetailUI.
        /// </summary>
        public void extractNewShadowDetailValueFromUI()
        {
            if (SettingsPage.Instance.rdoShadowDetailOff == true)
            {
                r3ShadowDetail = "0";
            }
            else if (SettingsPage.Instance.rdoShadowDetailLow == true)
            {
                r3ShadowDetail = "1";
            }
            else if (SettingsPage.Instance.rdoShadowDetailMid == true)
            {
                r3ShadowDetail = "2";
            }
            else if (SettingsPage.Instance.rdoShadowDetailHigh == true)
            {
                r3ShadowDetail = "3";
            }
        }

        /// <summary>
        /// The mapping is inverted: a checked window box means windowed, so bFullScreen becomes
        /// FALSE.
        /// </summary>
        public void extractNewWindowModeValueFromUI()
        {
            if (SettingsPage.Instance.cboSettingsWindow == true)
            {
                r3bFullScreen = "FALSE";
            }
            else
            {
                r3bFullScreen = "TRUE";
            }
        }

        /// <summary>
        /// Writes the checkbox state as TRUE or FALSE. Unlike the radio groups, this and the other
        /// checkbox extract methods always overwrite their field.
        /// </summary>
        public void extractNewMusicValueFromUI()
        {
            if (SettingsPage.Instance.cboSettingsMusic == true)
            {
                r3Music = "TRUE";
            }
            else
            {
                r3Music = "FALSE";
            }
        }

        public void ExtractNewSoundEffectsValueFromUi()

        {
            if (SettingsPage.Instance.cboSettingsSoundEffects == true)
            {
                r3Sound = "TRUE";
            }
            else
            {
                r3Sound = "FALSE";
            }
        }

        public void extractNewMouseAccellerationValueFromUI()
        {
            if (SettingsPage.Instance.cboSettingsMouseAccelleration == true)
            {
                r3bMouseAccelation = "TRUE";
            }
            else
            {
                r3bMouseAccelation = "FALSE";
            }
        }

        public void extractNewDetailedTexturesValueFromUI()
        {
            if (SettingsPage.Instance.cboSettingsDetailedTextures == true)
            {
                r3bDetailTexture = "TRUE";
            }
            else
            {
                r3bDetailTexture = "FALSE";
            }
        }

        /// <summary>
        /// Puts the current INI size first in the list so it shows as the first choice. It may
        /// appear again further down if the display also reports it.
        /// </summary>
        private void addSystemSupportedResolutionsToSettings()
        {
            screen = new ScreenResolutions();
            List<string> resolutions = screen.getResolutions();

            string currentResolution = getResolutionString(r3ScreenXSize, r3ScreenYSize);
            resolutions.Insert(0, currentResolution);

            SettingsPage.Instance.cboResolutionsDataSource = resolutions;
        }

        /// <summary>
        /// Uses the same WIDTHxHEIGHT form as ScreenResolutions, so "1024" and "768" give
        /// "1024x768".
        /// </summary>
        private string getResolutionString(string x, string y)
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(x);
            stringBuilder.Append("x");
            stringBuilder.Append(y);

            return stringBuilder.ToString();
        }

        //Updates the UI with our read and loaded settings from the .ini
        public void updateUIWithSavedValues(SettingsPage settings)
        {
            // Each set method only checks the option that matches the loaded code, and codes it
            // does not know leave the page unchanged.
            this.setTextureDetailUI();
            this.setDynamicLightUI();
            this.setGlowEffectUI();
            this.setShadowDetailUI();
            this.setMiscCheckboxUI();

            // Runs last and reads r3ScreenXSize and r3ScreenYSize, which LoadSettings must have
            // filled.
            this.addSystemSupportedResolutionsToSettings();
        }

        private void setTextureDetailUI()
        {
            // Codes outside 0 to 3 match no case and leave the radio buttons as they are.
            switch (r3TextureDetail)
            {
                case "0":
                    SettingsPage.Instance.rdoTextureDetailLow = true;
                    break;
                case "1":
                    SettingsPage.Instance.rdoTextureDetailMid = true;
                    break;
                case "2":
                    SettingsPage.Instance.rdoTextureDetailHigh = true;
                    break;
                case "3":
                    SettingsPage.Instance.rdoTextureDetailVeryHigh = true;
                    break;
            }
        }

        /// <summary>
        /// Reverse of extractNewDynamicLightValueFromUI.
        /// </summary>
        private void setDynamicLightUI()
        {
            switch (r3DynamicLight)
            {
                case "0":
                    SettingsPage.Instance.rdoDynamicLightOff = true;
                    break;
                case "1":
                    SettingsPage.Instance.rdoDynamicLightLow = true;
                    break;
                case "2":
                    SettingsPage.Instance.rdoDynamicLightMid = true;
                    break;
                case "3":
                    SettingsPage.Instance.rdoDynamicLightHigh = true;
                    break;
            }
        }

        private void setGlowEffectUI()
        {
            // Glow has only codes 0 to 2, matching extractNewGlowEffectValueFromUI.
            switch (r3BboShasi)
            {
                case "0":
                    SettingsPage.Instance.rdoGlowEffectOff = true;
                    break;
                case "1":
                    SettingsPage.Instance.rdoGlowEffectLow = true;
                    break;
                case "2":
                    SettingsPage.Instance.rdoGlowEffectHigh = true;
                    break;
            }
        }

        /// <summary>
        /// Reverse of extractNewShadowDetailValueFromUI.
        /// </summary>
        private void setShadowDetailUI()
        {
            switch (r3ShadowDetail)
            {
                case "0":
                    SettingsPage.Instance.rdoShadowDetailOff = true;
                    break;
                case "1":
                    SettingsPage.Instance.rdoShadowDetailLow = true;
                    break;
                case "2":
                    SettingsPage.Instance.rdoShadowDetailMid = true;
                    break;
                case "3":
                    SettingsPage.Instance.rdoShadowDetailHigh = true;
                    break;
            }
        }

        /// <summary>
        /// Only ever checks boxes and never clears them, so a FALSE in the file leaves a box as it
        /// is. ToUpper makes the test case-insensitive, so "true" counts, but it throws if a field
        /// is null.
        /// </summary>
        private void setMiscCheckboxUI()
        {
            if (r3Music.ToUpper() == "TRUE")
            {
                SettingsPage.Instance.cboSettingsMusic = true;
            }

            if (r3bMouseAccelation.ToUpper() == "TRUE")
            {
                SettingsPage.Instance.cboSettingsMouseAccelleration = true;
            }

            if (r3Sound.ToUpper() == "TRUE")
            {
                SettingsPage.Instance.cboSettingsSoundEffects = true;
            }

            if (r3bDetailTexture.ToUpper() == "TRUE")
            {
                SettingsPage.Instance.cboSettingsDetailedTextures = true;
            }

            // Inverted like the extract side: a FALSE bFullScreen checks the window box.
            if (r3bFullScreen.ToUpper() == "FALSE")
            {
                SettingsPage.Instance.cboSettingsWindow = true;
            }
        }

    }
}
