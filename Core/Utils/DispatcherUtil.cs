using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace Core.Utils
{
    public static class DispatcherUtil
    {
        /// <summary>False where WPF can't be loaded (tests on Linux).</summary>
        public static readonly bool WpfPresent = Type.GetType("System.Windows.Application, PresentationFramework", false) != null;

        /// <summary>Waits ms milliseconds; on the UI thread the window keeps working meanwhile.</summary>
        public static void Delay(int ms)
        {
            if (WpfPresent && PumpWhileWaiting(ms)) return;
            if (ms > 0) Thread.Sleep(ms);
        }

        /// <summary>Runs action on the UI thread where there is one, else on this thread.</summary>
        public static void OnUi(Action action)
        {
            if (WpfPresent) InvokeOnUi(action);
            else action();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void InvokeOnUi(Action action)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess()) action();
            else dispatcher.Invoke(action);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static bool PumpWhileWaiting(int ms)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || !dispatcher.CheckAccess()) return false;
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < ms)
            {
                var frame = new DispatcherFrame();
                dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => frame.Continue = false));
                Dispatcher.PushFrame(frame);
                Thread.Sleep(10);
            }
            return true;
        }
    }
}
