// Stand-in for the RestoreWindowPlace package (no registry serves it): window places kept in a
// JSON file under a key.
using System.Text.Json;
using System.Windows;

namespace RestoreWindowPlace;

public class WindowPlace
{
    private readonly string _path;
    private readonly Dictionary<string, Place> _places;

    public WindowPlace(string path)
    {
        _path = path;
        _places = File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, Place>>(File.ReadAllText(path)) ?? new() : new();
    }

    /// <summary>restores the window now, under its type's name, and stores it when it closes</summary>
    public void Register(Window window)
    {
        var key = window.GetType().Name;
        Restore(window, key);
        window.Closing += (_, _) => Store(window, key);
    }

    public void Restore(Window window, string key)
    {
        if (!_places.TryGetValue(key, out var place))
            return;
        window.WindowStartupLocation = WindowStartupLocation.Manual;
        window.Left = place.Left;
        window.Top = place.Top;
        window.Width = place.Width;
        window.Height = place.Height;
        window.WindowState = place.Maximized ? WindowState.Maximized : WindowState.Normal;
    }

    public void Store(Window window, string key)
    {
        var bounds = window.RestoreBounds;
        if (!bounds.IsEmpty)
            _places[key] = new Place(bounds.Left, bounds.Top, bounds.Width, bounds.Height, window.WindowState == WindowState.Maximized);
    }

    /// <summary>writes the places to the file</summary>
    public void Save()
    {
        File.WriteAllText(_path, JsonSerializer.Serialize(_places));
    }

    private record Place(double Left, double Top, double Width, double Height, bool Maximized);
}
