/*
 * Holds the one open project and drives the shell's overlays. These are a dialog in DialogRegion
 * that blocks its caller in a nested dispatcher frame, a full-window view in BigContentRegion, the
 * busy mark around background work, and message boxes. Each public method sets its bound flags
 * first and touches WPF only when WpfPresent, so the flags can be checked where WPF is absent. The
 * WPF work sits in NoInlining methods so the JIT loads WPF types only when such a method actually
 * runs.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Core.Model;
using Core.Utils;
using Prism.Ioc;
using Prism.Regions;

namespace Core.Services
{
    /// <summary>
    /// The UI service: the open project, the shell's dialog and full-window overlays (their views go
    /// into DialogRegion and BigContentRegion), the busy mark and the messages.
    /// </summary>
    public class SlnService : NotifyModel
    {
        /// <summary>False where WPF can't be loaded (tests on Linux): no overlays nor messages are shown.</summary>
        static bool WpfPresent => DispatcherUtil.WpfPresent;

        readonly IContainerProvider _containerProvider;
        /// <summary>
        /// Non-null while the outermost dialog's nested frame is running; EndDialog clears it.
        /// </summary>
        object _dialogFrame;
        bool _showDialog, _fixAirspace, _showBigContent, _bigContentFixAirspace, _isBusy;
        string _loadingText;

        public SlnService(IContainerProvider containerProvider)
        {
            _containerProvider = containerProvider;
        }

        public SolutionModel CurrentSln { get; } = new SolutionModel();

        public bool ShowDialog { get => _showDialog; set => Set(ref _showDialog, value); }
        public bool FixAirspace { get => _fixAirspace; set => Set(ref _fixAirspace, value); }
        public bool ShowBigContent { get => _showBigContent; set => Set(ref _showBigContent, value); }
        public bool BigContentFixAirspace { get => _bigContentFixAirspace; set => Set(ref _bigContentFixAirspace, value); }
        public bool IsBusy { get => _isBusy; set => Set(ref _isBusy, value); }
        public string LoadingText { get => _loadingText; set => Set(ref _loadingText, value); }

        public static string AppRoot => AppContext.BaseDirectory;

        public static string ExesRoot => AppRoot;

        /// <summary>
        /// Created on every access, so callers never find it missing.
        /// </summary>
        public static string TempFolder
        {
            get
            {
                var folder = Path.Combine(Path.GetTempPath(), "BidderMaker");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        public static string Version => "V" + ((Assembly.GetEntryAssembly() ?? typeof(SlnService).Assembly).GetName().Version?.ToString(3) ?? "1.0.0");

        public static void TryClearTempCache()
        {
            try
            {
                // Everything under TempFolder goes, including any open project's WorkDir and
                // WorkDirTemp. The first exception ends the sweep and is only logged.
                foreach (var dir in Directory.GetDirectories(TempFolder)) FileUtil.DirectoryDelete(dir, 1);
                foreach (var file in Directory.GetFiles(TempFolder)) FileUtil.FileDelete(file, 1);
            }
            catch (Exception ex)
            {
                Log.Error("清理临时文件失败", ex);
            }
        }

        /// <summary>Unpacks a .wbbs into a fresh work folder.</summary>
        public void OpenSln(string path)
        {
            // The previous work folders are deleted first. CurrentSln stays the same object, so
            // bindings to it keep working.
            CloseSln();
            CurrentSln.InitSln(path, false);
        }

        public void CloseSln()
        {
            if (CurrentSln.IsLoaded) CurrentSln.Close();
        }

        /// <summary>
        /// Shows view (an element or a registered view's name) in the dialog and returns when
        /// CloseDialog ends it; while a dialog is open it only replaces the content.
        /// </summary>
        public void AlertDialogWindow(object view)
        {
            ShowDialog = true;
            if (WpfPresent) ShowInDialog(view);
        }

        public void CloseDialog()
        {
            ShowDialog = false;
            if (WpfPresent) EndDialog();
        }

        /// <summary>Shows view (an element or a registered view's name) over the whole window.</summary>
        public void FullWindow(object view, bool fixAirspace)
        {
            BigContentFixAirspace = fixAirspace;
            ShowBigContent = true;
            if (WpfPresent) DispatcherUtil.OnUi(() => Show("BigContentRegion", view));
        }

        public void CloseFullWindow()
        {
            ShowBigContent = false;
            if (WpfPresent) DispatcherUtil.OnUi(() => Show("BigContentRegion", null));
        }

        /// <summary>Runs action off the UI thread behind the busy mark and returns when it has finished.</summary>
        public void Loading(Action action, string text)
        {
            LoadingText = text;
            IsBusy = true;
            try
            {
                // The action runs on the thread pool. On the UI thread, the wait keeps messages
                // flowing so the busy mark can draw.
                var task = Task.Run(action);
                if (WpfPresent) WaitKeepingUi(task);
                // Rethrows the action's own exception rather than an AggregateException, and
                // finally clears IsBusy either way.
                task.GetAwaiter().GetResult();
            }
            finally
            {
                IsBusy = false;
            }
        }

        public virtual void Warning(Action action, string message, string title, string buttonText = "知道了", Action closeAction = null)
            => Message(action, closeAction, message, title, false);

        public virtual void Success(Action action, string message, string title, string buttonText = "知道了")
            => Message(action, null, message, title, false);

        /// <summary>Runs action only when the user confirms.</summary>
        public virtual void ConfirmWarning(Action action, string message, string title, string buttonText = "确定")
            => Message(action, null, message, title, true);

        void Message(Action onButton, Action onClose, string message, string title, bool confirm)
        {
            Log.Info($"{title}: {message}");
            // Without WPF only the log line remains and neither action runs, so a ConfirmWarning
            // never runs its action there.
            if (!WpfPresent) return;
            // OK runs onButton; Cancel, or having no Application at all, runs onClose.
            if (ShowMessage(message, title, confirm)) onButton?.Invoke();
            else onClose?.Invoke();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static bool ShowMessage(string message, string title, bool confirm)
        {
            var app = Application.Current;
            if (app == null) return false;
            // Invoke marshals to the UI thread, so messages can be raised from Loading's
            // background action; the main window owns the box.
            return app.Dispatcher.Invoke(() => MessageBox.Show(app.MainWindow, message, title,
                confirm ? MessageBoxButton.OKCancel : MessageBoxButton.OK,
                confirm ? MessageBoxImage.Question : MessageBoxImage.Information) == MessageBoxResult.OK);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void ShowInDialog(object view)
        {
            DispatcherUtil.OnUi(() =>
            {
                Show("DialogRegion", view);
                // A nested call only swaps the content and returns, so just the outermost caller
                // waits and one CloseDialog releases it.
                if (_dialogFrame != null) return;
                var frame = new DispatcherFrame();
                _dialogFrame = frame;
                // PushFrame keeps the message loop running here until EndDialog sets Continue to
                // false.
                Dispatcher.PushFrame(frame);
            });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void EndDialog()
        {
            DispatcherUtil.OnUi(() =>
            {
                Show("DialogRegion", null);
                if (_dialogFrame is DispatcherFrame frame) frame.Continue = false;
                _dialogFrame = null;
            });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void Show(string regionName, object view)
        {
            // A string is resolved from the container as a registered view's name.
            if (view is string name) view = _containerProvider.Resolve<object>(name);
            var region = _containerProvider.Resolve<IRegionManager>().Regions[regionName];
            // The region holds at most one view; null just empties it.
            region.RemoveAll();
            if (view != null) region.Add(view);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void WaitKeepingUi(Task task)
        {
            var dispatcher = Application.Current?.Dispatcher;
            // Off the UI thread, or with no Application, messages cannot be pumped, so the thread
            // simply blocks.
            if (dispatcher == null || !dispatcher.CheckAccess())
            {
                ((IAsyncResult)task).AsyncWaitHandle.WaitOne();
                return;
            }
            var frame = new DispatcherFrame();
            // The continuation runs whether the task succeeds or fails, so the frame always ends.
            task.ContinueWith(_ => frame.Continue = false);
            Dispatcher.PushFrame(frame);
        }
    }
}
