/*
 * Retrieves files shared publicly on Yandex Disk. Each call first asks the Yandex Disk public
 * resources endpoint for metadata about the given public key. It then downloads from the direct
 * link in that metadata, either as text, as bytes, or to a file on disk with progress shown on a
 * WPF bar. YandexFileInfo receives the name and the link from the metadata, and the other small
 * classes mirror further JSON members.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows;
using RFLauncher.controls;
using Newtonsoft.Json;

namespace RFLauncher.utility
{
    public class YandexCloud
    {
        public static class Upload
        {
            public static async Task<string> File(string url)
            {
                url = "https://cloud-api.yandex.net/v1/disk/public/resources?public_key=" + url;    // высчитать url

                using (HttpClient client = new HttpClient())
                {
                    try
                    {
                        string json = await client.GetStringAsync(url);                           // запрашиваем файл
                        // Finds the direct link by text search rather than JSON parsing. The 7
                        // skipped characters are the marker file":" itself, and the link runs up
                        // to the next quote.
                        json = json.Substring(json.IndexOf("file\":\"", StringComparison.Ordinal) + 7);
                        json = json.Substring(0, json.IndexOf("\"", StringComparison.Ordinal));

                        using (WebClient web = new WebClient { Encoding = Encoding.UTF8 }) // скачиваем файл
                        {
                            return web.DownloadString(new Uri(json));                                // вывод
                        }
                    }
                    catch (Exception)
                    {
                        // Any failure, whether in the request, the text search or the download,
                        // gives null.
                        return null;
                    }
                }
            }

            /// <summary>
            /// Follows the same steps as File but has no catch, so failures reach the caller as
            /// exceptions.
            /// </summary>
            public static async Task<byte[]> BinaryFile(string url)
            {
                using (HttpClient client = new HttpClient())
                {
                    string json = await client.GetStringAsync("https://cloud-api.yandex.net/v1/disk/public/resources?public_key=" + url);                           // запрашиваем файл
                    json = json.Substring(json.IndexOf("file\":\"", StringComparison.Ordinal) + 7);
                    json = json.Substring(0, json.IndexOf("\"", StringComparison.Ordinal));

                    using (WebClient web = new WebClient { Encoding = Encoding.UTF8 }) // скачиваем файл
                    {
                        return web.DownloadData(new Uri(json));                                // вывод
                    }
                }
            }

            /// <summary>
            /// Json.NET fills only name and file and skips the other members of the response.
            /// Request errors propagate.
            /// </summary>
            public static async Task<YandexFileInfo> GetInfo(string url)
            {
                string file;
                using (HttpClient client = new HttpClient())
                {
                    file = await client.GetStringAsync("https://cloud-api.yandex.net/v1/disk/public/resources?public_key=" + url);  // запрашиваем файл
                    return JsonConvert.DeserializeObject<YandexFileInfo>(file);
                }
            }

            /// <summary>
            /// Saves the file into the temp subfolder of the base directory under the resource's
            /// own name. Returns true after the download ends, and exceptions from GetInfo or the
            /// download propagate.
            /// </summary>
            public static async Task<bool> DownloadFile(string url, string s, ProgressBar bar, Label title)
            {
                var info = await GetInfo(url);
                using (var client = new HttpClientDownloadWithProgress(info.file, AppDomain.CurrentDomain.BaseDirectory + "\\temp\\" + info.name))
                {
                    client.ProgressChanged += (totalFileSize, totalBytesDownloaded, progressPercentage) =>
                    {
                        // The bar's range tracks the reported total size, and the label shows the
                        // percentage, centered.
                        bar.Maximum = (double)totalFileSize;
                        bar.Value = totalBytesDownloaded;
                        Console.WriteLine($"{progressPercentage}% ({totalBytesDownloaded}/{totalFileSize})");
                        title.HorizontalContentAlignment = HorizontalAlignment.Center;
                        title.Content = $"{progressPercentage} %";
                    };

                    await client.StartDownload();
                }

                return true;
            }
        }
    }

    public class YandexFileInfo
    {
        public string name { get; set; }
        public string file { get; set; }
    }

    public class CommentIds
    {
        public string private_resource { get; set; }
        public string public_resource { get; set; }
    }

    public class Exif
    {

    }

    public class Owner
    {
        public string login { get; set; }
        public string display_name { get; set; }
        public string uid { get; set; }
    }
}
