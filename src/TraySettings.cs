namespace ZenriVel.Tray
{
    /// <summary>The tray program's settings, kept in its JSON settings file</summary>
    public class TraySettings
    {
        /// <summary>the theme set at start; empty keeps the default theme</summary>
        public string? ThemeName { get; set; }

        /// <summary>whether the program connects to the mobile cloud</summary>
        public bool AllowMobileAccess { get; set; }

        /// <summary>when set, the show player is not started</summary>
        public bool PlayerDisabled { get; set; }
    }
}
