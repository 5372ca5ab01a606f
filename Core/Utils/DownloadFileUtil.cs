using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace Core.Utils
{
    public static class DownloadFileUtil
    {
        static readonly HttpClient Client = new HttpClient();

        /// <summary>
        /// Downloads url to path in the background. callback(progress, size, completed, sender) is
        /// called as it goes, and once with completed set: progress 100 on success, -1 on failure.
        /// </summary>
        public static void DownloadFile(string url, string path, object sender, Action<int, string, bool, object> callback)
        {
            Task.Run(async () =>
            {
                string size;
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
                    using var response = await Client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead);
                    response.EnsureSuccessStatusCode();
                    var total = response.Content.Headers.ContentLength ?? -1;
                    using (var input = await response.Content.ReadAsStreamAsync())
                    using (var output = File.Create(path))
                    {
                        var buffer = new byte[81920];
                        long done = 0;
                        int read;
                        while ((read = await input.ReadAsync(buffer, 0, buffer.Length)) > 0)
                        {
                            await output.WriteAsync(buffer, 0, read);
                            done += read;
                            var progress = total > 0 ? (int)(done * 100 / total) : 0;
                            callback(Math.Min(progress, 99), FileUtil.GetFileSize(total > 0 ? total : done), false, sender);
                        }
                    }
                    size = FileUtil.GetFileSize(new FileInfo(path).Length);
                }
                catch (Exception ex)
                {
                    Log.Error("下载失败：" + url, ex);
                    callback(-1, "", true, sender);
                    return;
                }
                callback(100, size, true, sender);
            });
        }
    }
}
