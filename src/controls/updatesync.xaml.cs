/*
 * Drives a WPF panel that downloads, unpacks and verifies game client and language-pack archives
 * while showing progress on a bar and a title label. Startup subscribes to the UpdaterFiles events
 * and initializes it; a default-download event then unpacks the first available version, and a
 * new-version event reveals a button whose UpdateNow fetches the last available version. Unpack
 * extracts every zip entry under the application directory through EntryPath, and stores any
 * ".list" entries as versioned hash lists. CheckMD5 applies the latest update, then compares
 * installed files against an MD5 list merged from the remote copy and the newest local hash list.
 * Most UI writes go through Dispatcher.Invoke because the work also runs on thread-pool threads.
 */
using RFLauncher.Updater;
using RFLauncher.utility;
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;

namespace RFLauncher.controls
{
    public partial class UpdateSync : System.Windows.Controls.UserControl
    {

        public string Title
        {
            get
            {
                // The getter reads the label without the dispatcher, so it is only usable on the
                // UI thread, unlike the setter.
                return lTitle.Content.ToString();
            }
            set
            {
                // Marshals to the UI thread so background tasks such as UpdateNow can set the
                // title.
                lTitle.Dispatcher.Invoke(() =>
                {
                    lTitle.Content = value;
                });
            }
        }

        public UpdateSync()
        {
            InitializeComponent();
            // The bar and the update button stay hidden until a download or a newer version makes
            // them relevant.
            bar.Visibility = updateNow.Visibility = Visibility.Hidden;
            newVersion.Content = "";
        }

        public async void Startup()
        {
            // Without a running application nothing is subscribed or initialized, so the version
            // label stays empty.
            if (!App.IsRunning)
                return;


            // Handlers are attached before Initialize so that events raised during initialization
            // are received.
            UpdaterFiles.NewVersion += UpdaterFilesOnNewVersion;
            UpdaterFiles.Error += UpdaterFilesOnError;
            UpdaterFiles.Message += UpdaterFilesOnMessage;
            UpdaterFiles.DefaultDownload += UpdaterFilesOnDefaultDownload;
            await UpdaterFiles.Initialize();

            curVersion.Content = UpdaterFiles.CurrentVersion?.ToString(4);
        }

        private async void UpdaterFilesOnDefaultDownload(object sender, EventArgs e)
        {
            bar.Dispatcher.Invoke(() =>
            {
                bar.Value = 0;
                bar.Visibility = lTitle.Visibility = Visibility.Visible;
                lTitle.Content = "Инициализация загрузки клиента игры ...";
            });


            await UpdaterFiles.DefaultUpdate(bar, lTitle);

            // The archive name comes from the first available version, matching the version
            // recorded below.
            var zip = AppDomain.CurrentDomain.BaseDirectory + "temp\\" + UpdaterFiles.AccessVersions.First().KeyFile;

            // On failure Unpack has already shown a warning and deleted the zip, so the version is
            // left unchanged.
            if (!await Unpack(zip, bar, lTitle))
                return;

            UpdaterFiles.CurrentVersion = UpdaterFiles.AccessVersions.First().Version;
            UpdaterFiles.SaveCurrentVersion();

            // Re-initializing after the version is saved can raise NewVersion for any later
            // versions still to apply.
            await UpdaterFiles.Initialize();
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void UpdaterFilesOnMessage(string str)
        {
        }

        private void UpdaterFilesOnError(Exception ex)
        {
        }

        private void UpdaterFilesOnNewVersion(Version ver)
        {
            // Sets controls directly, so the NewVersion event must be raised on the UI thread.
            newVersion.Content = ver.ToString(4);
            updateNow.Visibility = Visibility.Visible;
        }

        public async Task UpdateNow()
        {
            bar.Dispatcher.Invoke(() =>
            {
                bar.Value = 0;
                bar.Visibility = Visibility.Visible;
            });

            // Takes the last available version; DefaultDownload uses the first one.
            var ver = UpdaterFiles.AccessVersions.Last();

            // The selected language code replaces "lang" in the remote path, while the local name
            // turns "lang/" into a prefix; for KeyFile "lang/patch.zip" and code "en" the URL ends
            // in "en/patch.zip" and the local file is "temp\en_patch.zip".
            var url = "https://raw.githubusercontent.com/example-owner/example-repo/main/new2/" + ver.KeyFile.Replace("lang", LanguageComboBox.CurrentSelect.Code);

            var zip = AppDomain.CurrentDomain.BaseDirectory + "temp\\" + ver.KeyFile.Replace("lang/", LanguageComboBox.CurrentSelect.Code + "_");

            MainWindow.Instance.Sync.Title = "Скачивание языкового пакета ...";

            // An already present zip is reused without downloading; Unpack deletes it on failure,
            // so a broken archive is fetched again next time.
            if (!File.Exists(zip))
            {
                await Selectel.DownloadFile(url, zip, bar, lTitle);
            }

            Title = "Начало распаковки обновления ...";
           

            bar.Dispatcher.Invoke(() =>
            {
                bar.Value = 0;
                bar.Visibility = lTitle.Visibility = Visibility.Visible;
            });

            if (!await Unpack(zip, bar, lTitle))
                return;

            // The version is recorded only after a successful unpack.
            UpdaterFiles.CurrentVersion = ver.Version;
            UpdaterFiles.SaveCurrentVersion();

            bar.Dispatcher.Invoke(() =>
            {
                bar.Value = 0;
                // Once the latest version is installed the button, bar and title are hidden;
                // otherwise they stay visible so another update can be run.
                updateNow.Visibility = bar.Visibility = lTitle.Visibility =
                    UpdaterFiles.CurrentVersion == UpdaterFiles.AccessVersions.Last().Version
                        ? Visibility.Hidden
                        : Visibility.Visible;
            });
            newVersion.Dispatcher.Invoke(() =>
            {
                newVersion.Content = "";
                newVersion.Visibility =
                    UpdaterFiles.CurrentVersion == UpdaterFiles.AccessVersions.Last().Version
                        ? Visibility.Hidden
                        : Visibility.Visible;

                curVersion.Content = ver.Version.ToString(4);
            });
        }

        public async void updateNow_Click(object sender, RoutedEventArgs e)
        {
            // Runs on a thread-pool thread, which is why UpdateNow reaches controls through their
            // dispatchers.
            await Task.Run(()=> UpdateNow());
        }

        /// <summary>
        /// Extracts a language archive from the temp folder without the hash-list handling,
        /// timestamps or error recovery of Unpack, so extraction exceptions reach the caller.
        /// </summary>
        public async Task<bool> UnpackLanguage(LangItem info)
        {
            bar.Dispatcher.Invoke(() =>
            {
                lTitle.Visibility = bar.Visibility = Visibility.Visible;
            });

            using (ZipArchive archive = ZipFile.OpenRead(AppDomain.CurrentDomain.BaseDirectory + "temp\\" + info.FileKey))
            {
                bar.Dispatcher.Invoke(() =>
                {
                    bar.Maximum = archive.Entries.Count;
                    bar.Value = 0;
                });

                foreach (ZipArchiveEntry archiveEntry in archive.Entries)
                {
                    // Yields between entries so queued progress updates can be processed.
                    await Task.Delay(1);

                    string target = EntryPath(archiveEntry);

                    lTitle.Dispatcher.Invoke(() =>
                    {
                        lTitle.Content = archiveEntry.FullName;
                        lTitle.HorizontalContentAlignment = HorizontalAlignment.Left;
                    });

                    // Directory entries have an empty Name because their FullName ends with a
                    // separator.
                    if (archiveEntry.Name == "")
                    {
                        Directory.CreateDirectory(target);
                    }
                    else
                    {
                        try
                        {
                            archiveEntry.ExtractToFile(target, true);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e);
                            // Deletes the existing file and extracts once more; a second failure
                            // is not caught here.
                            File.Delete(target);

                            archiveEntry.ExtractToFile(target, true);
                        }
                    }

                    bar.Dispatcher.Invoke(() =>
                    {
                        bar.Value++;
                    });
                }
            }

            bar.Dispatcher.Invoke(() =>
            {
                lTitle.Visibility = bar.Visibility = Visibility.Hidden;
            });

            return true;
        }

        /// <summary>
        /// Returns true after extracting every entry and saving the selected language, or false
        /// after any exception, in which case a warning is shown and the zip is deleted.
        /// </summary>
        async Task<bool> Unpack(string zip, ProgressBar bar, Label title)
        {
            try
            {
                using (ZipArchive archive = ZipFile.OpenRead(zip))
                {
                    bar.Dispatcher.Invoke(() =>
                    {
                        bar.Maximum = archive.Entries.Count;
                        lTitle.Visibility = bar.Visibility = Visibility.Visible;
                        bar.Value = 0;
                    });

                    foreach (ZipArchiveEntry archiveEntry in archive.Entries)
                    {
                        await Task.Delay(1);

                        string target = EntryPath(archiveEntry);

                        title.Dispatcher.Invoke(() =>
                        {
                            title.Content = archiveEntry.FullName;
                            title.HorizontalContentAlignment = HorizontalAlignment.Left;
                        });

                        if (archiveEntry.Name == "")
                        {
                            Directory.CreateDirectory(target);
                        }
                        else
                        {
                            try
                            {
                                if (Path.GetExtension(target) == ".list")
                                {
                                    var launcher = AppDomain.CurrentDomain.BaseDirectory + @"Launcher\Hash\";
                                    Directory.CreateDirectory(launcher);
                                    archiveEntry.ExtractToFile(launcher + UpdaterFiles.CurrentVersion.ToString(4) + " " + archiveEntry.Name, true);
                                }
                                else
                                    archiveEntry.ExtractToFile(target, true);
                            }
                            catch (Exception e)
                            {
                                Console.WriteLine(e);

                                // After a failed extraction the target is deleted and re-extracted
                                // once, except for .list entries, which are not retried; a second
                                // failure falls through to the outer catch.
                                File.Delete(target);

                                if (Path.GetExtension(target) != ".list")
                                    archiveEntry.ExtractToFile(target, true);
                            }

                            var now = DateTime.Now;

                            if (File.Exists(target))
                            {
                                // Every extracted file gets a fixed last-write time built partly
                                // from the current month and hour rather than the archive's
                                // timestamp.
                                File.SetLastWriteTime(target, new DateTime(2023, now.Month, 25, now.Hour, 12, 36));
                            }
                        }

                        bar.Dispatcher.Invoke(() =>
                        {
                            bar.Value++;
                        });
                    }
                }
                
                bar.Dispatcher.Invoke(() =>
                {
                    lTitle.Visibility = bar.Visibility = Visibility.Hidden;
                });

                // The language is saved only after a complete extraction, so a failed unpack keeps
                // the previous setting.
                Properties.Settings.Default.Language = LanguageComboBox.CurrentSelect.Name;
                MainWindow.Instance.r3Config.SetLanguage(LanguageComboBox.CurrentSelect);
                Properties.Settings.Default.Save();
                return true;
            }
            catch(Exception ex)
            {
                MainWindow.Instance.DrawMessageWarning(ex.Message);
                File.Delete(zip);
                return false;
            }
        }

        /// <summary>
        /// Resolves an entry against the application directory and refuses any path that leaves it;
        /// with base "C:\Game\", "data/a.dat" gives "C:\Game\data\a.dat", while "..\x" resolves to
        /// "C:\x" and throws.
        /// </summary>
        private static string EntryPath(ZipArchiveEntry entry)
        {
            var baseDir = Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory);
            // The trailing separator keeps a sibling such as "C:\Game2" from passing the prefix
            // test.
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                baseDir += Path.DirectorySeparatorChar;

            var path = Path.GetFullPath(Path.Combine(baseDir, entry.FullName));
            if (!path.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                throw new IOException("Archive entry '" + entry.FullName + "' is outside the target directory.");

            return path;
        }

        /// <summary>
        /// Returns the MD5 as 32 lowercase hex digits without dashes, or null when the file does
        /// not exist.
        /// </summary>
        public string MD5File(string file)
        {
            if (!File.Exists(file))
                return null;
            using (var md5 = MD5.Create())
            {
                using (var stream = File.OpenRead(file))
                {
                    return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
                }
            }
        }

        public async Task<bool> CheckMD5()
        {
            // The latest update is applied first, so its freshly extracted hash list takes part in
            // the comparison.
            await UpdateNow();

            // Paths containing any of these fragments are checked for existence but not hashed.
            var drop = new string[] { "\\Launcher\\", "RFLauncher.", "sirin-launcher.dll" };

            // Each line holds a hash and a path separated by "|": the first non-empty segment is
            // the hash and the last segment the relative path.
            var md5 = await Selectel.ReadAllLines("RFO_MD5.list");

            // Uses the last path Directory.GetFiles returns as the newest local hash list.
            string latestFile = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory + @"Launcher\Hash\")
                         .LastOrDefault();

            if (latestFile != null)
            {
                foreach (var line in File.ReadAllLines(latestFile))
                {
                    for (int x = 0; x < md5.Length; x++)
                    {
                        // Remote lines are replaced by local lines naming the same file, compared
                        // by file name only, so the local hash list overrides the remote one.
                        if (Path.GetFileName(md5[x].Split('|').Last()) == Path.GetFileName(line.Split('|').Last()))
                        {
                            md5[x] = line;
                        }
                    }
                }
            }

            bar.Dispatcher.Invoke(() =>
            {
                bar.Maximum = md5.Length;
                bar.Value = 0;
                bar.Visibility = Visibility.Visible;
            });

            var result = await Task.Run(async () =>
            {
                for (int i = 0; i < md5.Length; i++)
                {
                    // The path is appended directly to the application directory, so the list
                    // entries are relative to it.
                    var f = AppDomain.CurrentDomain.BaseDirectory + md5[i]?.Split('|')?.Last()?.Trim();

                    bar.Dispatcher.Invoke(() =>
                    {
                        // Invoke runs synchronously, so the lambda sees the current value of i.
                        bar.Value = i;
                    });

                    lTitle.Dispatcher.Invoke(() =>
                    {
                        lTitle.Content = "Chechking '" + md5[i] + "' ...";
                    });

                    // The first missing file hides the progress, warns and ends the whole check
                    // with false.
                    if (!File.Exists(f))
                    {
                        bar.Dispatcher.Invoke(() =>
                        {
                            lTitle.Visibility = bar.Visibility = Visibility.Hidden;
                        });

                        MainWindow.Instance.DrawMessageWarning($"File '{md5[i]}' don`t exit");
                        return false;
                    }

                    var skip = false;
                    foreach(var dr in drop)
                    {
                        if(f.Contains(dr))
                        {
                            skip = true;
                        }
                    }

                    if (skip) 
                        continue;

                    // MD5File returns lowercase hex, which is uppercased before the comparison.
                    var hash = MD5File(f).ToUpper();

                    var realMd5 = md5[i].Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault()?.Trim();

                    // A line with no hash segment is accepted; otherwise the computed hash must
                    // end with the listed value, and the first mismatch returns false.
                    if (realMd5 != null && !hash.EndsWith(realMd5))
                    {
                        MainWindow.Instance.DrawMessageWarning($"MD5 file '{md5[i]}' don't compared");
                        return false;
                    }

                    lTitle.Dispatcher.Invoke(() =>
                    {
                        lTitle.Content += " OK";
                    });

                    await Task.Delay(1);
                }

                return true;
            });

            bar.Dispatcher.Invoke(() =>
            {
                lTitle.Visibility = bar.Visibility = Visibility.Hidden;
            });

            return result;
        }

        private void Path_MouseLeave(object sender, MouseEventArgs e)
        {
            // Removes the drop shadow added when the pointer entered.
            this.Effect = null;
        }

        private void close_MouseEnter(object sender, MouseEventArgs e)
        {
            this.Effect = new DropShadowEffect();
        }
    }
}
