/*
 * Fills a language drop-down from a language.txt file read through Selectel when the control
 * loads, restores the choice saved in application settings, and saves a new choice when the user
 * picks one. Each line of the file becomes a LangItem by splitting on a pipe. The parsed list and
 * the current selection are static, so every instance shares them. A selection is written to
 * Settings only when the item has a file key and the updater's current version differs from its
 * default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RFLauncher.Properties;
using RFLauncher.utility;

namespace RFLauncher.controls
{
    public partial class LanguageComboBox
    {
        public static List<LangItem> Items = new List<LangItem>();
        /// <summary>
        /// Set on every selection change, including to null when the list is emptied, so other code
        /// can read it without a reference to the control.
        /// </summary>
        public static LangItem CurrentSelect { get; private set; }
        public UpdateSync Sync;

        public LanguageComboBox()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }

        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (!App.IsRunning)
                return;

            Items.Clear();
            string content = null;
            // Any failure reading the file is swallowed, so content stays null, the
            // null-conditional chain below yields null, and the combo box is left untouched.
            try
            {
                content = await Selectel.ReadFile("language.txt");
            }
            catch (Exception)
            {
            }

            var langs = content?.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries)?
                .Select(s => new LangItem(s))?
                .ToArray();

            if (langs?.Length > 0)
            {
                Items.AddRange(langs);

                // Items.Clear throws while an ItemsSource is set, so ItemsSource is cleared first;
                // reassigning the same List also forces a refresh, since a List raises no change
                // notifications.
                Lang.ItemsSource = null;
                Lang.Items.Clear();
                Lang.ItemsSource = Items;

                // Matches by Name against the saved language; if several items share that name,
                // the last one wins.
                foreach (var item in Items)
                {
                    if (item.Name == Settings.Default.Language)
                        Lang.SelectedItem = item;
                }

                // With no match the first entry is chosen; either assignment raises
                // Lang_SelectionChanged.
                if (Lang.SelectedIndex < 0)
                    Lang.SelectedIndex = 0;
            }
        }

        private async void Lang_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CurrentSelect = (LangItem)Lang.SelectedItem;

            if (CurrentSelect == null)
                return;

            // An item without a fourth field has an empty FileKey, so the user is told and the
            // saved setting stays as it was.
            if (string.IsNullOrWhiteSpace(CurrentSelect.FileKey))
            {
                MessageBox.Show("   There is no archive with the \r\nselected translation.\r\nContact the server administrator.");
                return;
            }

            if (Updater.UpdaterFiles.CurrentVersion == Updater.UpdaterFiles.DefaultVersion)
                return;

            // Saves only on a real change, so re-selecting the saved language on load does not
            // write settings again.
            if (Settings.Default.Language != CurrentSelect.Name)
            {
                Settings.Default.Language = CurrentSelect.Name;
                Settings.Default.Save();
            }
        }
    }

    public class LangItem
    {
        public string Name { get; private set; }
        public string Code { get; private set; }
        public string NameFromINI { get; private set; }
        public string FileKey { get; private set; }
        public static char Separator = '|';

        /// <summary>
        /// Fields are split on Separator in the order Name, Code, NameFromINI, FileKey, and missing
        /// trailing fields become empty; for example "A|B" gives Name "A", Code "B" and empty
        /// NameFromINI and FileKey, which Lang_SelectionChanged then rejects.
        /// </summary>
        public LangItem(string line)
        {
            var parts = line.Split(Separator);

            Name = parts.Length > 0 ? parts[0] : "";
            Code = parts.Length > 1 ? parts[1] : "";
            NameFromINI = parts.Length > 2 ? parts[2] : "";
            FileKey = parts.Length > 3 ? parts[3] : "";
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
