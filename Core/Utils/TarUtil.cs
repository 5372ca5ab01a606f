/*
 * Builds, unpacks and extends tar archives with the .NET tar API. AppendPath copies the old
 * archive's entries and a tree's files into a temporary archive, then moves it over the original.
 */
using System.Formats.Tar;
using System.IO;

namespace Core.Utils
{
    public static class TarUtil
    {
        /// <summary>Writes the files under dir into tarFile, named relative to dir.</summary>
        public static void tar(string dir, string tarFile)
        {
            // GetFullPath gives a bare file name a folder; GetDirectoryName of a bare name is
            // empty, which CreateDirectory rejects.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(tarFile)));
            File.Delete(tarFile);
            TarFile.CreateFromDirectory(dir, tarFile, false);
        }

        public static void unstar(string tarFile, string dir)
        {
            Directory.CreateDirectory(dir);
            TarFile.ExtractToDirectory(tarFile, dir, true);
        }

        /// <summary>Adds the files under path to tarFile, named relative to baseDir.</summary>
        public static void AppendPath(string baseDir, string path, string tarFile)
        {
            var tmp = tarFile + ".tmp";
            using (var output = File.Create(tmp))
            using (var writer = new TarWriter(output))
            {
                if (File.Exists(tarFile))
                {
                    using var input = File.OpenRead(tarFile);
                    using var reader = new TarReader(input);
                    TarEntry entry;
                    while ((entry = reader.GetNextEntry(true)) != null) writer.WriteEntry(entry);
                }
                foreach (var file in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
                    writer.WriteEntry(file, Path.GetRelativePath(baseDir, file).Replace('\\', '/'));
            }
            File.Move(tmp, tarFile, true);
        }
    }
}
