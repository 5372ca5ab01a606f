using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms.Integration;
using Core.Events;
using Core.Model;
using Core.Services;
using Core.UI.Pdf;
using Core.Utils;
using Newtonsoft.Json;
using Prism.Events;
using Prism.Ioc;
using Security.Selbero.Navtive;

namespace Security.Selbero
{
    /// <summary>
    /// Signs the bid's PDFs with the CAShare signature client: a request names the files, the
    /// client calls back on 127.0.0.1 when it has signed them, and each signed file takes the
    /// original's place (security://PdfSaved).
    /// </summary>
    public class CAShareSignBrowser : ISignBrowser
    {
        readonly IContainerProvider _containerProvider;
        /// <summary>
        /// Maps a file name (without folder) to its full path. Two files with the same name
        /// overwrite each other's entry. Entries are removed when their callback is handled.
        /// </summary>
        readonly ConcurrentDictionary<string, string> _awaiting = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// These are static so the whole process has one listener. _receiver is the instance whose
        /// BuildRequest ran last.
        /// </summary>
        static readonly object ListenerLock = new object();
        static HttpListener _listener;
        static CAShareSignBrowser _receiver;
        object _view;
        string _currentFile;

        public CAShareSignBrowser(IContainerProvider containerProvider)
        {
            _containerProvider = containerProvider;
        }

        /// <summary>
        /// The port comes from the region setting "signCallbackPort", default 18090. The trailing
        /// slash is required for an HttpListener prefix.
        /// </summary>
        public string CallbackUrl => $"http://127.0.0.1:{RegionCofigLocator.Get("signCallbackPort", "18090")}/callback/";

        public string GetKey() => "CAShare";

        public string GetName() => "CAShare 云签章";

        public string GetIcon() => "pack://application:,,,/Security.Selbero;component/Images/qr_logo.png";

        /// <summary>
        /// Created on first access. OpenFile, CloseFile and Received update the view only once it
        /// exists.
        /// </summary>
        public object View => _view ??= CreateView();

        public bool OpenFile(string path)
        {
            _currentFile = path;
            // The path is recorded even if the file doesn't exist. The return value tells the
            // caller whether it does.
            if (DispatcherUtil.WpfPresent && _view != null) Show(path);
            return File.Exists(path);
        }

        public bool CloseFile()
        {
            _currentFile = null;
            if (DispatcherUtil.WpfPresent && _view != null) Show(null);
            return true;
        }

        public bool NeedExternalSignBtn() => true;

        public bool NeedExternalBatchSignBtn() => true;

        public bool NeedSaveBtn() => false;

        public void Sign()
        {
            // With no file open, File.Exists(null) is false, so nothing is sent.
            if (File.Exists(_currentFile)) Send(BuildRequest(new[] { _currentFile }));
        }

        /// <summary>One request for every imported 明标 part.</summary>
        public void SignAll()
        {
            var slnService = _containerProvider.Resolve<SlnService>();
            // Uses the same 明标 and 已导入 filter as the signature list. Paths that don't exist on
            // disk are dropped.
            var files = _containerProvider.Resolve<GEditorModel>().文件组成
                .Where(f => f.类型.Equals("明标") && f.导入状态.Equals("已导入"))
                .Select(f => Path.Combine(slnService.CurrentSln.WorkDir, f.文件路径))
                .Where(File.Exists).ToList();
            // With no files, no request is built, so no listener starts either.
            if (files.Count > 0) Send(BuildRequest(files));
        }

        public void Save()
        {
        }

        public bool HasSign() => _currentFile != null && Itext5Util.IsSignature(_currentFile);

        public int SignCount() => _currentFile == null ? 0 : Itext5Util.SignatureCount(_currentFile);

        /// <summary>The client's request for files; signed copies are saved in the work folder's temp folder.</summary>
        public string BuildRequest(IEnumerable<string> files)
        {
            // The listener must be running before the client can call back. This call also makes
            // this instance the receiver.
            StartCallbackListener();
            // Received rebuilds the same folder, so both must resolve the same
            // CurrentSln.WorkDirTemp.
            var savePath = Path.Combine(_containerProvider.Resolve<SlnService>().CurrentSln.WorkDirTemp, "signed");
            Directory.CreateDirectory(savePath);
            // Select is lazy. ToArray runs it here, so _awaiting is filled before the message is
            // serialized.
            var documents = files.Select(file =>
            {
                var name = Path.GetFileName(file);
                _awaiting[name] = file;
                return new Document
                {
                    awaitingSignatureFilePath = file,
                    awaitingSignatureFileName = name,
                    awaitingSignatureFileType = "pdf",
                    signatureFileSavePath = savePath,
                    signatureFileName = Path.GetFileNameWithoutExtension(file),
                };
            }).ToArray();
            var message = new MessageModel
            {
                CAShareUseScene = "00",
                keyParameter = new SignatureSealComponentConfig
                {
                    document = documents,
                    tradingSystemConfig = new tradingSystemConfig { callbackRequestUrl = CallbackUrl },
                    caShareComponentConfig = new CaShareComponentConfig
                    {
                        tradingSystemCode = RegionCofigLocator.Get("tradingSystemCode", ""),
                        serviceUrl = RegionCofigLocator.Get("serviceUrl", ""),
                        clientId = RegionCofigLocator.Get("clientId", ""),
                        clientSecret = RegionCofigLocator.Get("clientSecret", ""),
                        signatureSecret = RegionCofigLocator.Get("signatureSecret", ""),
                    },
                },
            };
            return System.Text.Json.JsonSerializer.Serialize(message);
        }

        void Send(string request)
        {
            // The client starts in the background, so Sign and SignAll return at once. A launch
            // failure is logged before the WebSocket attempt.
            Task.Run(async () =>
            {
                try
                {
                    await CAShareDetectInstallTool.Start(request);
                }
                catch (Exception ex)
                {
                    // The client's launcher is not registered here; the client may be running already.
                    Log.Error("启动签章客户端失败", ex);
                    await Services.WebSocket(request);
                }
            });
        }

        /// <summary>One listener for the process; the callback goes to the browser that sent the last request.</summary>
        void StartCallbackListener()
        {
            // The lock makes the check and the creation one step when several callers race.
            lock (ListenerLock)
            {
                // The receiver is set even when a listener already exists, so callbacks go to the
                // newest requester.
                _receiver = this;
                // An existing listener also returns before the loop below, so only one receive
                // loop ever runs.
                if (_listener != null) return;
                var listener = new HttpListener();
                // CallbackUrl is read when the listener is first created. A later change of port
                // does not rebind it.
                listener.Prefixes.Add(CallbackUrl);
                try
                {
                    listener.Start();
                }
                catch (HttpListenerException ex)
                {
                    // Kept only once it listens, so a later request tries again.
                    Log.Error("签章回调监听失败", ex);
                    _containerProvider.Resolve<SlnService>().Warning(() => { }, $"签章回调地址 {CallbackUrl} 已被占用，签章后的文件无法取回，请关闭占用它的程序后重试。", "系统提示");
                    return;
                }
                _listener = listener;
            }
            Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    var context = await _listener.GetContextAsync();
                    string body;
                    // The client gets status 200 as soon as the body is read, whether or not
                    // handling it succeeds.
                    using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) body = await reader.ReadToEndAsync();
                    context.Response.StatusCode = 200;
                    context.Response.Close();
                    try
                    {
                        // _receiver is read on each callback, so the instance that sent the latest
                        // request handles it.
                        _receiver.Received(JsonConvert.DeserializeObject<CallbackRequest>(body));
                    }
                    catch (Exception ex)
                    {
                        Log.Error("签章回调处理失败", ex);
                    }
                }
            });
        }

        /// <summary>Puts each signed file in place of the original and says so.</summary>
        void Received(CallbackRequest callback)
        {
            var savePath = Path.Combine(_containerProvider.Resolve<SlnService>().CurrentSln.WorkDirTemp, "signed");
            var ea = _containerProvider.Resolve<IEventAggregator>();
            // A null callback or a null Documents list handles nothing.
            foreach (var document in callback?.Documents ?? new List<DocumentItem>())
            {
                // TryRemove handles each awaited name once. Unknown names and repeated callbacks
                // are skipped.
                if (document.AwaitingSignatureFileName == null || !_awaiting.TryRemove(document.AwaitingSignatureFileName, out var original)) continue;
                var signed = Path.Combine(savePath, document.SignatureFileName);
                // The saved copy may or may not carry the .pdf extension, so both names are tried.
                if (!File.Exists(signed)) signed += ".pdf";
                if (!File.Exists(signed)) continue;
                // An unsigned file is kept as its bak, which setting a bookmark restores; a signed one keeps the bak it has.
                if (!Itext5Util.IsSignature(original)) FileUtil.FileCopy(original, original + "bak", 10);
                FileUtil.FileCopy(signed, original, 10);
                // The view is refreshed only when the replaced file is the one it currently shows.
                if (DispatcherUtil.WpfPresent && _view != null && original == _currentFile) Show(original);
                ea.GetEvent<SecurityEvent>().Publish($"security://PdfSaved?path={original}");
            }
        }

        /// <summary>
        /// NoInlining keeps the UI types inside these methods, rather than in the body of each
        /// caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static object CreateView() => new WindowsFormsHost { Child = new PdfBrowser() };

        [MethodImpl(MethodImplOptions.NoInlining)]
        void Show(string path)
        {
            // Invoke runs on the UI thread, because Received runs on a thread-pool thread, and it
            // waits for the view to finish.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                var browser = (PdfBrowser)((WindowsFormsHost)_view).Child;
                if (path == null) browser.CloseFile();
                else browser.OpenFile(path);
            });
        }
    }
}
