/*
 * Runs a check for each name with a cap on how many run at once, passing each result to a
 * callback; a pause control is checked before and inside each task, and a false answer stops
 * further work.
 */
namespace Meltanex.MewUI.Checking;

/// <summary>
/// 调度并行探测：最多 N 个并发，可选每个任务开始前延迟。
/// </summary>
internal static class ProbeRunner
{
    public static async Task RunManyAsync(
        IEnumerable<string> names,
        int workers,
        double delaySec,
        ProbeControl control,
        Func<string, CancellationToken, Task<CheckResult>> checkOne,
        Action<CheckResult> onResult,
        CancellationToken ct = default)
    {
        // Zero or negative worker counts become one, so names are still checked one at a time.
        using var gate = new SemaphoreSlim(Math.Max(1, workers));
        var tasks = new List<Task>();

        foreach (var name in names)
        {
            ct.ThrowIfCancellationRequested();
            if (!control.WaitIfPaused())
                break;
            // Holds back the next name until a slot frees, so no more than the cap are in flight.
            await gate.WaitAsync(ct).ConfigureAwait(false);
            tasks.Add(Task.Run(async () =>
            {
                try
                {
                    if (!control.WaitIfPaused())
                        return;
                    if (delaySec > 0)
                        await Task.Delay(TimeSpan.FromSeconds(delaySec), ct).ConfigureAwait(false);
                    if (!control.WaitIfPaused())
                        return;
                    var r = await checkOne(name, ct).ConfigureAwait(false);
                    onResult(r);
                }
                finally
                {
                    // Runs even when the delay or check throws, so later names still get a slot.
                    gate.Release();
                }
            }, ct));
        }

        await Task.WhenAll(tasks).ConfigureAwait(false);
    }
}
