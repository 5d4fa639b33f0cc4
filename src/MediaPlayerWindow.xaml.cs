/*
 * Wraps a WPF MediaElement in a window that another component drives from any thread, with every
 * operation routed through the RunOnUi/RunOnUiAsync helpers so the element is touched only on its
 * dispatcher. Callers open a file first, then play, and then pause, resume or stop; Play refuses
 * to run while the element has no source. While MediaState is anything but Stopped, a 100 ms timer
 * raises SyncMediaPlayer with the current position. The element's opened and ended events are
 * relayed as MediaOpened and MediaEnded, and a failure is stored in MediaError before the window
 * closes. Mute, volume and speed are cached in fields, so their getters answer without a
 * dispatcher round trip, and window visibility and full screen are forced off when the activation
 * lacks the matching capability.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using ZenriVel.DotNetShared;
using Microsoft.Extensions.Logging;
using RestoreWindowPlace;

namespace ZenriVel.Tray
{
    public partial class MediaPlayerWindow : ZenriVel.UI.Controls.AppWindow
    {
        private readonly ILogger _logger = Global.LogFactory.CreateLogger<MediaPlayerWindow>();
        /// <summary>
        /// Capability source: SupportsVideo gates showing the window and SupportsFullScreenVideo
        /// gates the borderless maximized mode.
        /// </summary>
        private readonly ILORActivation _lorActivation;
        private readonly WindowPlace _windowPlace;
        /// <summary>
        /// Enabled only through the MediaState setter, so sync events flow exactly while media is
        /// playing or paused.
        /// </summary>
        private readonly DispatcherTimer _syncTimer;
        /// <summary>
        /// The window state to return to when leaving full screen, captured only while the window
        /// still has a border.
        /// </summary>
        private WindowState _restoreWindowState;
        /// <summary>
        /// The requested full-screen flag, which can stay true even when ApplyFullScreen refuses
        /// full screen for lack of support.
        /// </summary>
        private bool _isFullScreen;
        private LorMediaState _mediaState;
        private bool _isMuted;
        private int _volume;
        private double _speedRatio = 1d;
        private bool _isWindowVisible;

        internal MediaPlayerWindow(ILORActivation lorActivation, WindowPlace windowPlace)
        {
            InitializeComponent();
            _lorActivation = lorActivation;
            _windowPlace = windowPlace;
            // Send priority puts ticks ahead of other queued dispatcher work, and the 100 ms
            // interval gives about ten sync events per second.
            _syncTimer = new DispatcherTimer(DispatcherPriority.Send)
            {
                Interval = TimeSpan.FromMilliseconds(100d),
                IsEnabled = false
            };
            _syncTimer.Tick += SyncTimer_Tick;
            mediaElement.MediaFailed += MediaElement_MediaFailed;
            mediaElement.MediaOpened += MediaElement_MediaOpened;
            mediaElement.MediaEnded += MediaElement_MediaEnded;
            // WPF honours explicit Play, Pause and Stop calls only when LoadedBehavior is Manual,
            // and Manual unloading keeps the element from acting on its own.
            mediaElement.LoadedBehavior = System.Windows.Controls.MediaState.Manual;
            mediaElement.UnloadedBehavior = System.Windows.Controls.MediaState.Manual;
            _isMuted = mediaElement.IsMuted;
            // The element's 0 to 1 volume is kept on a 0 to 100 scale, so the default 0.5 becomes
            // 50.
            _volume = Convert.ToInt32(mediaElement.Volume * 100d);
            MouseDoubleClick += Window_MouseDoubleClick;
            KeyDown += Window_KeyDown;
            IsVisibleChanged += Window_IsVisibleChanged;
        }

        internal event EventHandler<MediaSyncEventArgs> SyncMediaPlayer;

        internal event EventHandler<MediaOpenedEventArgs> MediaOpened;

        internal event EventHandler<MediaEndedEventArgs> MediaEnded;

        internal string MediaFilepath { get; private set; }

        /// <summary>
        /// Only a real change touches the timer: moving to Stopped disables it, and moving to
        /// Playing or Paused enables it.
        /// </summary>
        internal LorMediaState MediaState
        {
            get => _mediaState;
            private set
            {
                if (_mediaState != value)
                {
                    _mediaState = value;
                    _syncTimer.IsEnabled = _mediaState != LorMediaState.Stopped;
                }
            }
        }

        internal bool IsMediaOpened { get; private set; }

        internal MediaFailedEventArgs MediaError { get; private set; }

        internal TimeSpan? Length { get; private set; }

        /// <summary>
        /// Blocks the calling thread until the dispatcher has read the position.
        /// </summary>
        internal TimeSpan PlayerTime => RunOnUi(() => mediaElement.Position);

        internal bool IsMuted
        {
            get => _isMuted;
            set
            {
                if (_isMuted != value)
                {
                    _isMuted = value;
                    // The cache changes at once and the element follows later, so the getter can
                    // report the new value before the element has it.
                    RunOnUiAsync(() => mediaElement.IsMuted = value);
                }
            }
        }

        internal int Volume
        {
            get => _volume;
            set
            {
                if (_volume != value)
                {
                    _volume = value;
                    // Only the value sent to the element is clamped; setting 150 stores 150 but
                    // gives the element 1.0, and -5 gives it 0.0.
                    RunOnUiAsync(() => mediaElement.Volume = Math.Clamp(value, 0, 100) / 100d);
                }
            }
        }

        internal double SpeedRatio
        {
            get => _speedRatio;
            set
            {
                // The tolerance ignores float noise, so a change of 0.00005 does nothing.
                if (Math.Abs(_speedRatio - value) > 0.0001)
                {
                    _speedRatio = value;
                    RunOnUiAsync(() =>
                    {
                        try
                        {
                            // The field is read when the action runs, not when it was queued, so
                            // the latest value wins if the setter ran again in between.
                            mediaElement.SpeedRatio = _speedRatio;
                        }
                        catch (Exception ex)
                        {
                            LogUtils.Instance.SendErrorToLOR(_logger, ex, "Unable to set the playback speed");
                            // The stored ratio goes back to the speed the element still plays at.
                            _speedRatio = mediaElement.SpeedRatio;
                        }
                    });
                }
            }
        }

        internal bool HasMediaFile => RunOnUi(() => mediaElement.Source != null);

        /// <summary>
        /// The request is recorded immediately so F11 and double-click toggle from it even before
        /// the window has changed.
        /// </summary>
        internal void SetFullScreen(bool fullscreen)
        {
            _isFullScreen = fullscreen;
            RunOnUiAsync(() => ApplyFullScreen(fullscreen));
        }

        internal bool IsWindowVisible
        {
            get => _isWindowVisible;
            set
            {
                // Without video support every request becomes a hide, so the window can never be
                // shown.
                if (!_lorActivation.SupportsVideo)
                {
                    value = false;
                }
                if (_isWindowVisible != value)
                {
                    _isWindowVisible = value;
                    RunOnUiAsync(() => ApplyWindowVisible(value));
                }
            }
        }

        /// <summary>
        /// Errors are logged and swallowed, so the task completes normally whether or not the pause
        /// worked; the state changes only if Pause returns.
        /// </summary>
        internal Task PauseAsync()
        {
            return RunOnUiAsync(() =>
            {
                try
                {
                    mediaElement.Pause();
                    MediaState = LorMediaState.Paused;
                }
                catch (Exception ex)
                {
                    LogUtils.Instance.SendErrorToLOR(_logger, ex, "Unable to pause the media");
                }
            });
        }

        /// <summary>
        /// A different path, compared ordinally and case-sensitively, resets the state, Length and
        /// IsMediaOpened; the same path keeps them.
        /// </summary>
        internal Task OpenMediaFile(string mediaFilename)
        {
            _logger.LogInformation("Opening media file " + mediaFilename);
            if (!string.Equals(mediaFilename, MediaFilepath))
            {
                MediaState = LorMediaState.Stopped;
                MediaFilepath = mediaFilename;
                Length = null;
                IsMediaOpened = false;
            }
            return RunOnUiAsync(() =>
            {
                mediaElement.Stop();
                // A string that does not parse as an absolute URI throws here, straight to the
                // caller when already on the UI thread and otherwise through the returned task.
                Uri uri = new Uri(mediaFilename);
                // The source is replaced only when the URI differs, so reopening the same file
                // just stops it at its current source.
                if (!uri.Equals(mediaElement.Source))
                {
                    _logger.LogInformation($"{nameof(OpenMediaFile)}: setting source to {uri}");
                    mediaElement.Source = uri;
                    Title = Path.GetFileName(mediaFilename);
                }
                else
                {
                    _logger.LogInformation($"{nameof(OpenMediaFile)}: reusing {mediaElement.Source}");
                }
            });
        }

        /// <summary>
        /// Fire-and-forget: reloads the remembered path if the element has lost its source, and
        /// OpenMediaFile then runs inline because this is already on the UI thread.
        /// </summary>
        internal void CheckMediaFile()
        {
            RunOnUiAsync(() =>
            {
                if (mediaElement.Source == null && !string.IsNullOrEmpty(MediaFilepath))
                {
                    _logger.LogInformation($"{nameof(CheckMediaFile)}: {mediaElement.Source}");
                    OpenMediaFile(MediaFilepath);
                }
            });
        }

        internal Task<MediaPlayResult> PlayAsync(MediaPlayArgs args)
        {
            return RunOnUiAsync(() => Play(args));
        }

        /// <summary>
        /// Touches the element directly and must therefore run on the UI thread; PlayAsync does the
        /// marshalling.
        /// </summary>
        internal MediaPlayResult Play(MediaPlayArgs args)
        {
            if (mediaElement.Source == null)
            {
                return new MediaPlayResult("No media file has been opened.", null);
            }
            string errorMessage = null;
            Exception error = null;
            try
            {
                // A null speed keeps the current one; a speed of 2.0 is set on the element and
                // cached only after the element accepts it.
                double speedRatio = args.SpeedRatio ?? _speedRatio;
                mediaElement.SpeedRatio = speedRatio;
                _speedRatio = speedRatio;
            }
            catch (Exception ex)
            {
                LogUtils.Instance.SendErrorToLOR(_logger, ex, "Unable to set the playback speed");
                error = ex;
                errorMessage = "Unable to set the playback speed." + Environment.NewLine + Environment.NewLine + ex.Message;
            }
            try
            {
                // A missing start time means zero, so Play restarts from the beginning, while
                // ResumeAsync continues from the current position.
                TimeSpan startTime = args.StartTime ?? TimeSpan.Zero;
                _logger.LogInformation($"{nameof(Play)}: {mediaElement.Source} position: {startTime.ToString("c", CultureInfo.InvariantCulture)}");
                // Stop collapses the element, so it has to be made visible again before playback.
                mediaElement.Visibility = Visibility.Visible;
                mediaElement.Position = startTime;
                mediaElement.Play();
                MediaState = LorMediaState.Playing;
            }
            catch (Exception ex)
            {
                _logger.LogWarning($"{nameof(Play)}: {mediaElement.Source} error: {ex}");
                error = ex;
                errorMessage = "Unable to play the media file." + Environment.NewLine + Environment.NewLine + ex.Message;
            }
            // Two nulls mean success; if both steps fail, the playback error replaces the speed
            // error.
            return new MediaPlayResult(errorMessage, error);
        }

        internal Task StopAsync()
        {
            return RunOnUiAsync(Stop);
        }

        /// <summary>
        /// Blocks the caller until the stop has run on the UI thread.
        /// </summary>
        internal void StopSync()
        {
            RunOnUi(Stop);
        }

        /// <summary>
        /// The element is hidden even without a source, but MediaState becomes Stopped only when a
        /// source exists.
        /// </summary>
        private void Stop()
        {
            try
            {
                mediaElement.Visibility = Visibility.Collapsed;
                if (mediaElement.Source != null)
                {
                    mediaElement.Stop();
                    MediaState = LorMediaState.Stopped;
                    _logger.LogInformation($"{nameof(Stop)}: {mediaElement.Source}");
                }
            }
            catch (Exception ex)
            {
                LogUtils.Instance.SendErrorToLOR(_logger, ex, "Unable to stop the media");
            }
        }

        internal Task ResumeAsync()
        {
            return RunOnUiAsync(() =>
            {
                try
                {
                    if (mediaElement.Source != null)
                    {
                        _logger.LogInformation($"Resume: {mediaElement.Source}");
                        mediaElement.Play();
                        MediaState = LorMediaState.Playing;
                    }
                }
                catch (Exception ex)
                {
                    LogUtils.Instance.SendErrorToLOR(_logger, ex, "Unable to resume the media");
                }
            });
        }

        /// <summary>
        /// Saves the placement under the same key that the visibility handler stores and restores.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            ((App)Application.Current).WindowPlace.Store(this, "MediaPlayerWindow");
            base.OnClosing(e);
        }

        private void ApplyFullScreen(bool fullscreen)
        {
            if (!_lorActivation.SupportsFullScreenVideo)
            {
                fullscreen = false;
            }
            // Capturing only while bordered stops a second full-screen request from overwriting
            // the remembered state with Maximized.
            if (WindowStyle != WindowStyle.None)
            {
                _restoreWindowState = WindowState;
            }
            // Full screen gives a borderless maximized window with no cursor; leaving it restores
            // the border, the arrow cursor and the remembered state.
            WindowStyle = fullscreen ? WindowStyle.None : WindowStyle.SingleBorderWindow;
            WindowState = fullscreen ? WindowState.Maximized : _restoreWindowState;
            Cursor = fullscreen ? Cursors.None : Cursors.Arrow;
        }

        private void ApplyWindowVisible(bool visible)
        {
            if (!_lorActivation.SupportsVideo)
            {
                visible = false;
            }
            // Re-forces the cache so it matches the window even when the capability check turned a
            // show into a hide.
            _isWindowVisible = visible;
            if (visible)
            {
                Show();
                return;
            }
            Hide();
        }

        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // On show, the window is reset to a bordered normal window before the stored placement
            // applies, and then the requested full screen is reapplied.
            if (IsVisible)
            {
                bool fullScreen = _isFullScreen;
                WindowStyle = WindowStyle.SingleBorderWindow;
                WindowState = WindowState.Normal;
                _windowPlace.Restore(this, "MediaPlayerWindow");
                ApplyFullScreen(fullScreen);
                return;
            }
            // On hide, full screen is dropped before storing, so the saved placement describes a
            // normal bordered window; _isFullScreen is left alone, so the next show goes full
            // screen again.
            WindowStyle = WindowStyle.SingleBorderWindow;
            WindowState = WindowState.Normal;
            _windowPlace.Store(this, "MediaPlayerWindow");
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // F11 and double-click both flip the requested flag.
            if (e.Key == Key.F11)
            {
                SetFullScreen(!_isFullScreen);
            }
        }

        private void Window_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            SetFullScreen(!_isFullScreen);
        }

        private void SyncTimer_Tick(object sender, EventArgs e)
        {
            // Ticks run on the UI thread, so the position is read directly; a null path is sent as
            // empty and a missing length as zero.
            SyncMediaPlayer?.Invoke(this, new MediaSyncEventArgs(MediaFilepath ?? string.Empty)
            {
                Length = Length ?? TimeSpan.Zero,
                IsMediaOpened = IsMediaOpened,
                MediaState = MediaState,
                PlayerTime = mediaElement.Position
            });
        }

        private void MediaElement_MediaOpened(object sender, RoutedEventArgs e)
        {
            string duration = mediaElement.NaturalDuration.ToString();
            _logger.LogInformation($"{nameof(MediaElement_MediaOpened)}: {mediaElement.Source} length: {duration}");
            IsMediaOpened = true;
            // When NaturalDuration holds no TimeSpan, Length stays null and is reported as zero.
            if (mediaElement.NaturalDuration.HasTimeSpan)
            {
                Length = mediaElement.NaturalDuration.TimeSpan;
            }
            MediaOpened?.Invoke(this, new MediaOpenedEventArgs(MediaFilepath ?? string.Empty)
            {
                Length = Length ?? TimeSpan.Zero,
                IsMediaOpened = IsMediaOpened,
                MediaState = MediaState,
                PlayerTime = mediaElement.Position
            });
        }

        private void MediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            _logger.LogInformation($"{nameof(MediaElement_MediaEnded)}: {mediaElement.Source}");
            // Moving to Stopped disables the sync timer before listeners hear of the end.
            MediaState = LorMediaState.Stopped;
            MediaEnded?.Invoke(this, new MediaEndedEventArgs(MediaFilepath ?? string.Empty)
            {
                Length = Length ?? TimeSpan.Zero,
                IsMediaOpened = IsMediaOpened,
                MediaState = MediaState,
                PlayerTime = mediaElement.Position
            });
        }

        private void MediaElement_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            _logger.LogWarning($"{nameof(MediaElement_MediaFailed)}: {mediaElement.Source} error: {e.ErrorException}");
            MediaState = LorMediaState.Stopped;
            // The snapshot outlives the window, which Close then shuts, and closing stores its
            // placement through OnClosing.
            MediaError = new MediaFailedEventArgs(MediaFilepath ?? string.Empty, e.ErrorException)
            {
                Length = Length ?? TimeSpan.Zero,
                IsMediaOpened = IsMediaOpened,
                MediaState = MediaState,
                PlayerTime = mediaElement.Position,
                IsFullScreen = _isFullScreen,
                IsWindowVisible = IsWindowVisible,
                IsMuted = IsMuted,
                Volume = Volume
            };
            Close();
        }

        /// <summary>
        /// On the UI thread the action runs inline and any exception reaches the caller directly;
        /// otherwise it is queued at Normal priority and the task completes or faults when it runs.
        /// </summary>
        private Task RunOnUiAsync(Action action)
        {
            if (Dispatcher.CheckAccess())
            {
                action();
                return Task.CompletedTask;
            }
            return Dispatcher.InvokeAsync(action, DispatcherPriority.Normal).Task;
        }

        private Task<T> RunOnUiAsync<T>(Func<T> func)
        {
            if (Dispatcher.CheckAccess())
            {
                return Task.FromResult(func());
            }
            return Dispatcher.InvokeAsync(func, DispatcherPriority.Normal).Task;
        }

        /// <summary>
        /// Blocks the caller until the action has run on the dispatcher.
        /// </summary>
        private void RunOnUi(Action action)
        {
            if (Dispatcher.CheckAccess())
            {
                action();
                return;
            }
            Dispatcher.Invoke(action, DispatcherPriority.Normal);
        }

        private T RunOnUi<T>(Func<T> func)
        {
            if (Dispatcher.CheckAccess())
            {
                return func();
            }
            return Dispatcher.Invoke(func, DispatcherPriority.Normal);
        }
    }
}
