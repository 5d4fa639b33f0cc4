// Stand-in for ZenriVel.UI's window base and theme service: every window takes the current theme's
// colours, and switching the theme recolours the open windows.
using System.Windows;
using System.Windows.Media;
using Microsoft.Extensions.Logging;
using ZenriVel.UI.Theme;

namespace ZenriVel.UI.Controls
{
    /// <summary>the base of every window of the program</summary>
    public class AppWindow : Window
    {
        public AppWindow()
        {
            ApplyTheme();
        }

        internal void ApplyTheme()
        {
            Background = ThemeService.Current.Background;
            Foreground = ThemeService.Current.Foreground;
        }
    }
}

namespace ZenriVel.UI.Theme
{
    public class ThemeService(ILogger logger)
    {
        private static readonly Dictionary<string, (Brush Background, Brush Foreground)> Themes =
            new(StringComparer.OrdinalIgnoreCase)
            {
                ["Light"] = (Brushes.White, Brushes.Black),
                ["Dark"] = (new SolidColorBrush(Color.FromRgb(0x20, 0x20, 0x20)), Brushes.WhiteSmoke)
            };

        internal static (Brush Background, Brush Foreground) Current { get; private set; } = Themes["Light"];

        /// <summary>switches to a known theme; an unknown name is logged and ignored</summary>
        public void SetCurrentTheme(string name)
        {
            if (!Themes.TryGetValue(name, out var theme))
            {
                logger.LogWarning("Unknown theme {Name}", name);
                return;
            }
            Current = theme;
            foreach (var window in Application.Current.Windows.OfType<Controls.AppWindow>())
                window.ApplyTheme();
        }
    }
}
