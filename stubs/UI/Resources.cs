// Stand-in for ZenriVel.UI's string resources.
namespace ZenriVel.UI.Properties;

public static class Resources
{
    public const string StartingMainWindowTitle = "ValsaTo - starting...";

    /// <summary>{0}: the version, {1}: the feature level</summary>
    public const string MainWindowTitleFormat = "ValsaTo {0} - {1}";

    public const string CloudNotRegistered = "The mobile cloud needs a registered licence. It is not available in demo mode.";

    /// <summary>{0}: the error</summary>
    public const string ErrorStartupFormat = "The program could not start: {0}";
}
