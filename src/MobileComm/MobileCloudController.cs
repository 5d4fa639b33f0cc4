/*
 * Wraps a CloudConnection, raising CloudStatusChanged around each connect and disconnect, and
 * turns the saved AllowMobileAccess setting on and off. The toggle saves the setting before it
 * connects or disconnects, so the new choice is already on disk if that call fails.
 */
using ZenriVel.DotNetShared;
using ZenriVel.MobileCloud;

namespace ZenriVel.Tray.MobileComm
{
    /// <summary>Opens and closes the mobile cloud connection and reports its status</summary>
    public class MobileCloudController(JsonSettingsManager<TraySettings> traySettings, CloudConnection connection)
    {
        public event EventHandler<CloudStatus>? CloudStatusChanged;

        public async Task ConnectToCloudAsync()
        {
            CloudStatusChanged?.Invoke(this, CloudStatus.Connecting);
            // If ConnectAsync throws, listeners have seen Connecting but never see Connected.
            await connection.ConnectAsync();
            CloudStatusChanged?.Invoke(this, CloudStatus.Connected);
        }

        public async Task DisconnectFromCloudAsync()
        {
            await connection.DisconnectAsync();
            CloudStatusChanged?.Invoke(this, CloudStatus.Disconnected);
        }

        /// <summary>flips and saves AllowMobileAccess, then connects or disconnects</summary>
        public Task ToggleCloudConnectionEnabledAsync()
        {
            var settings = traySettings.Settings;
            settings.AllowMobileAccess = !settings.AllowMobileAccess;
            traySettings.Save();
            // The flipped value picks the call: false becoming true connects, and true becoming
            // false disconnects.
            return settings.AllowMobileAccess ? ConnectToCloudAsync() : DisconnectFromCloudAsync();
        }
    }
}
