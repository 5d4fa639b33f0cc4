// Stand-in for ZenriVel.CommonControls' post-install step: makes the data folders once per
// installed version.
using Microsoft.Extensions.Logging;
using ZenriVel.DotNetShared;

namespace ZenriVel.CommonControls.PostInstall;

public static class Installation
{
    /// <summary>false when a step fails</summary>
    public static bool PerformCheck(bool force)
    {
        var installed = AssemblyConstants.InstalledVersion.ToString();
        if (!force && Global.Registry.GetValue("InstalledVersion") == installed)
            return true;
        try
        {
            Directory.CreateDirectory(Global.Path.Shows);
            Directory.CreateDirectory(Global.Path.Logs);
            Global.Registry.SetValue("InstalledVersion", installed);
            return true;
        }
        catch (Exception ex)
        {
            Global.LogFactory.CreateLogger(nameof(Installation)).LogError(ex, "Post-install check failed");
            return false;
        }
    }
}

public static class PostInstall
{
    public static string AppVersionPublic => AssemblyConstants.Version;
}
