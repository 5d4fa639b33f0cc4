// Stand-in for the show player engine, which drives lighting controllers. This one drives no
// hardware: it loads the show files, a text file a show and a line an item, and on the timer's
// ticks plays each active show's items in turn: media files through the media player, and lines
// "run <program> [arguments]" as shell commands raised through PlayerEvents.
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.Logging;
using ZenriVel.CommonControls;
using ZenriVel.DotNetShared;

namespace ZenriVel.Player;

public class ShowPlayer
{
    private readonly ILorMediaPlayer _mediaPlayer;
    private readonly MultimediaTimer _timer;
    private readonly object _lock = new();
    private List<Show> _shows = [];
    private Show? _mediaShow;

    public ShowPlayer(ILorMediaPlayer mediaPlayer, MultimediaTimer timer)
    {
        _mediaPlayer = mediaPlayer;
        _timer = timer;
        _mediaPlayer.MediaEnded += (_, _) => MediaDone();
        _mediaPlayer.MediaFailed += (_, _) => MediaDone();
    }

    public PlayerEvents Events { get; } = new();

    public PlayerLog Log { get; } = new();

    /// <summary>loads the shows in the shows folder, each one active</summary>
    public IReadOnlyList<Show> LoadShows()
    {
        var folder = Global.Path.Shows;
        var shows = Directory.Exists(folder)
            ? Directory.GetFiles(folder, "*.txt").Order().Select(file => new Show(file)).ToList()
            : [];
        lock (_lock)
            _shows = shows;
        return shows;
    }

    public void Start() => _timer.Tick += OnTick;

    /// <summary>stops playing and stops the media</summary>
    public Task StopAsync()
    {
        _timer.Tick -= OnTick;
        MediaDone();
        return _mediaPlayer.StopAsync();
    }

    private void MediaDone()
    {
        lock (_lock)
            _mediaShow = null;
    }

    /// <summary>starts the next item of each active show that is not waiting for its media</summary>
    private void OnTick(object? sender, EventArgs e)
    {
        var due = new List<string>();
        lock (_lock)
        {
            foreach (var show in _shows.Where(show => show.IsActive && show != _mediaShow))
            {
                if (show.Next == show.Items.Count)
                {
                    show.IsActive = false;
                    continue;
                }
                var item = show.Items[show.Next];
                // one media player: a media item waits until another show's media is done
                if (!IsShellCommand(item))
                {
                    if (_mediaShow is not null)
                        continue;
                    _mediaShow = show;
                }
                show.Next++;
                due.Add(item);
            }
        }
        foreach (var item in due)
            _ = RunItemAsync(item);
    }

    private static bool IsShellCommand(string item) => item.StartsWith("run ", StringComparison.OrdinalIgnoreCase);

    private async Task RunItemAsync(string item)
    {
        try
        {
            if (IsShellCommand(item))
            {
                var command = item[4..].Trim().Split(' ', 2);
                Events.OnRunShellCommand(new ShellCommandInfo(command[0], command.ElementAtOrDefault(1) ?? ""));
                return;
            }
            var path = Path.GetFullPath(item, Global.Path.Shows);
            _mediaPlayer.OpenMediaFile(path);
            _mediaPlayer.IsWindowVisible = FrameGrabber.Instance.IsRegistered(Path.GetExtension(path));
            var result = await _mediaPlayer.PlayAsync(new MediaPlayArgs());
            if (result.ErrorMessage is not null)
            {
                Log.LogError(result.ErrorMessage, result.Error);
                MediaDone();
            }
        }
        catch (Exception ex)
        {
            Log.LogError($"Unable to play {item}: {ex.Message}", ex);
            if (!IsShellCommand(item))
                MediaDone();
        }
    }
}

/// <summary>a show: its name, its items and whether it is still playing</summary>
public partial class Show : ObservableObject
{
    internal Show(string file)
    {
        Name = Path.GetFileNameWithoutExtension(file);
        Items = File.ReadAllLines(file).Select(line => line.Trim()).Where(line => line.Length > 0).ToList();
    }

    public string Name { get; }

    internal List<string> Items { get; }

    /// <summary>the index of the next item to play</summary>
    internal int Next { get; set; }

    [ObservableProperty] private bool _isActive = true;
}

public class PlayerEvents
{
    public event EventHandler<IShellCommandInfo>? RunShellCommand;

    internal void OnRunShellCommand(IShellCommandInfo command) => RunShellCommand?.Invoke(this, command);
}

/// <summary>the player's error log, written to the program's log</summary>
public class PlayerLog
{
    private readonly ILogger _logger = Global.LogFactory.CreateLogger<PlayerLog>();

    public void LogError(string message, Exception? exception) => _logger.LogError(exception, "{Message}", message);
}

internal record ShellCommandInfo(string FileName, string Arguments) : IShellCommandInfo;
