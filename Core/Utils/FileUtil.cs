using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace Core.Utils
{
    public static class FileUtil
    {
        /// <summary>Deletes a file, trying up to retry times while it is in use.</summary>
        public static void FileDelete(string path, int retry = 1)
        {
            Retry(retry, () => { if (File.Exists(path)) File.Delete(path); });
        }

        public static void DirectoryDelete(string path, int retry = 1)
        {
            Retry(retry, () => { if (!string.IsNullOrEmpty(path) && Directory.Exists(path)) Directory.Delete(path, true); });
        }

        public static void DirectoryCreate(string path, int retry = 1)
        {
            Retry(retry, () => Directory.CreateDirectory(path));
        }

        /// <summary>Copies src over dst, making dst's folder, trying up to retry times while dst is in use.</summary>
        public static void FileCopy(string src, string dst, int retry = 1)
        {
            var dir = Path.GetDirectoryName(dst);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            Retry(retry, () => File.Copy(src, dst, true));
        }

        /// <summary>Formats a byte count, e.g. 52428800 → "50.00 MB".</summary>
        public static string GetFileSize(long size)
        {
            string[] units = { "B", "KB", "MB", "GB", "TB" };
            double value = size;
            var unit = 0;
            while (Math.Abs(value) >= 1024 && unit < units.Length - 1)
            {
                value /= 1024;
                unit++;
            }
            return $"{value:0.00} {units[unit]}";
        }

        public static string GetFileSize(string path) => GetFileSize(new FileInfo(path).Length);

        public static string RemoveInvalidFileNameChars(string name)
            => new string((name ?? "").Where(c => !Path.GetInvalidFileNameChars().Contains(c)).ToArray());

        /// <summary>Replaces the characters Windows forbids in a file name with '_'.</summary>
        public static string SanitizeFileName(string name)
        {
            var invalid = Path.GetInvalidFileNameChars().Concat(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }).ToArray();
            return new string((name ?? "").Select(c => invalid.Contains(c) ? '_' : c).ToArray()).Trim();
        }

        static void Retry(int times, Action action)
        {
            for (var i = 1; ; i++)
            {
                try
                {
                    action();
                    return;
                }
                catch (IOException) when (i < times)
                {
                }
                catch (UnauthorizedAccessException) when (i < times)
                {
                }
                Thread.Sleep(100);
            }
        }
    }
}
