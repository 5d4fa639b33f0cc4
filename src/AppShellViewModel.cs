using System;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ZenriVel.CommonControls;
using ZenriVel.DotNetShared;
using ZenriVel.Sequence.MotionEffects;
using ZenriVel.Tray.MobileComm;
using ZenriVel.UI;
using ZenriVel.UI.Properties;
using ZenriVel.UI.Services.App;
using ZenriVel.UI.Services.Clipboard;
using ZenriVel.UI.Services.Windows;
using Microsoft.Extensions.Logging;

namespace ZenriVel.Tray
{
    /// <summary>
    /// The view model behind the main shell of the tray application. Implements commands and
    /// properties for the main window.
    /// </summary>
    public sealed partial class AppShellViewModel : ViewModelBase
    {
        #region Ctor

        /// <summary>
        /// Constructor with services injected
        /// </summary>
        public AppShellViewModel(ILogger logger,
                                 IAppService appService,
                                 IWindowService windowService,
                                 IClipboardService clipboardService,
                                 JsonSettingsManager<TraySettings> traySettings,
                                 ILorMediaPlayer mediaMgr)
        {
            // Holds the starting title until UpdateWindowTitle runs once bootstrap has produced a
            // controller.
            _WindowTitle = Resources.StartingMainWindowTitle;

            _Logger = logger;
            _AppService = appService;
            _WindowService = windowService;
            _ClipboardService = clipboardService;
            _TraySettings = traySettings;
            _MediaMgr = mediaMgr;

            // The timer is handed to bootstrap, stopped first at shutdown and disposed only after
            // cleanup.
            _Timer = new MultimediaTimer(EffectConstants.TimerMilliseconds);

            _OpenHelpCmd = new RelayCommand(appService.ShowHelp);
            // CanExecute stays false until BootstrapController is set; StartupAsync must re-query
            // it afterwards.
            _ToggleCloudEnabled = new AsyncRelayCommand(ToggleCloudEnabledAsync, () => BootstrapController != null);
        }

        #endregion

        #region Public Properties

        /// <summary>gets the OpenHelpCmd</summary>
        public RelayCommand OpenHelpCmd => _OpenHelpCmd;

        /// <summary>gets the cloud enabler command</summary>
        public AsyncRelayCommand ToggleCloudEnabled => _ToggleCloudEnabled;

        /// <summary>Gets the title of the window</summary>
        public string WindowTitle
        {
            get => _WindowTitle;
            private set => SetProperty(ref _WindowTitle, value);
        }

        /// <summary>gets/sets the startup view model</summary>
        public StartupViewModel? StartupViewModel { get; private set; }

        /// <summary>gets/sets the main view model</summary>
        public MainViewModel? MainViewModel { get; private set; }

        /// <summary>gets/sets the shutdown view model</summary>
        public ShutdownViewModel? ShutdownViewModel { get; private set; }

        /// <summary>gets the bootstrap controller</summary>
        public BootstrapController? BootstrapController { get; private set; }

        /// <summary>Gets the active view model</summary>
        public ViewModelBase? ActiveViewModel
        {
            get => _ActiveViewModel;
            private set => SetProperty(ref _ActiveViewModel, value);
        }

        /// <summary>gets/sets the Cloud status</summary>
        [ObservableProperty] private CloudStatus _CloudStatus;

        #endregion

        #region Public methods

        /// <summary>starts up the application</summary>
        public async Task StartupAsync(CancellationToken cancelToken)
        {
            // create the startup view model
            StartupViewModel = new StartupViewModel();

            // The startup view is shown while bootstrapping runs.
            ActiveViewModel = StartupViewModel;

            // have the view model startup and get the bootstrap controller.
            BootstrapController = await StartupViewModel.BootstrapAsync(_AppService,
                                                                        _TraySettings,
                                                                        _MediaMgr,
                                                                        _Timer,
                                                                        cancelToken);

            // Subscribed before the connect call below so status changes raised while connecting
            // reach CloudStatus.
            BootstrapController.MobileCloudController.CloudStatusChanged += OnCloudStatusChanged;
            // The command does not watch BootstrapController, so its CanExecute has to be
            // re-queried here.
            ToggleCloudEnabled.NotifyCanExecuteChanged();

            // Connects only when mobile access is allowed and not in demo mode; the task is not
            // awaited, so startup goes on.
            if (BootstrapController.TraySettings.Settings.AllowMobileAccess && !BootstrapController.RALLEREXActivation.DemoMode)
                _ = BootstrapController.MobileCloudController.ConnectToCloudAsync();

            // setup our activation update event.
            BootstrapController.RALLEREXActivation.ActivationUpdate += OnActivationUpdate;

            // create the main view model
            MainViewModel = new MainViewModel(BootstrapController, _WindowService, _AppService, _ClipboardService);

            // The main view replaces the startup view.
            ActiveViewModel = MainViewModel;

            // Version and feature level can only be shown now that the controller exists.
            UpdateWindowTitle();
            // Until this runs, ShutdownViewModel is null and ShutdownAsync skips bootstrap
            // cleanup.
            ShutdownViewModel = new ShutdownViewModel(_Logger, BootstrapController);

            // so show a one time beta message if there is one.
            string? betaMessage = CommonControls.WinActivation.LORActivation.Instance.GetBetaMessage();

            // A null or empty message shows no dialog.
            if (!string.IsNullOrEmpty(betaMessage))
            _WindowService.ShowMessageBox(new MessageBoxOptions()
            {
                Buttons = MessageBoxButton.OK,
                Caption = "Beta Period Change",
                Message = betaMessage
            });

            // handle shell commands from the player
            BootstrapController.PlayerEvents.RunShellCommand += OnRunShellCommand;

            // shows can be loaded after the window is visible
            await MainViewModel.ShowsPage.ShowsViewContent.ShowList.InitAsync();
        }

        /// <summary>shuts down the system outside of the UI thread</summary>
        public async Task ShutdownAsync()
        {
            // Stopped first so no ticks fire while the system is torn down.
            _Timer.Stop();

            // Null if startup never got this far.
            ActiveViewModel = ShutdownViewModel; // show the shutdown view model

            // Saved while the bootstrap controller is still intact, before its cleanup.
            SaveSettings();

            if (ShutdownViewModel is not null)
                await ShutdownViewModel.CleanupBootstrapAsync();

            // Detaches the activation and cloud handlers before the main view model is disposed.
            Cleanup();

            MainViewModel?.Dispose();

            _Timer.Dispose();

            // if any errors occurred and we have a LogFactory, try to send the internal errors before shutting down
            if (LogUtils.Instance.ErrorCount > 0 && Global.LogFactory is not null)
                await LogTransmit.SendInternalErrors(Global.LogFactory);
        }

        /// <summary>called from the main window before the window is closed, in case we need to prevent closing</summary>
        public bool CanCloseWindow()
        {
            // Closing is never blocked.
            return true; // for now, always allow the window to close
        }

        #endregion

        #region Overrides

        /// <summary>Cleanup</summary>
        public override void Cleanup()
        {
            // Null when shutdown comes before bootstrap finished; the handlers are only attached
            // after it.
            if (BootstrapController is not null)
            {
                BootstrapController.RALLEREXActivation.ActivationUpdate -= OnActivationUpdate;
                BootstrapController.MobileCloudController.CloudStatusChanged -= OnCloudStatusChanged;
            }

            base.Cleanup();
        }

        #endregion

        #region Private Methods

        /// <summary>saves the settings</summary>
        private void SaveSettings()
        {
            // Does nothing when bootstrap never produced a controller.
            BootstrapController?.SettingsController.Save();
        }

        /// <summary>Process shell command for player</summary>
        private void OnRunShellCommand(object? sender, IShellCommandInfo a)
        {
            // A non-empty result is logged as an error in the player log.
            string result = WinShellCommand.Execute(a, _Logger);

            if (!string.IsNullOrEmpty(result))
            BootstrapController?.PlayerLog.LogError(result, null);
        }

        /// <summary>Called when activation has changed the program's activation state</summary>
        private void OnActivationUpdate(object? sender, EventArgs a)
        {
            // The feature level in the title can change with activation.
            UpdateWindowTitle();
        }

        /// <summary>Updates the window's title</summary>
        private void UpdateWindowTitle()
        {
            // Falls back to an empty feature level so the format still works without a controller.
            WindowTitle = string.Format(Resources.MainWindowTitleFormat,
                                        _AppService.VersionString,
                                        BootstrapController?.RALLEREXActivation.FeatureLevelName ?? "");
        }

        /// <summary>Toggles the cloud enabled state</summary>
        private async Task ToggleCloudEnabledAsync()
        {
            if (BootstrapController is not null)
            {
                // Demo mode cannot use the cloud, so the user is told and nothing is toggled.
                if (BootstrapController.RALLEREXActivation.DemoMode)
                {
                    _WindowService.ShowMessageBox(new MessageBoxOptions()
                    {
                        Caption = WindowTitle,
                        Message = Resources.CloudNotRegistered
                    });
                    return;
                }

                await BootstrapController.MobileCloudController.ToggleCloudConnectionEnabledAsync();
            }
        }

        /// <summary>called when the cloud status changes</summary>
        private void OnCloudStatusChanged(object? sender, CloudStatus e)
        {
            // The generated property raises the change notification for the binding.
            CloudStatus = e;
        }

        #endregion

        #region Private Variables

        private readonly ILogger _Logger;

        private readonly IAppService _AppService;

        private readonly IClipboardService _ClipboardService;

        private readonly IWindowService _WindowService;

        private readonly JsonSettingsManager<TraySettings> _TraySettings;

        private readonly ILorMediaPlayer _MediaMgr;

        private readonly MultimediaTimer _Timer;

        private readonly RelayCommand _OpenHelpCmd;

        private readonly AsyncRelayCommand _ToggleCloudEnabled;

        private string _WindowTitle;

        private ViewModelBase? _ActiveViewModel;

        #endregion
    }
}
