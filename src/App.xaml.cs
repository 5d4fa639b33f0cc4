/*
 * Configures and starts a tray application. The constructor initializes the shared Global context,
 * registers video frame grabbers by file extension, hooks process-wide error and session-ending
 * handlers, and builds the services that other code reaches through the read-only properties. The
 * window service shares the messenger and the window-place store, and the app service wraps the
 * window service, so the construction order matters. OnStartup sets the UI language, runs the
 * installation check, applies the saved theme and command-line flags, then sets StartupUri to open
 * the main window. Shutdown is explicit only, so closing windows does not end the process.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.Messaging;
using ZenriVel.CommonControls;
using ZenriVel.CommonControls.PostInstall;
using ZenriVel.CommonControls.Video.AVI;
using ZenriVel.CommonControls.Video.WMV;
using ZenriVel.CommonControls.WinActivation;
using ZenriVel.DotNetShared;
using ZenriVel.UI;
using ZenriVel.UI.Services.App;
using ZenriVel.UI.Services.Clipboard;
using ZenriVel.UI.Services.Windows;
using ZenriVel.UI.Theme;
using ZenriVel.UI.Threading;
using Microsoft.Extensions.Logging;
using RestoreWindowPlace;

namespace ZenriVel.Tray
{
    /// <summary>
    ///     Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {

        private readonly ILogger              _logger;
        private readonly WeakReferenceMessenger _messenger;
        private readonly WindowPlace          _windowPlace;
        private readonly WpfWindowService     _windowService;
        private readonly WpfAppService        _appService;
        private readonly WpfClipboardService  _clipboardService;
        private readonly JsonSettingsManager<TraySettings>    _traySettings;

        public App()
        {
            //--- here's where the context in LORShared gets initialized
            Global.Init(new LORRegistry(), new LORPath(), null);
            // Global.LogFactory is read only after Global.Init has run just above.
            _logger = Global.LogFactory.CreateLogger<App>();

            //--- Hook up video frame grabbers
            FrameGrabber.Instance.Register(".wmv", typeof(WmvFrameGrabber));
            // Each registration maps a file extension to a grabber type, passing the type rather
            // than an instance.
            FrameGrabber.Instance.Register(".avi", typeof(AviFrameGrabber));

            //--- Log dispatcher unhandled exceptions as errors
            DispatcherUnhandledException += Application_DispatcherUnhandledException;
            // The handler below logs unobserved task exceptions and then marks them observed.
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
            // Session ending is relayed through the messenger so that subscribers can veto it.
            SessionEnding += App_SessionEnding;

            //--- Initialize services
            _traySettings = new JsonSettingsManager<TraySettings>();
            _messenger = new WeakReferenceMessenger();
            // The window-place file sits in a fixed subfolder of the per-user local application
            // data folder. Its directory is created first so that WindowPlace has somewhere to
            // save.
            var settingsFilePath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Light-O-Rama",
                "LOR_Tray.windowPlace");
            FileUtils.CreateDirectoryForFile(settingsFilePath);
            _windowPlace = new WindowPlace(settingsFilePath);
            // The factories are lambdas, so a new DialogWindow is made on each call and MainWindow
            // is read only when needed. MainWindow is not yet set while this constructor runs.
            _windowService = new WpfWindowService(
                _messenger,
                () => new DialogWindow(),
                () => MainWindow,
                _windowPlace);
            // The app service takes the window service, so it must be built after it.
            _appService = new WpfAppService(
                Global.LogFactory.CreateLogger<WpfAppService>(),
                _windowService);
            _clipboardService = new WpfClipboardService();

            // LogSystemInfo reads _appService.SystemInfo, so it must run after _appService is
            // assigned.
            LogSystemInfo();

            //--- Run as a system tray-only app
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
        }

        public WeakReferenceMessenger Messenger => _messenger;
        public WindowPlace      WindowPlace      => _windowPlace;
        public WpfWindowService WindowService    => _windowService;
        public WpfAppService    AppService       => _appService;
        public WpfClipboardService ClipboardService => _clipboardService;
        public JsonSettingsManager<TraySettings> TraySettings => _traySettings;
        /// <summary>
        /// Each call returns the shared singleton instead of a stored field.
        /// </summary>
        public ILORActivation   LORActivation => CommonControls.WinActivation.LORActivation.Instance;

        protected override void OnStartup(StartupEventArgs e)
        {
            //--- Begin app/framework initialization
            var culture    = CultureInfo.CurrentCulture.Name;
            var lorLanguage = XmlLanguage.GetLanguage(culture);
            // Overriding the default Language metadata makes WPF bindings format numbers and dates
            // with the user's current culture. It is done before base.OnStartup and before any
            // element exists.
            FrameworkElement.LanguageProperty.OverrideMetadata(
                typeof(FrameworkElement),
                new FrameworkPropertyMetadata(lorLanguage));
            base.OnStartup(e);

            // OnStartup runs on the UI thread, which is where this initialization is called.
            WpfUIDispatcher.Initialize();

            //--- End app/framework initialization

            if (!Installation.PerformCheck(Global.Settings.ForcePostInstallUpdate))
            {
                // A failed check exits with code 1 and returns before StartupUri is set, so no
                // main window opens.
                Shutdown(1);
                return;
            }
            // The flag is cleared only after the check passes, so a failed run leaves it set for
            // the next launch.
            Global.Settings.ForcePostInstallUpdate = false;

            var name = TraySettings.Settings.ThemeName;
            // A null or empty saved theme name leaves the current theme in place.
            if (!string.IsNullOrEmpty(name))
            {
                AppService.ThemeService.SetCurrentTheme(name);
            }

            // The flag may appear anywhere in the arguments and is matched case-insensitively, so
            // "/SEQMODE" also counts.
            if (e.Args.Any(x => x.Equals("/seqmode", StringComparison.OrdinalIgnoreCase)))
            {
                AppService.ShowLicenseInfo = false;
            }

            //--- bring up main window
            StartupUri = new Uri("MainWindow.xaml", UriKind.Relative);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // The app service is disposed before base.OnExit, and the exit message is logged last.
            AppService.Dispose();
            base.OnExit(e);
            _logger.LogInformation("Exiting Application");
        }

        private void Application_DispatcherUnhandledException(
            object                                  sender,
            DispatcherUnhandledExceptionEventArgs   args)
        {
            // Handled is left false, so WPF's default handling still follows this logging.
            LogUtils.Instance.SendErrorToLOR(_logger, args.Exception, "Application_DispatcherUnhandledException");
        }

        private void TaskScheduler_UnobservedTaskException(object? sender, UnobservedTaskExceptionEventArgs e)
        {
            // Flatten collapses nested AggregateExceptions into one level before logging.
            // SetObserved then marks the exception as handled.
            LogUtils.Instance.SendErrorToLOR(_logger, e.Exception.Flatten(), "TaskScheduler_UnobservedTaskException");
            e.SetObserved();
        }
        
        private void App_SessionEnding(object? sender, SessionEndingCancelEventArgs e)
        {
            // Send runs the recipients synchronously. Any of them may set Cancel, and the value
            // left after Send decides whether the session end is cancelled.
            var message = new SessionEndingMessage(e.ReasonSessionEnding);
            _messenger.Send(message);
            e.Cancel = message.Cancel;
            // The exit is logged only when no recipient cancelled.
            if (e.Cancel == false)
            {
                _logger.LogInformation("Exiting Application due to  Session Ending event: " + e.ReasonSessionEnding);
            }
        }

        private void LogSystemInfo()
        {
            var osEdition = new StringBuilder();
            // Name and version must both be non-empty; otherwise the code falls back to the
            // runtime's OS string. Example: name "X", architecture "64-bit" and version "10" give
            // "X 64-bit ver 10".
            if (!string.IsNullOrEmpty(_appService.SystemInfo.OsName)
                && !string.IsNullOrEmpty(_appService.SystemInfo.OsVersion))
            {
                osEdition.Append(_appService.SystemInfo.OsName);
                osEdition.Append(' ');
                osEdition.Append(_appService.SystemInfo.OsArchitecture);
                osEdition.Append(" ver ");
                osEdition.Append(_appService.SystemInfo.OsVersion);
            }
            else
            {
                osEdition.Append(Environment.OSVersion.VersionString);
            }
            _logger.LogInformation("Light-O-Rama Tray started, v" + PostInstall.AppVersionPublic);
            _logger.LogInformation("OS version: " + osEdition);
            _logger.LogInformation("Computer name: " + Environment.MachineName);
            _logger.LogInformation("CPU: " + _appService.SystemInfo.CpuName);
            _logger.LogInformation("Processor Count: " + Environment.ProcessorCount);
            // Graphics descriptions are joined with " : ", so an empty list logs nothing after the
            // label.
            _logger.LogInformation("Graphics: " + string.Join(" : ", _appService.SystemInfo.GraphicsDesc));
            _logger.LogInformation("Current Culture is: " + CultureInfo.CurrentCulture.Name);
            // TickCount64 counts milliseconds since system start, so this logs the machine's
            // uptime formatted with the invariant culture.
            _logger.LogInformation("Up Time: " +
                                   TimeUtilities.ToElapsedTimeString(TimeSpan.FromMilliseconds(Environment.TickCount64),
                                       CultureInfo.InvariantCulture));
            _logger.LogInformation("------");
        }
    }
}
