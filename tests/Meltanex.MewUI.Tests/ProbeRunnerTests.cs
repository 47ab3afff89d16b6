/*
 * Tests the ProbeControl pause, resume and stop gate, and ProbeRunner.RunManyAsync, which feeds
 * each name to a check delegate under a worker limit and hands every result to a callback. The
 * tests use delays and counters to observe blocking and concurrency from outside.
 */
using System.Collections.Concurrent;
using Meltanex.MewUI.Checking;
using Xunit;

namespace Meltanex.MewUI.Tests;

public class ProbeRunnerTests
{
    private static readonly string[] Names = ["a", "b", "c", "d", "e", "f"];

    /// <summary>
    /// Fake check: it runs an optional side effect, waits 30 ms with the runner's token, and
    /// reports the name as free.
    /// </summary>
    private static Func<string, CancellationToken, Task<CheckResult>> Check(Action? during = null) => async (name, ct) =>
    {
        during?.Invoke();
        await Task.Delay(30, ct);
        return new CheckResult { Name = name, Status = "free" };
    };

    [Fact]
    public async Task ProbeControl_holds_a_waiter_while_paused_and_Stop_releases_it_with_false()
    {
        var control = new ProbeControl();
        Assert.True(control.WaitIfPaused());

        control.Pause();
        var waiter = Task.Run(control.WaitIfPaused);
        // The delay gives the waiter time to block. It only shows the waiter is still pending
        // after 150 ms.
        await Task.Delay(150);
        Assert.False(waiter.IsCompleted);
        control.Resume();
        Assert.True(await waiter);

        control.Pause();
        waiter = Task.Run(control.WaitIfPaused);
        // Stop releases a paused waiter with false, telling the caller to give up instead of
        // continuing.
        control.Stop();
        Assert.False(await waiter);
    }

    [Fact]
    public async Task Runner_never_runs_more_checks_than_workers()
    {
        int live = 0, peak = 0;
        var results = new ConcurrentBag<CheckResult>();
        await ProbeRunner.RunManyAsync(Names, 2, 0, new ProbeControl(), async (name, ct) =>
        {
            int now = Interlocked.Increment(ref live);
            // The lock makes the read-compare-write of peak atomic across concurrent checks. With
            // six names and two workers, a peak of 2 shows the limit is reached but never
            // exceeded.
            lock (results) peak = Math.Max(peak, now);
            var r = await Check()(name, ct);
            Interlocked.Decrement(ref live);
            return r;
        }, results.Add);

        Assert.Equal(6, results.Count);
        Assert.Equal(2, peak);
    }

    [Fact]
    public async Task Runner_waits_while_paused_and_queues_nothing_once_stopped()
    {
        var control = new ProbeControl();
        var results = new ConcurrentBag<CheckResult>();
        control.Pause();
        // Task.Run keeps the paused runner from blocking the test thread while it asserts that no
        // result arrives.
        var run = Task.Run(() => ProbeRunner.RunManyAsync(Names, 3, 0, control, Check(), results.Add));
        await Task.Delay(200);
        Assert.Empty(results);
        control.Resume();
        await run;
        Assert.Equal(6, results.Count);

        var stopped = new ProbeControl();
        var late = new ConcurrentBag<CheckResult>();
        // With one worker and a check that calls Stop during the first item, only that item's
        // result arrives.
        await ProbeRunner.RunManyAsync(Names, 1, 0, stopped, Check(stopped.Stop), late.Add);
        Assert.Single(late);
    }
}
