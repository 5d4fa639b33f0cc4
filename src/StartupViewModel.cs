using ZenriVel.CommonControls;
using ZenriVel.DotNetShared;
using ZenriVel.UI;
using ZenriVel.UI.Services.App;

namespace ZenriVel.Tray
{
    /// <summary>The view model shown while the program starts</summary>
    public class StartupViewModel : ViewModelBase
    {
        /// <summary>makes the bootstrap controller, starts the timer and, unless it is disabled, the player</summary>
        public async Task<BootstrapController> BootstrapAsync(IAppService appService,
                                                              JsonSettingsManager<TraySettings> traySettings,
                                                              ILorMediaPlayer mediaMgr,
                                                              MultimediaTimer timer,
                                                              CancellationToken cancelToken)
        {
            var controller = await Task.Run(() => new BootstrapController(appService, traySettings, mediaMgr, timer), cancelToken);
            cancelToken.ThrowIfCancellationRequested();

            timer.Start();
            if (!traySettings.Settings.PlayerDisabled)
                controller.Player.Start();

            return controller;
        }
    }
}
