namespace ZenriVel.Tray.MobileComm
{
    /// <summary>the state of the mobile cloud connection</summary>
    public enum CloudStatus
    {
        Disconnected = 0,
        Connecting,
        Connected
    }
}
