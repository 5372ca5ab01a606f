/*
 * Finds the repository root and creates unique scratch folders for the tests.
 */
using System;
using System.IO;

namespace Tests
{
    static class TestPaths
    {
        public static string RepoRoot
        {
            get
            {
                var dir = AppContext.BaseDirectory;
                while (!File.Exists(Path.Combine(dir, "BidderMaker.sln"))) dir = Path.GetDirectoryName(dir);
                return dir;
            }
        }

        public static string NewTempDir()
        {
            var dir = Path.Combine(Path.GetTempPath(), "bidder-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
