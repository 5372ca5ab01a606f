/*
 * Looks up installed programs in the machine-wide Uninstall registry key by exact display name and
 * runs the matching uninstaller. GetUninstallString returns the first matching entry's command
 * that does not go through MsiExec.exe. GetProductGuid returns the braced product code from an
 * entry that does. Main looks up one fixed display name, splits the command into program and
 * switches, starts it and waits for it to end.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace UninstallTool
{
    internal static class Program
    {
        /// <summary>
        /// Scans the Uninstall subkeys in order. The first entry whose DisplayName equals
        /// displayName exactly and whose UninstallString lacks "MsiExec.exe" wins. string.Empty
        /// means no entry matched.
        /// </summary>
        public static string GetUninstallString(string displayName)
        {
            string uninstallString = string.Empty;

            const string registryKey =
                "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall";

            // Opened read-only, so no administrator rights are needed; a missing key leaves key null.
            var key = Registry.LocalMachine.OpenSubKey(registryKey, false);
            foreach (var subKeyName in key.GetSubKeyNames())
            {
                var productName = key.OpenSubKey(subKeyName);
                try
                {
                    if (productName.GetValueNames().Any(n => n == "DisplayName"))
                    {
                        string DisplayName = productName.GetValue("DisplayName").ToString();
                        // Every display name that is read goes to the console, whether it matches
                        // or not.
                        Console.WriteLine(DisplayName);

                        if (DisplayName == displayName)
                        {
                            if (productName.GetValueNames().Any(n => n == "UninstallString"))
                            {
                                var UninstallString = productName.GetValue("UninstallString").ToString();

                                // The check is case-sensitive, so a lowercase "msiexec.exe" is not
                                // skipped. A skipped entry lets the scan go on to later subkeys.
                                if (!UninstallString.Contains("MsiExec.exe"))
                                {
                                    uninstallString = UninstallString;
                                    break;
                                }

                            }

                        }
                    }
                }
                catch
                {
                    // Any error while reading one subkey ends the whole scan with string.Empty,
                    // even if a later subkey would match.
                    return string.Empty;
                }
            }
            return uninstallString;
        }

        /// <summary>
        /// Runs the same scan as GetUninstallString but keeps only entries whose uninstall command
        /// contains "MsiExec.exe".
        /// </summary>
        public static string GetProductGuid(string displayName)
        {
            string productGuid = string.Empty;

            const string registryKey =
                "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall";

            // Unlike Registry.LocalMachine, this reads the 64-bit view explicitly, so a 32-bit
            // process is not redirected to the WOW6432Node entries.
            var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64)
                .OpenSubKey(registryKey, false);
            foreach (var subKeyName in key.GetSubKeyNames())
            {
                var productName = key.OpenSubKey(subKeyName);
                try
                {
                    if (productName.GetValueNames().Any(n => n == "DisplayName") &&
                        productName.GetValue("DisplayName").ToString() == displayName)
                    {
                        if (productName.GetValueNames().Any(n => n == "UninstallString"))
                        {
                            var UninstallString = productName.GetValue("UninstallString").ToString();

                            if (UninstallString.Contains("MsiExec.exe"))
                            {
                                // Splitting on braces leaves the code between the first pair at
                                // index 1, so "MsiExec.exe /X{ABC-123}" gives "ABC-123". With no
                                // brace, the index throws and the catch returns string.Empty.
                                productGuid = UninstallString.Split(new char[2] { '{', '}' })[1];
                                break;
                            }
                        }
                    }
                }
                catch
                {
                    return string.Empty;
                }
            }
            return productGuid;
        }

        /// <summary>
        ///     The main entry point for the application.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            // These calls must run before any window is created; SetCompatibleTextRenderingDefault
            // throws once one exists.
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);

            // Only ArgumentException is swallowed here; any other exception leaves Main.
            try
            {
                var displayName = "AIP电子印章系统";

                var         uninstallString = GetUninstallString(displayName);

                if (!string.IsNullOrEmpty(uninstallString))
                {
                    // A quoted path, or a path ending in .exe, is the file to start; the switches
                    // after it are passed as its arguments.
                    var command = Regex.Match(uninstallString, "^\\s*\"(?<file>[^\"]+)\"\\s*(?<args>.*)$|^\\s*(?<file>.+?\\.exe)\\s+(?<args>.*)$", RegexOptions.IgnoreCase);
                    var process = command.Success ? Process.Start(command.Groups["file"].Value, command.Groups["args"].Value) : Process.Start(uninstallString);
                    // Process.Start can return null when no new process is started.
                    if (process != null)
                    {
                        //等待卸载程序运行结束
                        process.WaitForExit();
                        if (!process.HasExited)
                        {
                            //关闭
                            process.Kill();
                        }
                    }
                }
            }
            catch (ArgumentException)
            {
                //捕获参数为空或者格式错误的时候
            }
        }
    }
}
