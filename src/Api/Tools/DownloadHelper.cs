/*
 * Downloads a URL to a local file by streaming the response body through a 64 KB buffer, reporting
 * progress as a percentage. The method returns true only after the loop reaches the end of the
 * stream. A non-success status, cancellation seen between reads or any exception gives false.
 */
using ValdeTec.Tools;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace ValdeTec.Api.Tools
{
    internal class DownloadHelper
    {
        CancellationTokenSource cts = new CancellationTokenSource();
        /// <param name="url">href attribute of desired file</param>
        public static async Task<bool> DownloadFileAsync(string url, string fileName, Action<double> progress = null,CancellationToken cancelationToken = default)
        {
            try
            {
                HttpClientHandler Handler = new HttpClientHandler();
                Handler.CookieContainer = new CookieContainer();
                // With UseProxy false, requests bypass any system proxy.
                Handler.UseProxy = false;
                using (var httpClient = new HttpClient(Handler))
                {
                    // ResponseHeadersRead returns once the headers arrive, so the body is streamed
                    // by the loop below instead of being buffered in memory first.
                    var response = await httpClient.GetAsync(new Uri(url), HttpCompletionOption.ResponseHeadersRead);
                    if (!response.IsSuccessStatusCode) return false;

                    // When Content-Length is absent, this is 0 and progress is never reported.
                    var contentLength = response.Content.Headers.ContentLength.GetValueOrDefault();
                    // FileMode.Create truncates an existing file of the same name.
                    using (var fs = File.Open(fileName, FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
                    {
                        // buffer
                        var buffer = new byte[65536];
                        var httpStream = await response.Content.ReadAsStreamAsync();
                        var read = 0;
                        while ((read = await httpStream.ReadAsync(buffer, 0, buffer.Length, cancelationToken)) > 0)
                        {
                            if (cancelationToken.IsCancellationRequested)
                            {
                                // The file is closed before deletion so that File.Delete can
                                // remove the partial download.
                                fs.Close();
                                File.Delete(fileName);
                                return false;
                            }
                            await fs.WriteAsync(buffer, 0, read, cancelationToken);
                            if (contentLength > 0)
                                progress?.Invoke(Math.Round((double)fs.Length / (double)contentLength * 100, 2));
                        }
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                // Errors are logged and turned into false, so callers learn of a failure only
                // through the return value.
                FlashLogger.Error(e.Message, e);
                return false;
            }
        }
    }
}
