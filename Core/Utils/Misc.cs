using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Xml;
using log4net;
using log4net.Appender;
using log4net.Layout;

namespace Core.Utils
{
    public static class RandomStringUtil
    {
        const string Chars = "abcdefghijklmnopqrstuvwxyz0123456789";

        public static string Create(int length)
        {
            var chars = new char[length];
            for (var i = 0; i < length; i++) chars[i] = Chars[RandomNumberGenerator.GetInt32(Chars.Length)];
            return new string(chars);
        }
    }

    /// <summary>The program's log, written by log4net to the user's local application data.</summary>
    public static class Log
    {
        static readonly ILog Logger = Create();

        static ILog Create()
        {
            var repository = LogManager.GetRepository(typeof(Log).Assembly);
            if (!repository.Configured)
            {
                var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BidderMaker");
                var appender = new FileAppender
                {
                    File = Path.Combine(folder, "log.txt"),
                    AppendToFile = true,
                    Layout = new PatternLayout("%date %-5level %message%newline%exception"),
                };
                appender.ActivateOptions();
                log4net.Config.BasicConfigurator.Configure(repository, appender);
            }
            return LogManager.GetLogger(typeof(Log));
        }

        public static void Info(string message, Exception ex = null) => Logger.Info(message, ex);

        public static void Error(string message, Exception ex = null) => Logger.Error(message, ex);
    }

    public static class Base64Util
    {
        public static string Base64EncodeByte(byte[] data) => Convert.ToBase64String(data);
    }

    public static class AsyncUtil
    {
        public static Task RunAsync(Action action) => Task.Run(action);
    }

    public static class WinAPIUtil
    {
        /// <summary>Runs a command line and returns its output; it is ended after timeoutSeconds.</summary>
        public static string ExecCommandWithTask(string command, int timeoutSeconds)
        {
            var windows = RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
            var info = new ProcessStartInfo(windows ? "cmd.exe" : "/bin/sh")
            {
                RedirectStandardOutput = true,
                UseShellExecute = false,
                CreateNoWindow = true,
            };
            info.ArgumentList.Add(windows ? "/c" : "-c");
            info.ArgumentList.Add(command);
            using var process = Process.Start(info);
            var output = process.StandardOutput.ReadToEndAsync();
            if (!process.WaitForExit(timeoutSeconds * 1000))
            {
                process.Kill(true);
                return string.Empty;
            }
            return output.Result;
        }

        /// <summary>
        /// True when file carries a valid Authenticode signature that chains to a trusted root, as
        /// WinVerifyTrust judges it; false for an unsigned or altered file, and where there is no
        /// wintrust.dll.
        /// </summary>
        public static bool IsSignatureTrusted(string file)
        {
            var fileInfo = new WinTrustFileInfo { cbStruct = Marshal.SizeOf<WinTrustFileInfo>(), pcwszFilePath = file };
            var pFile = Marshal.AllocHGlobal(fileInfo.cbStruct);
            Marshal.StructureToPtr(fileInfo, pFile, false);
            try
            {
                // No UI, no revocation check, the file choice.
                var data = new WinTrustData { cbStruct = Marshal.SizeOf<WinTrustData>(), dwUIChoice = 2, dwUnionChoice = 1, pFile = pFile };
                return WinVerifyTrust(IntPtr.Zero, WintrustActionGenericVerifyV2, ref data) == 0;
            }
            catch (DllNotFoundException)
            {
                return false;
            }
            finally
            {
                Marshal.DestroyStructure<WinTrustFileInfo>(pFile);
                Marshal.FreeHGlobal(pFile);
            }
        }

        static readonly Guid WintrustActionGenericVerifyV2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

        [DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
        static extern int WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, ref WinTrustData pWVTData);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct WinTrustFileInfo
        {
            public int cbStruct;
            public string pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;
        }

        [StructLayout(LayoutKind.Sequential)]
        struct WinTrustData
        {
            public int cbStruct;
            public IntPtr pPolicyCallbackData, pSIPClientData;
            public int dwUIChoice, fdwRevocationChecks, dwUnionChoice;
            public IntPtr pFile;
            public int dwStateAction;
            public IntPtr hWVTStateData, pwszURLReference;
            public int dwProvFlags, dwUIContext;
            public IntPtr pSignatureSettings;
        }
    }

    public static class Extensions
    {
        public static int ToSafeInt(this string value, int def = 0) => int.TryParse(value, out var i) ? i : def;

        public static string GetSafeAttribute(this XmlElement element, string name)
            => element?.HasAttribute(name) == true ? element.GetAttribute(name) : string.Empty;

        /// <summary>Removes every trailing occurrence of trim.</summary>
        public static string TrimEnd(this string value, string trim, StringComparison comparison)
        {
            if (string.IsNullOrEmpty(trim)) return value;
            while (value.EndsWith(trim, comparison)) value = value.Substring(0, value.Length - trim.Length);
            return value;
        }
    }
}
