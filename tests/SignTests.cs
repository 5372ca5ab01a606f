/*
 * Drives the signing view model end to end against a stub signature client that runs as a separate
 * dotnet process. Setup builds a fresh container and project with three PDF parts and registers
 * one CAShareSignBrowser. Each test then signs through the view model or a raw WebSocket request
 * and polls with WaitFor, because the rows' 签章状态 and 签章数量 change later through a callback. The
 * client process is static and shared by every test in the run.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using BidderEditor;
using BidderEditor.ViewModels;
using Core.Events;
using Core.Model;
using Core.Services;
using Core.UI.Pdf;
using Core.Utils;
using Prism.Events;
using Prism.Ioc;
using Security.Selbero;
using Security.Selbero.Navtive;
using Xunit;

namespace Tests
{
    public class SignTests
    {
        /// <summary>
        /// Set by the first StartClient call and reused, so later calls return at once.
        /// </summary>
        static Process _client;

        /// <summary>Starts stubs/CAShareSignatureClient once, on ws://127.0.0.1:12345.</summary>
        static void StartClient()
        {
            if (_client != null) return;
            // When several build configurations exist under bin, the most recently written build
            // of the stub is chosen.
            var dll = Directory.GetFiles(Path.Combine(TestPaths.RepoRoot, "stubs", "CAShareSignatureClient", "bin"), "CAShareSignatureClient.dll", SearchOption.AllDirectories)
                .OrderByDescending(File.GetLastWriteTimeUtc).First();
            _client = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\"") { UseShellExecute = false, RedirectStandardOutput = true });
            AppDomain.CurrentDomain.ProcessExit += (s, e) => _client.Kill();
            // Blocks until the client writes its first line of output, so that no request is sent
            // before the client is ready.
            _client.StandardOutput.ReadLine();
        }

        /// <summary>A project with two imported 明标 PDFs and a 暗标 one, the CAShare browser, and the sign view model.</summary>
        static (IContainerProvider, GEditorModel, SlnService, CAShareSignBrowser, SignViewModel) Setup()
        {
            StartClient();
            var c = Harness.NewContainer();
            var sln = c.Resolve<SlnService>();
            sln.CurrentSln.InitSln(null, true);
            var model = c.Resolve<GEditorModel>();
            foreach (var (name, kind) in new[] { ("投标函", "明标"), ("商务标", "明标"), ("技术标", "暗标") })
            {
                var path = Path.Combine("投标文件组成", name + ".PDF");
                Pdfs.Make(Path.Combine(sln.CurrentSln.WorkDir, path), 2);
                model.文件组成.Add(new 文件组成 { 投标文件组成内容 = name, 类型 = kind, 导入状态 = "已导入", 签章状态 = kind == "明标" ? "未签章" : "无需签章", 文件路径 = path, 文件名称 = name + ".PDF" });
            }
            // SignBrowerLocator is static, so the list is cleared first; this leaves this test's
            // browser as the only one registered.
            SignBrowerLocator.SignBrowsers.Clear();
            var browser = new CAShareSignBrowser(c);
            SignBrowerLocator.Register(browser);
            return (c, model, sln, browser, c.Resolve<SignViewModel>());
        }

        static string PathOf(SlnService sln, 文件组成 part) => Path.Combine(sln.CurrentSln.WorkDir, part.文件路径);

        static void WaitFor(Func<bool> done)
        {
            // Polls up to 200 times at 50 ms, about 10 seconds, then asserts the condition once
            // more so that a timeout fails the test.
            for (var i = 0; i < 200 && !done(); i++) Thread.Sleep(50);
            Assert.True(done());
        }

        [Fact]
        public void ASignedFileComesBackThroughTheCallbackAndMarksItsRow()
        {
            var (c, model, sln, browser, vm) = Setup();
            var part = model.文件组成[0];
            vm.SelectedItem = part;
            Assert.True(vm.OpenFile(PathOf(sln, part)));

            // The request goes straight to the client rather than through a view model command, so
            // the row can only change through the callback.
            Services.WebSocket(browser.BuildRequest(new[] { PathOf(sln, part) })).Wait();
            WaitFor(() => part.签章状态 == "已签章" && part.签章数量 == 1);
            Assert.True(Itext5Util.IsSignature(PathOf(sln, part)));

            // A save of another row's file marks that row from its file.
            File.Copy(PathOf(sln, part), PathOf(sln, model.文件组成[1]), true);
            c.Resolve<IEventAggregator>().GetEvent<SecurityEvent>().Publish($"security://PdfSaved?path={PathOf(sln, model.文件组成[1])}");
            // The first row keeps the state it got from its own signing.
            Assert.Equal(("已签章", 1), (part.签章状态, part.签章数量));
            Assert.Equal(("已签章", 1), (model.文件组成[1].签章状态, model.文件组成[1].签章数量));
        }

        [Fact]
        public void SignAllSignsEveryImportedOpenPart()
        {
            var (_, model, sln, _, vm) = Setup();
            var open = model.文件组成.Take(2).ToList();
            var unsigned = open.Select(p => File.ReadAllBytes(PathOf(sln, p))).ToList();
            vm.SelectedItem = open[0];
            vm.OpenFile(PathOf(sln, open[0]));
            vm.BatchSignCommond.Execute(null);
            WaitFor(() => open.All(p => p.签章状态 == "已签章" && p.签章数量 == 1));
            // Signing leaves a copy of each original beside it, at the same path with "bak"
            // appended, byte for byte equal to the unsigned PDF.
            for (var i = 0; i < 2; i++) Assert.Equal(unsigned[i], File.ReadAllBytes(PathOf(sln, open[i]) + "bak"));
            // The 暗标 part, set to 无需签章, is left unsigned.
            Assert.False(Itext5Util.IsSignature(PathOf(sln, model.文件组成[2])));
        }

        [Fact]
        public void TheSignatureStepIsFlaggedUntilEveryOpenPartIsSigned()
        {
            var (c, model, sln, _, vm) = Setup();
            var editor = new BidderEditorModule();
            editor.OnInitialized(c);
            foreach (var part in model.文件组成.Where(p => p.类型 == "明标"))
            {
                // Checked before each signing, so the flag must hold while any 明标 part is still
                // unsigned.
                Assert.True(editor.hasError("SignatureView"));
                vm.SelectedItem = part;
                vm.OpenFile(PathOf(sln, part));
                vm.SignCommond.Execute(null);
                WaitFor(() => part.签章状态 == "已签章");
            }
            Assert.False(editor.hasError("SignatureView"));
        }
    }
}
