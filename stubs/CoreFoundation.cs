// Stand-in for the iOS CoreFoundation namespace: the main dispatch queue. There is no run loop,
// so work posted from another thread runs at once on the calling thread, which counts as the
// main thread while it runs.
namespace CoreFoundation;

public sealed class DispatchQueue
{
    private static Thread? _mainThread;

    [ThreadStatic]
    private static bool _runningMainWork;

    public static DispatchQueue MainQueue { get; } = new();

    /// <summary>True on the thread the app was started on, and inside work posted to this queue.</summary>
    internal static bool IsMain => _runningMainWork || Thread.CurrentThread == _mainThread;

    /// <summary>Makes the calling thread the main thread; UIApplication.Main calls it.</summary>
    internal static void SetMainThread() => _mainThread = Thread.CurrentThread;

    public void DispatchAsync(Action action)
    {
        if (IsMain)
        {
            action();
            return;
        }

        _runningMainWork = true;
        try
        {
            action();
        }
        finally
        {
            _runningMainWork = false;
        }
    }
}
