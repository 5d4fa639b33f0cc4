// Stand-in for ZenriVel.DotNetShared's player contracts: activation, media player, shell command.
namespace ZenriVel.DotNetShared;

/// <summary>what the licence allows for video</summary>
public interface ILORActivation
{
    bool SupportsVideo { get; }

    bool SupportsFullScreenVideo { get; }
}

/// <summary>the media player that the show player plays through</summary>
public interface ILorMediaPlayer
{
    event EventHandler<MediaFailedEventArgs>? MediaFailed;

    event EventHandler<MediaEndedEventArgs>? MediaEnded;

    bool IsWindowVisible { get; set; }

    void OpenMediaFile(string mediaFilepath);

    Task<MediaPlayResult> PlayAsync(MediaPlayArgs args);

    Task StopAsync();
}

public enum LorMediaState
{
    Stopped = 0,
    Paused,
    Playing
}

public class MediaPlayArgs
{
    public TimeSpan? StartTime { get; init; }

    public double? SpeedRatio { get; init; }
}

/// <summary>a play attempt's outcome: no message and no exception when it played</summary>
public record MediaPlayResult(string? ErrorMessage, Exception? Error);

public class MediaSyncEventArgs(string mediaFilepath) : EventArgs
{
    public string MediaFilepath { get; } = mediaFilepath;

    public TimeSpan Length { get; init; }

    public bool IsMediaOpened { get; init; }

    public LorMediaState MediaState { get; init; }

    public TimeSpan PlayerTime { get; init; }
}

public class MediaOpenedEventArgs(string mediaFilepath) : MediaSyncEventArgs(mediaFilepath);

public class MediaEndedEventArgs(string mediaFilepath) : MediaSyncEventArgs(mediaFilepath);

public class MediaFailedEventArgs(string mediaFilepath, Exception errorException) : MediaSyncEventArgs(mediaFilepath)
{
    public Exception ErrorException { get; } = errorException;

    public bool IsFullScreen { get; init; }

    public bool IsWindowVisible { get; init; }

    public bool IsMuted { get; init; }

    public int Volume { get; init; }
}

/// <summary>a program to start, with its arguments</summary>
public interface IShellCommandInfo
{
    string FileName { get; }

    string Arguments { get; }
}
