using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Core.Events;
using Prism.Events;
using Prism.Ioc;

namespace Tests
{
    /// <summary>Starts stubs/PlatformServer once, on the port the region ini names, with QR codes that expire after 3 s.</summary>
    static class PlatformStandIn
    {
        public const string Url = "http://127.0.0.1:18080";
        static Process _process;

        public static void EnsureStarted()
        {
            if (_process != null) return;
            var dll = Directory.GetFiles(Path.Combine(TestPaths.RepoRoot, "stubs", "PlatformServer", "bin"), "PlatformServer.dll", SearchOption.AllDirectories)
                .OrderByDescending(File.GetLastWriteTimeUtc).First();
            _process = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --port 18080 --qr-expire-seconds 3") { UseShellExecute = false, RedirectStandardOutput = true });
            AppDomain.CurrentDomain.ProcessExit += (s, e) => _process.Kill();
            using var http = new HttpClient();
            for (var i = 0; i < 100; i++)
            {
                try
                {
                    http.GetStringAsync(Url + "/api/verifycode").Wait();
                    return;
                }
                catch (AggregateException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new InvalidOperationException("PlatformServer did not start");
        }

        /// <summary>The SMS the stand-in sent to phone.</summary>
        public static string SmsTo(string phone)
        {
            using var http = new HttpClient();
            return Newtonsoft.Json.Linq.JObject.Parse(http.GetStringAsync($"{Url}/api/sms/outbox?phone={phone}").Result)["data"].ToString();
        }

        /// <summary>Waits for the first event URL that starts with prefix.</summary>
        public static Task<string> Next<TEvent>(IContainerProvider container, string prefix) where TEvent : PubSubEvent<string>, new()
        {
            var done = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            container.Resolve<IEventAggregator>().GetEvent<TEvent>().Subscribe(url => { if (url.StartsWith(prefix)) done.TrySetResult(url); });
            return done.Task;
        }

        public static T Wait<T>(Task<T> task, int seconds = 20)
        {
            if (!task.Wait(TimeSpan.FromSeconds(seconds))) throw new TimeoutException("no answer");
            return task.Result;
        }
    }
}
