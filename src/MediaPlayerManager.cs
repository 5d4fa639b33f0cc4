/*
 * Wraps one MediaPlayerWindow built on the dispatcher thread and passes its events and player
 * calls through the ILorMediaPlayer interface. When that window closes, the Closed handler unhooks
 * it, builds a replacement that keeps the remembered volume and mute settings, and resubmits any
 * file still being opened. A ManualResetEventSlim makes player calls wait while the replacement is
 * built. One specific COM error leaves the manager with no window instead, after which calls
 * return a stored failure or finish at once. ProgramClose marks shutdown so the last close does
 * not recreate the window.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Threading;

using Microsoft.Extensions.Logging;

using ZenriVel.DotNetShared;

namespace ZenriVel.Tray;

public class MediaPlayerManager : ILorMediaPlayer, IDisposable
{
   private readonly ILogger logger;

   private int volume;
   private bool isMuted;

   private MediaPlayerWindow? window;

   private readonly Dispatcher dispatcher;

   /// <summary>
   /// Starts signaled so calls run freely; it is reset only while a replacement window is being
   /// built.
   /// </summary>
   private readonly ManualResetEventSlim mre = new(true);
   private bool isProgramClosing;
   private readonly ILORActivation activation;

   private string? mediaFileToOpen = null;

   /// <summary>
   /// Returned by Play and PlayAsync when there is no window; replaced with the real error message
   /// when the window is dropped on the COM error.
   /// </summary>
   MediaPlayResult mediaPlayFailed = new(null, new Exception());
   public MediaPlayerManager(Dispatcher dispatcher, ILORActivation activation)
   {
      logger = Global.LogFactory.CreateLogger<MediaPlayerManager>();
      this.dispatcher = dispatcher;
      this.activation = activation;
      window = CreateMediaPlayerWindow();
   }

   public event EventHandler<MediaSyncEventArgs>? SyncMediaPlayer;
   public event EventHandler<MediaFailedEventArgs>? MediaFailed;
   public event EventHandler<MediaOpenedEventArgs>? MediaOpened;
   public event EventHandler<MediaEndedEventArgs>? MediaEnded;

   public bool IsMediaPlayerPresent => window is not null;

   /// <summary>
   /// The flag is set before closing so the Closed handler sees shutdown and skips recreating the
   /// window; repeat calls do nothing.
   /// </summary>
   public void ProgramClose()
   {
      if (isProgramClosing)
         return;

      isProgramClosing = true;

      window?.StopSync();
      window?.Close();
   }

   private MediaPlayerWindow? CreateMediaPlayerWindow()
   {
      // WPF windows must be created on their dispatcher thread, so other threads re-enter this
      // method through a blocking Invoke.
      if (!dispatcher.CheckAccess())
      {
         return dispatcher.Invoke(CreateMediaPlayerWindow);
      }

      App app = (App)Application.Current;

      // volume and isMuted hold the last values set through the properties, so a replacement
      // window starts with them.
      var newWindow = new MediaPlayerWindow(activation, app.WindowPlace)
      {
         Volume = volume,
         IsMuted = isMuted
      };

      newWindow.Closed += LorMediaPlayerWindow_Closed;
      newWindow.SyncMediaPlayer += LorMediaPlayerWindow_SyncMediaPlayer;
      newWindow.MediaEnded += LorMediaPlayerWindow_MediaEnded;
      newWindow.MediaOpened += LorMediaPlayerWindow_MediaOpened;

      return newWindow;
   }

   private void LorMediaPlayerWindow_MediaOpened(object? sender, MediaOpenedEventArgs e) => MediaOpened?.Invoke(sender, e);

   private void LorMediaPlayerWindow_MediaEnded(object? sender, MediaEndedEventArgs e) => MediaEnded?.Invoke(sender, e);

   private void LorMediaPlayerWindow_SyncMediaPlayer(object? sender, MediaSyncEventArgs e) => SyncMediaPlayer?.Invoke(sender, e);

   private void LorMediaPlayerWindow_Closed(object? sender, EventArgs e)
   {
      // The pattern variable hides the field; this.window below means the field, window means the
      // closing one.
      if (sender is not MediaPlayerWindow window)
         return;

      MediaFailedEventArgs? lastError = window.MediaError;

      string? currentMediaFile = mediaFileToOpen;

      window.Closed -= LorMediaPlayerWindow_Closed;
      window.SyncMediaPlayer -= LorMediaPlayerWindow_SyncMediaPlayer;
      window.MediaEnded -= LorMediaPlayerWindow_MediaEnded;
      window.MediaOpened -= LorMediaPlayerWindow_MediaOpened;

      if (lastError is not null)
      {
         // Only this COM error code in the base exception stops recreation: the field becomes
         // null, so IsMediaPlayerPresent is false and later calls return the stored failure or
         // finish at once.
         if (lastError.ErrorException.GetBaseException() is COMException cex
            && cex.ErrorCode == unchecked((int)0x88980507))
         {
            this.window = null;
            string errorMessage = lastError.ErrorException.Message;
            mediaPlayFailed = new MediaPlayResult(errorMessage, new InvalidOperationException(errorMessage));
            MediaFailed?.Invoke(this, lastError);

            return;
         }
      }

      // Closes of a window already replaced, or closes during shutdown, only unhook handlers.
      if (window == this.window && !isProgramClosing)
      {
         logger.LogInformation("MediaPlayer- Closing current MediaPlayerWindow");
         mre.Reset();  // close and create new one

         this.window = CreateMediaPlayerWindow();

         // Visibility and full-screen state are taken from the failed window's error args so the
         // new window looks the same before the failure is raised.
         if (lastError is not null)
         {
            this.window!.IsWindowVisible = lastError.IsWindowVisible;

            this.window.SetFullScreen(lastError.IsFullScreen);

            MediaFailed?.Invoke(this, lastError);

         }

         mre.Set();
         logger.LogInformation("MediaPlayer- new media player created.");

         if (currentMediaFile is not null)
         {
            logger.LogInformation("MediaPlayer- Resubmitting last file to open -{mediafile}", currentMediaFile);

            // Runs after mre.Set, so the Wait inside OpenMediaFile does not block here.
            OpenMediaFile(currentMediaFile);
         }

      }
   }

   public bool IsWindowVisible
   {
      get => window is not null && window.IsWindowVisible;
      set
      {
         if (window is not null)
            window.IsWindowVisible = value;
      }
   }

   public TimeSpan PlayerTime => window?.PlayerTime ?? TimeSpan.Zero;

   /// <summary>
   /// With no window this gives zero, not null.
   /// </summary>
   public TimeSpan? Length => window?.Length ?? TimeSpan.Zero;

   public string? MediaFilepath => window?.MediaFilepath;

   public bool HasMediaFile => window is not null && window.HasMediaFile;

   public bool IsMediaOpened => window is not null && window.IsMediaOpened;

   public LorMediaState MediaState => window?.MediaState ?? default;

   public bool IsMuted
   {
      get => window is not null && window.IsMuted;
      set
      {
         // The remembered field changes only while a window exists; without one the getter reports
         // false.
         if (window is not null)
            isMuted = window.IsMuted = value;
      }

   }

   public int Volume
   {
      get => window?.Volume ?? 0;
      set
      {
         if (window is not null)
            volume = window.Volume = value;
      }
   }

   public void SetFullScreen(bool fullscreen)
   {
      window?.SetFullScreen(fullscreen);
   }

   public void OpenMediaFile(string mediaFilepath)
   {
      if (window is null)
         return;
      // Blocks while a replacement window is being built.
      mre.Wait();

      // Remembered until the open task finishes, whether it succeeds or fails, so a close in
      // between can resubmit it. Once the window is replaced, its task leaves the field to the
      // open resubmitted to the new window.
      mediaFileToOpen = mediaFilepath;

      var openWindow = window;
      // The continuation clears the pending file only if its window is still current.
      openWindow?.OpenMediaFile(mediaFilepath).ContinueWith(a => { if (openWindow == window) mediaFileToOpen = null; });
   }

   public void CheckMediaFile()
   {
      window?.CheckMediaFile();
   }

   public Task<MediaPlayResult> PlayAsync(MediaPlayArgs args)
   {
      if (window is null)
         return Task.FromResult(mediaPlayFailed);

      // window is read again after the wait, so a window dropped in the meantime yields the
      // failure result.
      mre.Wait();
      return window?.PlayAsync(args) ?? Task.FromResult(mediaPlayFailed);
   }

   public MediaPlayResult Play(MediaPlayArgs args)
   {
      if (window is null)
         return mediaPlayFailed;

      mre.Wait();
      return window?.Play(args) ?? mediaPlayFailed;
   }

   public Task StopAsync()
   {
      if (window is null)
         return Task.CompletedTask;

      mre.Wait();
      return window?.StopAsync() ?? Task.CompletedTask;
   }

   public Task PauseAsync()
   {
      if (window is null)
         return Task.CompletedTask;

      mre.Wait();
      return window?.PauseAsync() ?? Task.CompletedTask;
   }

   public Task ResumeAsync()
   {
      if (window is null)
         return Task.CompletedTask;

      mre.Wait();
      return window?.ResumeAsync() ?? Task.CompletedTask;
   }

   /// <summary>
   /// Only the wait handle is disposed; the window is closed through ProgramClose.
   /// </summary>
   public void Dispose()
   {
      mre.Dispose();
   }
}
