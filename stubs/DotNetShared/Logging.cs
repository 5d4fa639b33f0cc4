// Stand-in for ZenriVel.DotNetShared's error reporting. The maker's error-report server is not
// rebuilt: LogTransmit writes the kept errors to a report file in the logs folder instead.
using Microsoft.Extensions.Logging;

namespace ZenriVel.DotNetShared;

/// <summary>logs errors and keeps them for the next report</summary>
public class LogUtils
{
    public static LogUtils Instance { get; } = new();

    private readonly List<string> _errors = new();

    public int ErrorCount
    {
        get { lock (_errors) return _errors.Count; }
    }

    public void SendErrorToLOR(ILogger logger, Exception exception, string message)
    {
        logger.LogError(exception, message);
        lock (_errors)
            _errors.Add($"{DateTime.Now:O} {message}: {exception}");
    }

    /// <summary>gets and clears the kept errors</summary>
    internal List<string> TakeErrors()
    {
        lock (_errors)
        {
            var errors = _errors.ToList();
            _errors.Clear();
            return errors;
        }
    }
}

public static class LogTransmit
{
    /// <summary>writes the kept errors to a report file in the logs folder and clears them</summary>
    public static async Task SendInternalErrors(ILoggerFactory logFactory)
    {
        var errors = LogUtils.Instance.TakeErrors();
        var file = Path.Combine(Global.Path.Logs, $"ErrorReport-{DateTime.Now:yyyyMMdd-HHmmss}.txt");
        FileUtils.CreateDirectoryForFile(file);
        await File.AppendAllLinesAsync(file, errors);
        logFactory.CreateLogger(nameof(LogTransmit)).LogInformation("{Count} internal errors written to {File}", errors.Count, file);
    }
}
