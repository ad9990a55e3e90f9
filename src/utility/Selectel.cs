/*
 * Fetches launcher files over HTTP from a fixed files host and keeps two client binaries current.
 * Selectel offers reads that return text, lines or bytes, reporting any failure through its Log
 * and Error events and returning null. It also offers downloads to disk, one of which drives a WPF
 * progress bar. Selectel2.UpdateClient lists the local copies of the two tracked files, saves that
 * list as JSON, fetches the remote list and downloads each remote entry that has no exact local
 * match. LauncherFile is the record both lists hold, and entries are compared by its text form.
 */
using System;
using RFLauncher.controls;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows;
using System.IO;
using System.Windows.Threading;
using Newtonsoft.Json;

namespace RFLauncher.utility
{
    internal static class Selectel
    {
        private const string StartupURL = "https://cdn.example/new2/";
        public static event StringEventHandler Log;
        public static event StringEventHandler Error;


        /// <summary>
        /// Returns the body, or null after raising Log with the message and Error with the stack
        /// trace, whatever the failure. Callers must check for null.
        /// </summary>
        public static async Task<string> ReadFile(string filename)
        {
            using (HttpClient client = new HttpClient()) {
                try
                {
                    return await client.GetStringAsync("https://files.example/new2/" + filename);
                }
                catch (Exception e)
                {
                    Log?.Invoke("ReadFile '" + filename + "' : " + e.Message);
                    Error?.Invoke("ReadFile '" + filename + "' : " + e.StackTrace);
                    return null;
                }
            }
        }

        /// <summary>
        /// Splits only on CRLF and drops empty entries, so "a\r\n\r\nb" yields two lines. A file
        /// that uses bare LF comes back as one element.
        /// </summary>
        public static async Task<string[]> ReadAllLines(string filename)
        {
            using (WebClient client = new WebClient())
            {
                try
                {
                    return client.DownloadString("https://files.example/new2/" + filename)
                        .Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                }
                catch (Exception e)
                {
                    Log?.Invoke("ReadFile '" + filename + "' : " + e.Message);
                    Error?.Invoke("ReadFile '" + filename + "' : " + e.StackTrace);
                    return null;
                }
            }
        }

        public static async Task<byte[]> ReadBinary(string filename)
        {
            using (HttpClient client = new HttpClient())
            {
                try
                {
                    return await client.GetByteArrayAsync("https://files.example/new2/" + filename);
                }
                catch (Exception e)
                {
                    Log?.Invoke("ReadFile '" + filename + "' : " + e.Message);
                    Error?.Invoke("ReadFile '" + filename + "' : " + e.StackTrace);
                    return null;
                }
            }
        }

        /// <summary>
        /// Unlike the read helpers, this does not catch, so a failed download reaches the awaiting
        /// caller as an exception.
        /// </summary>
        public static async Task DownloadFile(string filename, string toFile)
        {
            using (WebClient client = new WebClient())
            {
                await client.DownloadFileTaskAsync(new Uri("https://files.example/new2/" + filename), toFile);
            }
        }

        /// <summary>
        /// Returns true once StartDownload completes, and any exception it throws propagates.
        /// </summary>
        public static async Task<bool> DownloadFile(string url, string file, ProgressBar bar, Label title)
        {
            await Task.Delay(1);
            bar.Dispatcher.Invoke(() =>
            {
                bar.Maximum = 600;
            });
            using (var client = new HttpClientDownloadWithProgress(url, file))
            {
                client.ProgressChanged += (totalFileSize, totalBytesDownloaded, progressPercentage) =>
                {
                    // If the total size is unknown (null), the maximum stays where it was,
                    // starting from the 600 set above.
                    bar.Maximum = totalFileSize ?? bar.Maximum;
                    bar.Value = totalBytesDownloaded;
                    Console.WriteLine($"{progressPercentage}% ({totalBytesDownloaded}/{totalFileSize})");
                    title.HorizontalContentAlignment = HorizontalAlignment.Center;
                    title.Content = $"{progressPercentage} %";
                };
                // Moves the bar forward by one about every 1024 ms while it is below its maximum,
                // so it keeps moving between progress reports. The loop ends only when the bar
                // stops being Visible.
                Task ticker = new Task(async () =>
                {
                    while (bar.Dispatcher.Invoke(() => bar.Visibility) == Visibility.Visible)
                    {
                        bar.Dispatcher.Invoke(() => { if (bar.Value < bar.Maximum) bar.Value++; });
                        await Task.Delay(1024);
                    }
                });
                ticker.Start();
                await client.StartDownload();
            }
            return true;
        }
    }

    public class Selectel2
    {
        /// <summary>
        /// Returns true when at least one entry was queued. The local list is built and saved
        /// before the remote list is fetched, and errors from LoadFileStorage or Load are not
        /// caught.
        /// </summary>
        public bool UpdateClient()
        {
            List<LauncherFile> curr = GenerateFileList();
            Save(curr);
            List<LauncherFile> remote = LoadFileStorage();
            List<LauncherFile> need = NeedDownload(curr, remote);
            foreach (var item in need)
            {
                Load(item);
            }
            return need.Count > 0;
        }

        /// <summary>
        /// Only the two tracked names are fetched. The bytes go into the temp subfolder, which must
        /// already exist (ClearTemp creates it), and the copy then gets a fixed last-write time.
        /// </summary>
        private void Load(LauncherFile file)
        {
            if (file.RelativePath != "evratra.exe" && file.RelativePath != "sirin-launcher.dll")
            {
                return;
            }
            using (WebClient client = new WebClient())
            {
                byte[] data = client.DownloadData("https://files.example/new2/" + file.RelativePath);
                string copy = _curr + "temp\\" + file.RelativePath;
                File.WriteAllBytes(copy, data);
                File.SetLastWriteTime(copy, new DateTime(2026, 2, 25, 9, 12, 36));
            }
        }

        /// <summary>
        /// Creates the temp folder when it is missing; otherwise it deletes the folder's top-level
        /// files and leaves subfolders alone.
        /// </summary>
        private void ClearTemp()
        {
            if (!Directory.Exists(_curr + "temp"))
                Directory.CreateDirectory(_curr + "temp");
            else
                foreach (string temp in Directory.GetFiles(_curr + "temp"))
                {
                    File.Delete(temp);
                }
        }

        /// <summary>
        /// A remote entry for either tracked name is needed when no local entry has the same text
        /// form. For example, remote "evratra.exe A 1.1" against local "evratra.exe A 1.0" differs,
        /// so it is added.
        /// </summary>
        private List<LauncherFile> NeedDownload(List<LauncherFile> curr, List<LauncherFile> remote)
        {
            List<LauncherFile> need = new List<LauncherFile>();
            foreach (LauncherFile item in remote)
            {
                if (item.RelativePath == "evratra.exe" || item.RelativePath == "sirin-launcher.dll")
                {
                    LauncherFile local = null;
                    foreach (LauncherFile i in curr)
                    {
                        if (i.Equals(item))
                        {
                            local = i;
                            break;
                        }
                    }
                    if (local == null)
                        need.Add(item);
                }
            }
            return need;
        }
        
        /// <summary>
        /// Deletes each local file whose relative path is absent from the remote list. A failed
        /// delete writes its message to error_34 in the current directory instead of throwing.
        /// </summary>
        private void DeleteToLocal(List<LauncherFile> curr, List<LauncherFile> remote)
        {
            foreach (var local in curr)
            {
                LauncherFile ok = null;
                foreach (var file in remote)
                {
                    if (file.RelativePath == local.RelativePath)
                    {
                        ok = file;
                        break;
                    }
                }
                if (ok == null)
                {
                    try
                    {
                        File.Delete(_curr + local.RelativePath);
                    }
                    catch (Exception ex)
                    {
                        File.WriteAllText("error_34", ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Seria is the year of the file's last write and Version is its file version resource,
        /// which is null for files that have none.
        /// </summary>
        private List<LauncherFile> GenerateFileList()
        {
            List<LauncherFile> files = new List<LauncherFile>();
            foreach (string s in Directory.GetFiles(_curr, "*.*", SearchOption.AllDirectories))
            {
                // Removing the base directory leaves a bare name for files directly inside it.
                // Files in subfolders keep their folder part and never match the two names.
                string relativePath = s.Replace(_curr, null);
                if (relativePath == "evratra.exe" || relativePath == "sirin-launcher.dll")
                {
                    FileInfo file = new FileInfo(s);
                    files.Add(new LauncherFile
                    {
                        RelativePath = relativePath,
                        Seria = file.LastWriteTime.Year.ToString("d"),
                        Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(s).FileVersion
                    });
                }
            }
            return files;
        }

        private List<LauncherFile> LoadFileStorage()
        {
            using (WebClient client = new WebClient())
            {
                // The body is JSON despite the .xml name, and a JSON null gives a null list.
                return JsonConvert.DeserializeObject<List<LauncherFile>>(client.DownloadString("https://files.example/new2/version.xml"));
            }
        }

        private string Save(List<LauncherFile> files)
        {
            string json = JsonConvert.SerializeObject(files, Formatting.Indented);
            // This is a relative path, so the file goes to the process's current directory, which
            // need not be _curr.
            File.WriteAllText("version.xml", json);
            return json;
        }

        private string _curr = AppDomain.CurrentDomain.BaseDirectory;
    }

    public class LauncherFile
    {
        public string RelativePath { get; set; }
        public string Seria { get; set; }
        public string Version { get; set; }
        /// <summary>
        /// Joins the three parts with single spaces and trims only the ends. With Seria null and
        /// Version "1.2", the result is "sirin-launcher.dll  1.2", with two inner spaces.
        /// </summary>
        public override string ToString()
        {
            return (RelativePath + " " + Seria + " " + Version).Trim();
        }

        /// <summary>
        /// Two entries match only when path, Seria and Version all agree. The call throws if a is
        /// null.
        /// </summary>
        public bool Equals(LauncherFile a)
        {
            return a.ToString() == ToString();
        }
    }
}
