/*
 * Builds the show player and the mobile cloud controller once, from the settings, media player and
 * timer passed in. It hands them, with the activation singleton, to the view models. Construction
 * starts nothing: StartupViewModel starts the timer and player afterwards, and ShutdownViewModel
 * stops the player and disconnects the cloud.
 */
using ZenriVel.CommonControls;
using ZenriVel.CommonControls.WinActivation;
using ZenriVel.DotNetShared;
using ZenriVel.MobileCloud;
using ZenriVel.Player;
using ZenriVel.Tray.MobileComm;
using ZenriVel.UI.Services.App;

namespace ZenriVel.Tray
{
    /// <summary>
    /// Holds the parts of the running tray program: its settings, the activation, the show player
    /// and the mobile cloud controller.
    /// </summary>
    public class BootstrapController
    {
        public BootstrapController(IAppService appService,
                                   JsonSettingsManager<TraySettings> traySettings,
                                   ILorMediaPlayer mediaMgr,
                                   MultimediaTimer timer)
        {
            TraySettings = traySettings;
            Player = new ShowPlayer(mediaMgr, timer);
            // The cloud controller shares this settings manager, so the AllowMobileAccess value it
            // flips and saves is the same object that TraySettings exposes.
            MobileCloudController = new MobileCloudController(traySettings, new CloudConnection());
        }

        public JsonSettingsManager<TraySettings> TraySettings { get; }

        /// <summary>saves the tray settings</summary>
        public JsonSettingsManager<TraySettings> SettingsController => TraySettings;

        public LORActivation RALLEREXActivation => LORActivation.Instance;

        public MobileCloudController MobileCloudController { get; }

        public ShowPlayer Player { get; }

        public PlayerEvents PlayerEvents => Player.Events;

        public PlayerLog PlayerLog => Player.Log;
    }
}
