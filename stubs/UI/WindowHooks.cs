// Stand-in for ZenriVel.UI's session-ending message, its window-message hooks (the single-instance
// one and the device-change one) and its UI dispatcher holder.
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using Microsoft.Extensions.Logging;
using ZenriVel.DotNetShared;

namespace ZenriVel.UI
{
    /// <summary>sent through the messenger when Windows ends the session; a recipient may cancel it</summary>
    public class SessionEndingMessage(ReasonSessionEnding reason)
    {
        public ReasonSessionEnding Reason { get; } = reason;

        public bool Cancel { get; set; }
    }

    /// <summary>brings the main window to the front when another instance sends its message</summary>
    public static class SingleInstance
    {
        private static readonly int ShowMessage = RegisterWindowMessage("ValsaTo.SingleInstance.Show");
        private static Window? _window;

        public static void AddMainWindowHook(Window window)
        {
            _window = window;
            (HwndSource.FromVisual(window) as HwndSource)?.AddHook(WndProc);
        }

        public static void RemoveMainWindowHook(Window window)
        {
            (HwndSource.FromVisual(window) as HwndSource)?.RemoveHook(WndProc);
        }

        private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == ShowMessage && _window is not null)
            {
                _window.Show();
                if (_window.WindowState == WindowState.Minimized)
                    _window.WindowState = WindowState.Normal;
                _window.Activate();
                handled = true;
            }
            return IntPtr.Zero;
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int RegisterWindowMessage(string message);
    }

    /// <summary>logs the devices that Windows reports added or removed</summary>
    public class DeviceChangeDetector
    {
        private const int WM_DEVICECHANGE = 0x0219;
        private readonly ILogger _logger = Global.LogFactory.CreateLogger<DeviceChangeDetector>();

        public static DeviceChangeDetector Instance { get; } = new();

        public void AddMainWindowHook(Window window) => (HwndSource.FromVisual(window) as HwndSource)?.AddHook(WndProc);

        public void RemoveMainWindowHook(Window window) => (HwndSource.FromVisual(window) as HwndSource)?.RemoveHook(WndProc);

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_DEVICECHANGE)
                _logger.LogInformation("Device change: event 0x{Event:X4}", wParam.ToInt64());
            return IntPtr.Zero;
        }
    }
}

namespace ZenriVel.UI.Threading
{
    /// <summary>keeps the UI thread's dispatcher</summary>
    public static class WpfUIDispatcher
    {
        public static Dispatcher? Dispatcher { get; private set; }

        public static void Initialize() => Dispatcher = Dispatcher.CurrentDispatcher;
    }
}
