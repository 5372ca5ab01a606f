/*
 * Runs the platform server from the repository's build output as one child process shared by the
 * test run. It also lets tests read the server's SMS outbox and wait for event-aggregator
 * messages. EnsureStarted polls the verify-code endpoint until it answers, and only then keeps the
 * process and kills it at exit. Call Next before publishing the request, because it sees only
 * messages sent after it subscribes, and Wait puts a limit on that wait.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Core.Events;
using Prism.Events;
using Prism.Ioc;

namespace Tests
{
    /// <summary>Starts stubs/PlatformServer once it answers, on the port the region ini names, with QR codes that expire after 3 s; a failed start is retried by the next caller.</summary>
    static class PlatformStandIn
    {
        /// <summary>
        /// Has to match the --port given at start.
        /// </summary>
        public const string Url = "http://127.0.0.1:18080";
        static Process _process;

        public static void EnsureStarted()
        {
            if (_process != null) return;
            // The newest PlatformServer.dll under any bin folder is picked; First throws if none
            // has been built.
            var dll = Directory.GetFiles(Path.Combine(TestPaths.RepoRoot, "stubs", "PlatformServer", "bin"), "PlatformServer.dll", SearchOption.AllDirectories)
                .OrderByDescending(File.GetLastWriteTimeUtc).First();
            var process = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --port 18080 --qr-expire-seconds 3") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            var stderr = new StringBuilder();
            // stderr goes into the failure message, and stdout is read too so the child never
            // stalls on a full pipe.
            process.ErrorDataReceived += (s, e) => { lock (stderr) stderr.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
            var deadline = DateTime.UtcNow.AddSeconds(60);
            while (!process.HasExited && DateTime.UtcNow < deadline)
            {
                try
                {
                    // Any answer means ready. A refused or timed-out request comes out of Wait as
                    // AggregateException and is tried again after 100 ms.
                    http.GetStringAsync(Url + "/api/verifycode").Wait();
                    _process = process;
                    AppDomain.CurrentDomain.ProcessExit += (s, e) => process.Kill();
                    return;
                }
                catch (AggregateException)
                {
                    Thread.Sleep(100);
                }
            }
            // Read before Kill, which would make it true either way.
            var exited = process.HasExited;
            process.Kill();
            process.WaitForExit();
            throw new InvalidOperationException($"PlatformServer did not start: {(exited ? "it exited" : "no answer in 60 s")}, exit code {process.ExitCode}, stderr:\n{stderr}");
        }

        /// <summary>The SMS the stand-in sent to phone.</summary>
        public static string SmsTo(string phone)
        {
            using var http = new HttpClient();
            // The outbox reply's data field holds the message sent to that phone.
            return Newtonsoft.Json.Linq.JObject.Parse(http.GetStringAsync($"{Url}/api/sms/outbox?phone={phone}").Result)["data"].ToString();
        }

        /// <summary>Waits for the first event URL that starts with prefix.</summary>
        public static Task<string> Next<TEvent>(IContainerProvider container, string prefix) where TEvent : PubSubEvent<string>, new()
        {
            // Continuations run asynchronously, so TrySetResult doesn't run the waiting test code
            // inside the publisher's call.
            var done = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            // Only the first matching URL sets the result; later matches do nothing.
            container.Resolve<IEventAggregator>().GetEvent<TEvent>().Subscribe(url => { if (url.StartsWith(prefix)) done.TrySetResult(url); });
            return done.Task;
        }

        public static T Wait<T>(Task<T> task, int seconds = 20)
        {
            // Throws TimeoutException when the limit passes (20 s by default); a faulted task
            // throws AggregateException from Wait.
            if (!task.Wait(TimeSpan.FromSeconds(seconds))) throw new TimeoutException("no answer");
            return task.Result;
        }
    }
}
