using System.Collections.ObjectModel;
using ZenriVel.Player;
using ZenriVel.UI;
using ZenriVel.UI.Services.App;
using ZenriVel.UI.Services.Clipboard;
using ZenriVel.UI.Services.Windows;

namespace ZenriVel.Tray
{
    /// <summary>The main view: the show list and the licence information</summary>
    public class MainViewModel : ViewModelBase, IDisposable
    {
        public MainViewModel(BootstrapController bootstrapController,
                             IWindowService windowService,
                             IAppService appService,
                             IClipboardService clipboardService)
        {
            _BootstrapController = bootstrapController;
            ShowsPage = new ShowsPageViewModel(bootstrapController.Player);

            var activation = bootstrapController.RALLEREXActivation;
            LicenseInfo = !appService.ShowLicenseInfo ? ""
                        : activation.DemoMode ? "Demo mode"
                        : activation.FeatureLevelName;
        }

        public ShowsPageViewModel ShowsPage { get; }

        /// <summary>demo mode or the feature level; empty when the licence information is hidden</summary>
        public string LicenseInfo { get; }

        /// <summary>the number of shows still active</summary>
        public int ActiveShowCount => ShowsPage.ShowsViewContent.ShowList.Shows.Count(show => show.IsActive);

        public bool PlayerDisabled => _BootstrapController.TraySettings.Settings.PlayerDisabled;

        /// <summary>releases the listed shows</summary>
        public void Dispose()
        {
            ShowsPage.ShowsViewContent.ShowList.Shows.Clear();
        }

        private readonly BootstrapController _BootstrapController;
    }

    /// <summary>the shows page</summary>
    public class ShowsPageViewModel(ShowPlayer player) : ViewModelBase
    {
        public ShowsViewViewModel ShowsViewContent { get; } = new(player);
    }

    /// <summary>the shows page's content</summary>
    public class ShowsViewViewModel(ShowPlayer player) : ViewModelBase
    {
        public ShowListViewModel ShowList { get; } = new(player);
    }

    /// <summary>the list of shows, each with its name and whether it is active</summary>
    public class ShowListViewModel(ShowPlayer player) : ViewModelBase
    {
        public ObservableCollection<Show> Shows { get; } = [];

        /// <summary>loads the shows through the player</summary>
        public async Task InitAsync()
        {
            foreach (var show in await Task.Run(player.LoadShows))
                Shows.Add(show);
        }
    }
}
