/*
 * Each test writes uninstall entries into a temporary registry tree with MakeEntry and points
 * their UninstallString at shell scripts. It then runs the tool over that tree and judges the tool
 * only by the files those scripts left behind.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary>Runs the built UninstallTool under Mono against a registry folder of its own.</summary>
    public class UninstallToolTests
    {
        static string RunTool(string registryPath)
        {
            var exe = Directory.GetFiles(Path.Combine(TestPaths.RepoRoot, "006_UninstallTool", "bin"), "UninstallTool.exe", SearchOption.AllDirectories)
                .OrderByDescending(File.GetLastWriteTimeUtc).First();
            // xvfb-run -a provides a virtual display on a free server number, so the tool can
            // start without a real screen.
            var info = new ProcessStartInfo("xvfb-run", $"-a mono \"{exe}\"") { RedirectStandardOutput = true, UseShellExecute = false };
            info.Environment["MONO_REGISTRY_PATH"] = registryPath;
            using var process = Process.Start(info);
            var output = process.StandardOutput.ReadToEnd();
            // Output is read to the end before waiting, and the tool gets at most 60 seconds to
            // exit.
            Assert.True(process.WaitForExit(60000));
            return output;
        }

        static string MakeEntry(string dir, string name, string displayName, string uninstallString)
        {
            // Keys are nested folders, each holding a values.xml file. Every call with the same
            // dir adds a key under the same root, which is the path returned.
            var key = Path.Combine(dir, "reg", "LocalMachine", "software", "microsoft", "windows", "currentversion", "uninstall", name);
            Directory.CreateDirectory(key);
            File.WriteAllText(Path.Combine(key, "values.xml"),
                $"<values><value name=\"DisplayName\" type=\"string\">{displayName}</value><value name=\"UninstallString\" type=\"string\">{uninstallString}</value></values>");
            return Path.Combine(dir, "reg");
        }

        static string Script(string dir, string body)
        {
            var script = Path.Combine(dir, "uninstall.sh");
            File.WriteAllText(script, "#!/bin/sh\n" + body);
            File.SetUnixFileMode(script, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            return script;
        }

        [Fact]
        public void StartsTheSealUninstallerWithItsSwitchesAndWaitsForItToFinish()
        {
            var dir = TestPaths.NewTempDir();
            var done = Path.Combine(dir, "done");
            // The script's folder name has a space, and the script sleeps 4 seconds before writing
            // its first argument. The file therefore exists after RunTool only if the tool passed
            // "/S" and waited for the script to finish.
            var script = Script(Directory.CreateDirectory(Path.Combine(dir, "AIP 印章")).FullName, $"sleep 4\necho \"$1\" > {done}\n");
            var registry = MakeEntry(dir, "aip", "AIP电子印章系统", $"\"{script}\" /S");
            // A second entry, whose DisplayName only begins with the same text, sits beside the
            // matching one.
            MakeEntry(dir, "other", "AIP电子印章系统 旧版", "/bin/false");

            RunTool(registry);

            Assert.Equal("/S", File.ReadAllText(done).Trim());
        }

        [Fact]
        public void DoesNothingWithoutTheEntryOrForAnMsiEntry()
        {
            var dir = TestPaths.NewTempDir();
            var marker = Path.Combine(dir, "ran");
            var registry = MakeEntry(dir, "other", "Another Product", Script(dir, $"touch {marker}\n"));
            // Here the matching name has an MsiExec uninstall string, and the other entry's script
            // would create the marker if it ran.
            MakeEntry(dir, "msi", "AIP电子印章系统", "MsiExec.exe /X{0000}");

            RunTool(registry);

            Assert.False(File.Exists(marker));
        }
    }
}
