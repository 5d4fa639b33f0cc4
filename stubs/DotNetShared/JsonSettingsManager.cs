// Stand-in for ZenriVel.DotNetShared's JsonSettingsManager: a settings object kept as a JSON file
// in the data folder.
using System.Text.Json;

namespace ZenriVel.DotNetShared;

/// <summary>reads T from its JSON file, or takes T's defaults when there is none</summary>
public class JsonSettingsManager<T> where T : new()
{
    private readonly string _file = Path.Combine(Global.Path.Root, typeof(T).Name + ".json");

    public JsonSettingsManager()
    {
        Settings = File.Exists(_file) ? JsonSerializer.Deserialize<T>(File.ReadAllText(_file)) ?? new T() : new T();
    }

    public T Settings { get; }

    /// <summary>writes the settings to the file</summary>
    public void Save()
    {
        FileUtils.CreateDirectoryForFile(_file);
        File.WriteAllText(_file, JsonSerializer.Serialize(Settings, new JsonSerializerOptions { WriteIndented = true }));
    }
}
