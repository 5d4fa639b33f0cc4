// Stand-in for ZenriVel.Sequence.MotionEffects' constants.
namespace ZenriVel.Sequence.MotionEffects;

public static class EffectConstants
{
    /// <summary>the period of the timer that drives the show player</summary>
    public const int TimerMilliseconds = 50;
}
