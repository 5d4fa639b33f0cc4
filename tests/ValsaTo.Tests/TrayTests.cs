using ZenriVel.DotNetShared;
using ZenriVel.MobileCloud;
using ZenriVel.Tray;
using ZenriVel.Tray.MobileComm;
using ZenriVel.UI.Properties;

namespace ValsaTo.Tests;

public class TrayTests : TrayTestBase
{
    [Fact]
    public async Task Startup_shows_the_main_view_with_title_licence_and_active_shows()
    {
        WriteShow("Alpha", "alpha.mp3");
        WriteShow("Beta", "beta.mp3");
        var shell = NewShell();

        await shell.StartupAsync(CancellationToken.None);

        var main = Assert.IsType<MainViewModel>(shell.ActiveViewModel);
        Assert.Equal(string.Format(Resources.MainWindowTitleFormat, "1.2.3.4", "Demo"), shell.WindowTitle);
        var shows = main.ShowsPage.ShowsViewContent.ShowList.Shows;
        Assert.Equal(["Alpha", "Beta"], shows.Select(show => show.Name));
        Assert.All(shows, show => Assert.True(show.IsActive));
        Assert.Equal(2, main.ActiveShowCount);
        Assert.Equal("Demo mode", main.LicenseInfo);

        App.ShowLicenseInfo = false;
        Assert.Equal("", new MainViewModel(shell.BootstrapController!, Windows, App, new FakeClipboardService()).LicenseInfo);
        await shell.ShutdownAsync();
    }

    [Fact]
    public async Task Startup_honours_cancellation()
    {
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => NewShell().StartupAsync(new CancellationToken(true)));
    }

    [Fact]
    public async Task Shows_play_their_media_in_turn_and_end_when_done()
    {
        WriteShow("Alpha", "alpha.mp3");
        WriteShow("Beta", "beta.mp3");
        var shell = NewShell();
        await shell.StartupAsync(CancellationToken.None);
        var main = shell.MainViewModel!;

        WaitFor(() => Media.Played.Count == 1);
        Thread.Sleep(200);
        Assert.Single(Media.Played); // one media player: Beta waits for Alpha's media
        Media.End();
        WaitFor(() => Media.Played.Count == 2);
        Media.End();
        WaitFor(() => main.ActiveShowCount == 0);

        Assert.Equal([Path.Combine(Global.Path.Shows, "alpha.mp3"), Path.Combine(Global.Path.Shows, "beta.mp3")], Media.Played);
        await shell.ShutdownAsync();
    }

    [Fact]
    public async Task Shell_commands_run_and_a_failing_one_reaches_the_player_log()
    {
        var marker = Path.Combine(DataHome, "ran");
        WriteShow("Commands", "run touch " + marker, "run /no/such/program");
        var shell = NewShell();

        await shell.StartupAsync(CancellationToken.None);

        WaitFor(() => File.Exists(marker));
        WaitFor(() => Log.Lines.Any(line => line.StartsWith("Error: Unable to run /no/such/program")));
        await shell.ShutdownAsync();
    }

    [Fact]
    public void Help_command_opens_the_help()
    {
        NewShell().OpenHelpCmd.Execute(null);
        Assert.Equal(1, App.HelpShown);
    }

    [Fact]
    public async Task Cloud_toggle_in_demo_mode_tells_the_user_and_changes_nothing()
    {
        var shell = NewShell();
        await shell.StartupAsync(CancellationToken.None);

        await shell.ToggleCloudEnabled.ExecuteAsync(null);

        Assert.Equal(Resources.CloudNotRegistered, Assert.Single(Windows.Shown).Message);
        Assert.False(shell.BootstrapController!.TraySettings.Settings.AllowMobileAccess);
        Assert.Equal(CloudStatus.Disconnected, shell.CloudStatus);
        await shell.ShutdownAsync();
    }

    [Fact]
    public async Task Cloud_controller_toggle_saves_the_setting_and_connects_or_disconnects()
    {
        var settings = new JsonSettingsManager<TraySettings>();
        var connection = new CloudConnection();
        var controller = new MobileCloudController(settings, connection);
        var statuses = new List<CloudStatus>();
        controller.CloudStatusChanged += (_, status) => statuses.Add(status);

        await controller.ToggleCloudConnectionEnabledAsync();
        Assert.True(new JsonSettingsManager<TraySettings>().Settings.AllowMobileAccess);
        Assert.True(connection.IsConnected);

        await controller.ToggleCloudConnectionEnabledAsync();
        Assert.False(new JsonSettingsManager<TraySettings>().Settings.AllowMobileAccess);
        Assert.False(connection.IsConnected);
        Assert.Equal([CloudStatus.Connecting, CloudStatus.Connected, CloudStatus.Disconnected], statuses);
    }

    [Fact]
    public async Task Shutdown_saves_the_settings_shows_the_shutdown_view_and_reports_errors()
    {
        var shell = NewShell();
        await shell.StartupAsync(CancellationToken.None);
        shell.BootstrapController!.TraySettings.Settings.ThemeName = "Dark";
        LogUtils.Instance.SendErrorToLOR(Log, new InvalidOperationException("boom"), "test error");

        await shell.ShutdownAsync();

        Assert.Equal("Dark", new JsonSettingsManager<TraySettings>().Settings.ThemeName);
        Assert.IsType<ShutdownViewModel>(shell.ActiveViewModel);
        Assert.Equal(0, LogUtils.Instance.ErrorCount);
        Assert.Contains("boom", File.ReadAllText(Assert.Single(Directory.GetFiles(Global.Path.Logs, "ErrorReport-*"))));
    }

    [Fact]
    public async Task Disabled_player_plays_nothing_and_leaves_the_shows_active()
    {
        var marker = Path.Combine(DataHome, "ran");
        WriteShow("Commands", "run touch " + marker);
        var settings = new JsonSettingsManager<TraySettings>();
        settings.Settings.PlayerDisabled = true;
        settings.Save();
        var shell = NewShell();

        await shell.StartupAsync(CancellationToken.None);
        Thread.Sleep(300);

        Assert.False(File.Exists(marker));
        Assert.True(shell.MainViewModel!.PlayerDisabled);
        Assert.Equal(1, shell.MainViewModel.ActiveShowCount);
        await shell.ShutdownAsync();
    }
}
