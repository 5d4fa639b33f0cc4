/*
 * Ties the application's lifetime to this window. The constructor creates a media player manager
 * and starts an async startup that builds the AppShellViewModel and binds it as the DataContext.
 * Closing runs OnClosing, which may veto, then OnClosed, which unhooks, saves placement and starts
 * a one-shot CloseAsync. CloseAsync cancels startup through the shared token, waits briefly for
 * it, shuts the view model down and then shuts the application down. A startup failure shows an
 * error box and closes the window, which takes the same close path.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Extensions.Logging;

namespace ZenriVel.Tray
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : ZenriVel.UI.Controls.AppWindow
    {
        readonly ILogger _log = DotNetShared.Global.LogFactory.CreateLogger<MainWindow>();
        readonly Task _startupTask;
        readonly CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Lazy with isThreadSafe false means CloseAsync is only created on the first read of Value
        /// in OnClosed, and later reads reuse the same task.
        /// </summary>
        readonly Lazy<Task> _closeTask;
        readonly MediaPlayerManager _mediaPlayerManager;

        public MainWindow()
        {
            InitializeComponent();

            _cancellationTokenSource = new CancellationTokenSource();

            App app = (App)Application.Current;
            _mediaPlayerManager = new(Dispatcher, app.LORActivation);
            _mediaPlayerManager.MediaFailed += _mediaPlayerManager_MediaFailed;

            // The task is kept so CloseAsync can wait for startup to finish or observe its
            // cancellation before shutting the view model down.
            _startupTask = StartupAsync();
            _closeTask = new Lazy<Task>(CloseAsync, false);
        }

        private void _mediaPlayerManager_MediaFailed(object? sender, DotNetShared.MediaFailedEventArgs a)
        {
            // Errors reach the player log only once the view model and its bootstrap controller
            // exist; earlier failures are dropped by the null-conditional chain.
            this.AppShellViewModel?.BootstrapController?.PlayerLog.LogError(Properties.Resources.ErrorSendingAudio + a.ErrorException.Message, null);
        }

        public AppShellViewModel? AppShellViewModel { get; private set; }

        private async Task StartupAsync()
        {
            App app = (App)Application.Current;
            app.WindowPlace.Register(this);

            this.AppShellViewModel = new AppShellViewModel(_log, app.AppService, app.WindowService, app.ClipboardService, app.TraySettings, _mediaPlayerManager);

            this.DataContext = this.AppShellViewModel;

            try
            {
                await this.AppShellViewModel.StartupAsync(_cancellationTokenSource.Token);
            }
            catch (OperationCanceledException)
            {
                // This path is reached when CloseAsync cancels the shared token while the view
                // model is still starting.
                _log.LogInformation("Cancelled");
                this.Close();
            }
            catch (Exception ex)
            {
                // A failure before the first await lands here inside the constructor; yield so the
                // window closes only once the constructor has set the startup and close tasks.
                await Task.Yield();
                DotNetShared.LogUtils.Instance.SendErrorToLOR(_log, ex, "App window did not startup.");
                app.WindowService.ShowMessageBox(new ZenriVel.UI.Services.Windows.MessageBoxOptions()
                {
                    Buttons = UI.Services.Windows.MessageBoxButton.OK,
                    Image = UI.Services.Windows.MessageBoxImage.Error,
                    Message = string.Format(UI.Properties.Resources.ErrorStartupFormat, ex.Message)
                });
                this.Close();
            }
        }

        private async Task CloseAsync()
        {
            try
            {
                // Don't wait for UI Thread because UI thread might be sending a command to RALLEREX.
                _cancellationTokenSource.Cancel();

                // WaitAsync bounds the wait to two seconds; if startup is still running it throws
                // TimeoutException, which skips ShutdownAsync and is logged below.
                await _startupTask.WaitAsync(TimeSpan.FromSeconds(2));

                if (this.AppShellViewModel != null)
                {
                    await this.AppShellViewModel.ShutdownAsync();
                }
            }
            catch (Exception ex)
            {
                DotNetShared.LogUtils.Instance.SendErrorToLOR(_log, ex, "AppShellViewModel did not shutdown.");
            }
            finally
            {
                // Runs on success, timeout or failure, so the application always exits once the
                // close task runs.
                Application.Current.Shutdown();
            }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);

            // Keeps a veto already set by the base class or other handlers, so no prompt appears.
            if (e.Cancel) return;

            App app = (App)Application.Current;

            var mainViewModel = this.AppShellViewModel?.MainViewModel;

            // Asks only when shows are active and the player is enabled; No keeps the window open,
            // while Yes still leaves the final decision to the window service below.
            if (mainViewModel != null && mainViewModel.ActiveShowCount > 0 && !mainViewModel.PlayerDisabled)
            {
                if (app.WindowService.ShowMessageBox(new UI.Services.Windows.MessageBoxOptions()
                {
                    Caption = Properties.Resources.CloseApplication,
                    Buttons = UI.Services.Windows.MessageBoxButton.YesNo,
                    Image = UI.Services.Windows.MessageBoxImage.Question,
                    Message = Properties.Resources.SomeShowsAreActive
                }) == UI.Services.Windows.MessageBoxResult.No)
                {
                    e.Cancel = true;
                    return;
                }
            }

            // The window service can still block closing even after the user confirmed.
            e.Cancel = !app.WindowService.CanCloseMainWindow();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            ZenriVel.UI.SingleInstance.RemoveMainWindowHook(this);
            ZenriVel.UI.DeviceChangeDetector.Instance.RemoveMainWindowHook(this);

            _mediaPlayerManager.MediaFailed -= _mediaPlayerManager_MediaFailed;

            _mediaPlayerManager.ProgramClose();

            App app = (App)Application.Current;
            app.WindowPlace.Save();

            // With a view model, CloseAsync shuts it down and ends with Application.Shutdown;
            // without one there is nothing to shut down, so the app exits at once.
            if (this.AppShellViewModel != null)
            {
                _ = _closeTask.Value;
            }
            else
            {
                Application.Current.Shutdown();
            }
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // These hooks are added once the window handle exists and are removed again in
            // OnClosed.
            ZenriVel.UI.SingleInstance.AddMainWindowHook(this);
            ZenriVel.UI.DeviceChangeDetector.Instance.AddMainWindowHook(this);
        }
    }
}
