using RFLauncher.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

namespace RFLauncher.controls
{
    /// <summary>
    /// settingspage.xaml に対する相互作用ロジック
    /// </summary>
    public partial class SettingsPage
    {
        /// <summary>
        /// Two-way wrapper over the resolution combo box's selection, read as a "WxH" string; the
        /// constructor fills the items with plain strings, so the cast matches what it stores.
        /// </summary>
        public string cboResolutions
        {
            get{return (string) _cboResolutions.SelectedItem;}
            set{ _cboResolutions.SelectedItem = value ; }
        }
        /// <summary>
        /// Exposes the combo's ItemsSource; the constructor assigns the string list through this
        /// property before selecting an entry, since a selection can only match an item already
        /// present.
        /// </summary>
        public System.Collections.IEnumerable cboResolutionsDataSource
        {
            get{return _cboResolutions.ItemsSource;}
            set { _cboResolutions.ItemsSource = value; }
        }
        /// <summary>
        /// Each option property below reads its control's checked state, and any assignment,
        /// whatever value is given, sets that control to checked, so callers pick an option by
        /// assigning to its property.
        /// </summary>
        public bool rdoTextureDetailLow
        {
            get{ return _rdoTextureDetailLow.IsChecked.Value;}
            set { _rdoTextureDetailLow.IsChecked = true; }
        }
        public bool rdoTextureDetailMid
        {
            get { return _rdoTextureDetailMid.IsChecked.Value; }
            set { _rdoTextureDetailMid.IsChecked = true;}
        }
        public bool rdoTextureDetailHigh
        {
            get { return _rdoTextureDetailHigh.IsChecked.Value; }
            set { _rdoTextureDetailHigh.IsChecked = true;}
        }
        public bool rdoTextureDetailVeryHigh
        {
            get { return _rdoTextureDetailVeryHigh.IsChecked.Value; }
            set{ _rdoTextureDetailVeryHigh.IsChecked = true; }
        }
        public bool rdoDynamicLightOff
        {
            get { return _rdoDynamicLightOff.IsChecked.Value; }
            set { _rdoDynamicLightOff.IsChecked = true; }
        }
        public bool rdoDynamicLightLow
        {
            get { return _rdoDynamicLightLow.IsChecked.Value; }
            set { _rdoDynamicLightLow.IsChecked = true; }
        }
        public bool rdoDynamicLightMid
        {
            get { return _rdoDynamicLightMid.IsChecked.Value; }
            set { _rdoDynamicLightMid.IsChecked = true;}
        }
        public bool rdoDynamicLightHigh
        {
            get { return _rdoDynamicLightHigh.IsChecked.Value; }
            set { _rdoDynamicLightHigh.IsChecked = true;  }
        }
        public bool rdoGlowEffectOff
        {
            get { return _rdoGlowEffectOff.IsChecked.Value; }
            set{ _rdoGlowEffectOff.IsChecked = true; }
        }
        public bool rdoGlowEffectLow
        {
            get { return _rdoGlowEffectLow.IsChecked.Value; }
            set { _rdoGlowEffectLow.IsChecked = true;}
        }
        public bool rdoGlowEffectHigh
        {
            get { return _rdoGlowEffectHigh.IsChecked.Value; }
            set { _rdoGlowEffectHigh.IsChecked = true; }
        }
        public bool rdoShadowDetailOff
        {
            get { return _rdoShadowDetailOff.IsChecked.Value; }
            set { _rdoShadowDetailOff.IsChecked = true;}
        }
        public bool rdoShadowDetailLow
        {
            get { return _rdoShadowDetailLow.IsChecked.Value; }
            set { _rdoShadowDetailLow.IsChecked = true; }
        }
        public bool rdoShadowDetailMid
        {
            get { return _rdoShadowDetailMid.IsChecked.Value; }
            set { _rdoShadowDetailMid.IsChecked = true;}
        }
        public bool rdoShadowDetailHigh
        {
            get { return _rdoShadowDetailHigh.IsChecked.Value; }
            set { _rdoShadowDetailHigh.IsChecked = true;}
        }
        public bool cboSettingsWindow
        {
            get { return _cboSettingsWindow.IsChecked.Value; }
            set { _cboSettingsWindow.IsChecked = true;}
        }
        public bool cboSettingsMusic
        {
            get{ return _cboSettingsMusic.IsChecked.Value; }
            set { _cboSettingsMusic.IsChecked = true;}
        }
        public bool cboSettingsSoundEffects
        {
            get { return _cboSettingsSoundEffects.IsChecked.Value; }
            set{ _cboSettingsSoundEffects.IsChecked = true; }
        }
        public bool cboSettingsMouseAccelleration
        {
            get{ return _cboSettingsMouseAccelleration.IsChecked.Value; }
            set{ _cboSettingsMouseAccelleration.IsChecked = true;}
        }
        public bool cboSettingsDetailedTextures
        {
            get{ return _cboSettingsDetailedTextures.IsChecked.Value; }
            set { _cboSettingsDetailedTextures.IsChecked = true; }
        }

        /// <summary>
        /// Holds the most recently constructed page, so other code can reach it without a reference
        /// being passed in.
        /// </summary>
        public static SettingsPage Instance;

        /// <summary>
        /// 初期化
        /// </summary>
        public SettingsPage()
        {
            // Instance is assigned before any other work, so it is already set while the
            // constructor is still running.
            Instance = this;
            InitializeComponent();
            // The config must be loaded first, because the screen size read below and every value
            // Update reads come from it.
            MainWindow.Instance.r3Config.LoadSettings();
            // Builds the resolution list: stored resolutions first, then each monitor's size, then
            // the configured game size, each added only if not already present. Example: stored
            // ["800x600"], one 1920x1080 monitor and config 1280x720 give
            // ["800x600","1920x1080","1280x720"].
            var resolutions = Properties.Settings.Default.Resolutions.Cast<string>().ToList();
            var resolution = string.Empty;

            foreach (var s in Screen.AllScreens)
            {
                resolution = $"{s.Bounds.Width}x{s.Bounds.Height}";
                if (!resolutions.Contains(resolution))
                {
                    resolutions.Add(resolution);
                }
            }
            // The variable is reused here to hold the configured size; the selection below matches
            // this last value, so the combo opens on the saved resolution.
            resolution = $"{MainWindow.Instance.r3Config.r3ScreenXSize}x{MainWindow.Instance.r3Config.r3ScreenYSize}";
            if (!resolutions.Contains(resolution))
            {
                resolutions.Add(resolution);
            }

            cboResolutionsDataSource = resolutions;
            var items = resolutions.Select(s => new Resolution(s)).ToList();
            ListResolution.Items = items;
            // The configured string was added above if it was missing, so this lookup finds it and
            // the selection is not null.
            _cboResolutions.SelectedItem = resolutions.FirstOrDefault(r => r == resolution);

            // Mirrors the combo selection into ResolutionList.Current by matching each item's Name
            // against the selected string; the ToString call depends on the selection made just
            // above being non-null.
            ResolutionList.Current = items.FirstOrDefault(d => d.Name == _cboResolutions.SelectedItem.ToString());
            // When the list is hidden again, this handler copies its final choice back into the
            // combo.
            ListResolution.IsVisibleChanged += ListResolutionOnIsVisibleChanged;
            Update();
        }

        /// <summary>
        /// Selects the combo entry equal to name; when no entry matches, FirstOrDefault yields null
        /// and the selection is cleared.
        /// </summary>
        public void SelectResolution(string name)
        {
            _cboResolutions.SelectedItem = _cboResolutions.Items.Cast<string>().ToList().FirstOrDefault(d => d == name);
        }

        /// <summary>
        /// Reacts only to the list becoming hidden with a current entry, writing that entry's Name
        /// into the combo; showing the list changes nothing here.
        /// </summary>
        private void ListResolutionOnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (ListResolution.Visibility == Visibility.Hidden && ResolutionList.Current != null)
            {
                _cboResolutions.SelectedItem = ResolutionList.Current?.Name;
            }
        }
        /// <summary>
        /// Pushes config values into the controls. Levels are strings: "0" to "3" (glow "0" to "2")
        /// choose a radio button, and any other value leaves that group as it was.
        /// </summary>
        public void Update()
        {
            var sTemp = MainWindow.Instance.r3Config.r3TextureDetail;
            switch (sTemp)
            {
                // The chained assignment checks the button through the property setter and then
                // sets IsChecked directly; the end state is the same as either alone.
                case ("0"): _rdoTextureDetailLow.IsChecked = rdoTextureDetailLow = true; break;
                case ("1"): _rdoTextureDetailMid.IsChecked = rdoTextureDetailMid = true; break;
                case ("2"): _rdoTextureDetailHigh.IsChecked = rdoTextureDetailHigh = true; break;
                case ("3"): rdoTextureDetailVeryHigh = true; break;
            }

            sTemp =  MainWindow.Instance.r3Config.r3DynamicLight;
            switch (sTemp)
            {
                case ("0"): _rdoDynamicLightOff.IsChecked = rdoDynamicLightOff = true; break;
                case ("1"): _rdoDynamicLightLow.IsChecked = rdoDynamicLightLow = true; break;
                case ("2"): _rdoDynamicLightMid.IsChecked = rdoDynamicLightMid = true; break;
                case ("3"): _rdoDynamicLightHigh.IsChecked = rdoDynamicLightHigh = true; break;
            }
            sTemp = MainWindow.Instance.r3Config.r3BboShasi;
            switch (sTemp)
            {
                case ("0"): _rdoGlowEffectOff.IsChecked = rdoGlowEffectOff = true; break;
                case ("1"): _rdoGlowEffectLow.IsChecked = rdoGlowEffectLow = true; break;
                case ("2"): _rdoGlowEffectHigh.IsChecked = rdoGlowEffectHigh = true; break;
            }

            sTemp = MainWindow.Instance.r3Config.r3ShadowDetail;
            switch (sTemp)
            {
                case ("0"): _rdoShadowDetailOff.IsChecked = rdoShadowDetailOff = true; break;
                case ("1"): _rdoShadowDetailLow.IsChecked = rdoShadowDetailOff = true; break;
                case ("2"): _rdoShadowDetailMid.IsChecked = rdoShadowDetailOff = true; break;
                case ("3"): _rdoShadowDetailHigh.IsChecked = rdoShadowDetailOff = true; break;
            }

            // Flags are compared after uppercasing, so "true", "True" and "TRUE" all match; boxes
            // are only ever checked here, never cleared, so any other value leaves a box in its
            // current state.
            if (MainWindow.Instance.r3Config.r3Music.ToUpper() == "TRUE")
            {
              cboSettingsMusic = true;
            }

            if (MainWindow.Instance.r3Config.r3bMouseAccelation.ToUpper() == "TRUE")
            {
               cboSettingsMouseAccelleration = true;
            }

            if (MainWindow.Instance.r3Config.r3Sound.ToUpper() == "TRUE")
            {
                cboSettingsSoundEffects = true;
            }

            if (MainWindow.Instance.r3Config.r3bDetailTexture.ToUpper() == "TRUE")
            {
                cboSettingsDetailedTextures = true;
            }

            // Windowed mode is the inverse of the full-screen flag: the box is checked only when
            // r3bFullScreen reads "FALSE" in any letter case.
            if (MainWindow.Instance.r3Config.r3bFullScreen.ToUpper() == "FALSE")
            {
                cboSettingsWindow = true;
            }
        }

        /// <summary>
        /// Saves through r3Config, then hides the page rather than closing it, so the same Instance
        /// can be shown again.
        /// </summary>
        private void button_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.Instance.r3Config.SaveSettings();
            Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Hides the custom resolution list when the combo raises Unselected.
        /// </summary>
        private void _cboResolutions_Unselected(object sender, RoutedEventArgs e)
        {
            ListResolution.Visibility = Visibility.Hidden;
        }

        private void _cboResolutions_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Cancels the combo's own drop-down and shows ListResolution in its place, seeding Current
        /// with a new Resolution built from the selected text (null text when nothing is selected).
        /// </summary>
        private void _cboResolutions_DropDownOpened(object sender, EventArgs e)
        {
            _cboResolutions.IsDropDownOpen = false;
            ResolutionList.Current = new Resolution(_cboResolutions.SelectedItem?.ToString());
            ListResolution.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Unchecking windowed mode switches the selection to the primary screen's size; the
        /// constructor added every screen's size to the items, so this string is among them.
        /// </summary>
        private void _cboSettingsWindow_Click(object sender, RoutedEventArgs e)
        {
            if (_cboSettingsWindow.IsChecked == false)
            {
                var bounds = Screen.PrimaryScreen.Bounds;
                var resolution = $"{bounds.Width}x{bounds.Height}";
                _cboResolutions.SelectedItem = resolution;
            }
        }
    }
}
