/*
 * Streams one HTTP download to a file and reports progress after each chunk is written.
 * StartDownload reads the body as it arrives instead of buffering it. OnProgressChanged turns the
 * running byte count into a percentage and, when a WPF application is running, marshals the
 * ProgressChanged call onto its dispatcher. Dispose releases the HttpClient that each instance
 * owns.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;

namespace RFLauncher.utility
{
    public class HttpClientDownloadWithProgress : IDisposable
    {
        public delegate void ProgressChangedHandler(long? totalFileSize, long totalBytesDownloaded, double? progressPercentage);

        public event ProgressChangedHandler ProgressChanged;

        private readonly string url;
        private readonly string destinationFile;
        private readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromHours(6) };

        public HttpClientDownloadWithProgress(string url, string destinationFile)
        {
            this.url = url;
            this.destinationFile = destinationFile;
        }

        public async Task StartDownload()
        {
            // ResponseHeadersRead returns as soon as the headers arrive, so the body is read from
            // the stream below rather than held in memory. A non-success status throws before the
            // destination file is created.
            using (var response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
            {
                response.EnsureSuccessStatusCode();
                long? totalFileSize = response.Content.Headers.ContentLength;

                using (var input = await response.Content.ReadAsStreamAsync())
                using (var output = new FileStream(destinationFile, FileMode.Create, FileAccess.Write, FileShare.None, 81920, true))
                {
                    var buffer = new byte[81920];
                    long totalBytesDownloaded = 0;
                    int read;
                    // ReadAsync may return fewer bytes than the buffer holds, so only the bytes
                    // actually read are written and counted. Zero means the body has ended.
                    while ((read = await input.ReadAsync(buffer, 0, buffer.Length)) > 0)
                    {
                        await output.WriteAsync(buffer, 0, read);
                        totalBytesDownloaded += read;
                        OnProgressChanged(totalFileSize, totalBytesDownloaded);
                    }
                }
            }
        }

        private void OnProgressChanged(long? totalFileSize, long totalBytesDownloaded)
        {
            var handler = ProgressChanged;
            if (handler == null)
                return;

            // A null or zero Content-Length gives a null percentage. Otherwise, for example, 81920
            // of 1048576 bytes gives 7.8125, which rounds to 7.81.
            double? percentage = totalFileSize > 0 ? Math.Round(100.0 * totalBytesDownloaded / totalFileSize.Value, 2) : (double?)null;
            var dispatcher = Application.Current?.Dispatcher;
            // Dispatcher.Invoke is synchronous, so the download loop waits while each handler call
            // runs on the UI thread. Without an Application, the handler runs on the current
            // thread.
            if (dispatcher == null)
                handler(totalFileSize, totalBytesDownloaded, percentage);
            else
                dispatcher.Invoke(() => handler(totalFileSize, totalBytesDownloaded, percentage));
        }

        public void Dispose()
        {
            client.Dispose();
        }
    }
}
