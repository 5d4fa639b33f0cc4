// Stand-in for the maker's shared library ZenriVel.DotNetShared: the program's context (logging,
// registry, data folders) and small file and time helpers.
using System.Globalization;
using System.Text.Json;
using Microsoft.Extensions.Logging;

namespace ZenriVel.DotNetShared;

/// <summary>the program's context, set up once by Init</summary>
public static class Global
{
    public static ILoggerFactory LogFactory { get; private set; } = LoggerFactory.Create(_ => { });

    public static LORRegistry Registry { get; private set; } = null!;

    public static LORPath Path { get; private set; } = null!;

    public static GlobalSettings Settings { get; private set; } = null!;

    /// <summary>without a factory, the log goes to a dated file in the logs folder</summary>
    public static void Init(LORRegistry registry, LORPath path, ILoggerFactory? logFactory)
    {
        Registry = registry;
        Path = path;
        Settings = new GlobalSettings(registry);
        LogFactory = logFactory ?? LoggerFactory.Create(builder =>
            builder.AddFile(System.IO.Path.Combine(path.Logs, "ValsaTo-{Date}.log")));
    }
}

/// <summary>settings kept across runs in the registry</summary>
public class GlobalSettings(LORRegistry registry)
{
    public bool ForcePostInstallUpdate
    {
        get => registry.GetValue(nameof(ForcePostInstallUpdate)) == bool.TrueString;
        set => registry.SetValue(nameof(ForcePostInstallUpdate), value.ToString());
    }
}

/// <summary>the program's registry key: named values kept in a file in the data folder</summary>
public class LORRegistry
{
    private readonly string _file = System.IO.Path.Combine(new LORPath().Root, "Registry.json");
    private readonly Dictionary<string, string> _values;

    public LORRegistry()
    {
        _values = File.Exists(_file)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(_file)) ?? new()
            : new();
    }

    public string? GetValue(string name) => _values.GetValueOrDefault(name);

    public void SetValue(string name, string value)
    {
        _values[name] = value;
        FileUtils.CreateDirectoryForFile(_file);
        File.WriteAllText(_file, JsonSerializer.Serialize(_values));
    }
}

/// <summary>the program's data folders</summary>
public class LORPath
{
    public string Root { get; } = System.IO.Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ZenriVel", "ValsaTo");

    public string Shows => System.IO.Path.Combine(Root, "Shows");

    public string Logs => System.IO.Path.Combine(Root, "Logs");
}

public static class FileUtils
{
    public static void CreateDirectoryForFile(string path)
    {
        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(path))!);
    }
}

public static class TimeUtilities
{
    /// <summary>eg: "3.04:05:06" for 3 days, 4 hours, 5 minutes and 6 seconds</summary>
    public static string ToElapsedTimeString(TimeSpan time, CultureInfo culture)
    {
        return time.ToString(@"d\.hh\:mm\:ss", culture);
    }
}
