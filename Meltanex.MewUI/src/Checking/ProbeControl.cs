namespace Meltanex.MewUI.Checking;

/// <summary>
/// 暂停 / 继续 / 停止：工作线程在每条任务前调用 WaitIfPaused。
/// </summary>
internal sealed class ProbeControl
{
    private readonly ManualResetEventSlim _running = new(true);
    private volatile bool _stopped;

    public void Pause() => _running.Reset();

    public void Resume() => _running.Set();

    /// <summary>Also releases a paused wait, so that waiting workers see the stop.</summary>
    public void Stop()
    {
        _stopped = true;
        _running.Set();
    }

    /// <summary>Blocks while paused; false once stopped.</summary>
    public bool WaitIfPaused()
    {
        _running.Wait();
        return !_stopped;
    }
}
