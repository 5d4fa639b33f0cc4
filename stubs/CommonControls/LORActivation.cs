// Stand-in for ZenriVel.CommonControls' licence activation. It always refuses: the program runs in
// demo mode, with no video, and no key, setting or date changes that.
using ZenriVel.DotNetShared;

namespace ZenriVel.CommonControls.WinActivation;

public class LORActivation : ILORActivation
{
    public static LORActivation Instance { get; } = new();

    public bool DemoMode => true;

    public string FeatureLevelName => "Demo";

    public bool SupportsVideo => false;

    public bool SupportsFullScreenVideo => false;

#pragma warning disable CS0067 // a refused licence never changes, so this is never raised
    public event EventHandler? ActivationUpdate;
#pragma warning restore CS0067

    /// <summary>a message during the beta period of a beta build, shown once per version; else null</summary>
    public string? GetBetaMessage()
    {
        if (!AssemblyConstants.IsBeta || DateTime.Today < AssemblyConstants.BetaStartDate
            || DateTime.Today > AssemblyConstants.BetaEndDate
            || Global.Registry.GetValue("BetaMessageShown") == AssemblyConstants.Version)
            return null;
        Global.Registry.SetValue("BetaMessageShown", AssemblyConstants.Version);
        return $"This beta version runs from {AssemblyConstants.BetaStartDate:d} to {AssemblyConstants.BetaEndDate:d}.";
    }
}
