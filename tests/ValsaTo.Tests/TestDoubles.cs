using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using ZenriVel.DotNetShared;
using ZenriVel.Tray;
using ZenriVel.UI.Services.App;
using ZenriVel.UI.Services.Clipboard;
using ZenriVel.UI.Services.Windows;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ValsaTo.Tests;

/// <summary>each test's own data folder, context and WPF-free doubles of the services</summary>
public abstract class TrayTestBase : IDisposable
{
    private readonly string _dataHome = Path.Combine(Path.GetTempPath(), "ValsaTo.Tests-" + Guid.NewGuid());

    protected TrayTestBase()
    {
        Directory.CreateDirectory(_dataHome);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", _dataHome);
        Global.Init(new LORRegistry(), new LORPath(), LoggerFactory.Create(builder => builder.AddProvider(Log)));
        Directory.CreateDirectory(Global.Path.Shows);
    }

    protected LogCapture Log { get; } = new();
    protected FakeAppService App { get; } = new();
    protected FakeWindowService Windows { get; } = new();
    protected FakeMediaPlayer Media { get; } = new();

    protected string DataHome => _dataHome;

    protected AppShellViewModel NewShell() =>
        new(Log, App, Windows, new FakeClipboardService(), new JsonSettingsManager<TraySettings>(), Media);

    protected static void WriteShow(string name, params string[] lines) =>
        File.WriteAllLines(Path.Combine(Global.Path.Shows, name + ".txt"), lines);

    protected static void WaitFor(Func<bool> condition)
    {
        var until = DateTime.UtcNow.AddSeconds(10);
        while (!condition())
        {
            Assert.True(DateTime.UtcNow < until, "timed out");
            Thread.Sleep(20);
        }
    }

    public void Dispose()
    {
        Directory.Delete(_dataHome, true);
    }
}

public sealed class LogCapture : ILoggerProvider, ILogger
{
    public ConcurrentQueue<string> Lines { get; } = new();

    public ILogger CreateLogger(string categoryName) => this;

    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter) =>
        Lines.Enqueue($"{logLevel}: {formatter(state, exception)}");

    public bool IsEnabled(LogLevel logLevel) => true;

    public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

    public void Dispose()
    {
    }
}

public sealed class FakeAppService : IAppService
{
    public string VersionString => "1.2.3.4";

    public bool ShowLicenseInfo { get; set; } = true;

    public int HelpShown { get; private set; }

    public void ShowHelp() => HelpShown++;
}

public sealed class FakeWindowService : IWindowService
{
    public List<MessageBoxOptions> Shown { get; } = [];

    public MessageBoxResult ShowMessageBox(MessageBoxOptions options)
    {
        Shown.Add(options);
        return MessageBoxResult.OK;
    }

    public bool CanCloseMainWindow() => true;
}

public sealed class FakeClipboardService : IClipboardService;

/// <summary>plays nothing: records what it was asked to play; End() ends the media</summary>
public sealed class FakeMediaPlayer : ILorMediaPlayer
{
    private string _opened = "";

    public ConcurrentQueue<string> Played { get; } = new();

    public event EventHandler<MediaFailedEventArgs>? MediaFailed { add { } remove { } }

    public event EventHandler<MediaEndedEventArgs>? MediaEnded;

    public bool IsWindowVisible { get; set; }

    public void OpenMediaFile(string mediaFilepath) => _opened = mediaFilepath;

    public Task<MediaPlayResult> PlayAsync(MediaPlayArgs args)
    {
        Played.Enqueue(_opened);
        return Task.FromResult(new MediaPlayResult(null, null));
    }

    public Task StopAsync() => Task.CompletedTask;

    public void End() => MediaEnded?.Invoke(this, new MediaEndedEventArgs(_opened));
}
