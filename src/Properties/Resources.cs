/*
 * Constant strings for the tray program's messages.
 */
namespace ZenriVel.Tray.Properties
{
    /// <summary>The tray program's strings</summary>
    public static class Resources
    {
        /// <summary>
        /// Ends in a colon and a space so the error text can be appended directly.
        /// </summary>
        public const string ErrorSendingAudio = "Error sending audio: ";

        public const string CloseApplication = "Close ValsaTo";

        public const string SomeShowsAreActive = "Some shows are still active. Close the program anyway?";
    }
}
