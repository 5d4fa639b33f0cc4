// Stand-in for ZenriVel.CommonControls' multimedia timer: a periodic timer on the thread pool.
namespace ZenriVel.CommonControls;

public sealed class MultimediaTimer : IDisposable
{
    private readonly int _milliseconds;
    private readonly Timer _timer;

    public MultimediaTimer(int milliseconds)
    {
        _milliseconds = milliseconds;
        _timer = new Timer(_ => Tick?.Invoke(this, EventArgs.Empty));
    }

    /// <summary>raised each period, on a thread-pool thread</summary>
    public event EventHandler? Tick;

    public void Start() => _timer.Change(_milliseconds, _milliseconds);

    public void Stop() => _timer.Change(Timeout.Infinite, Timeout.Infinite);

    public void Dispose() => _timer.Dispose();
}
