using Microsoft.Extensions.Logging;
using ZenriVel.UI;

namespace ZenriVel.Tray
{
    /// <summary>The view model shown while the program shuts down</summary>
    public class ShutdownViewModel(ILogger logger, BootstrapController bootstrapController) : ViewModelBase
    {
        /// <summary>stops the player and its media and disconnects the cloud</summary>
        public async Task CleanupBootstrapAsync()
        {
            logger.LogInformation("Stopping the player and disconnecting the cloud");
            await bootstrapController.Player.StopAsync();
            await bootstrapController.MobileCloudController.DisconnectFromCloudAsync();
        }
    }
}
