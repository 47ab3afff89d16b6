namespace Meltanex.MewUI.Checking;

/// <summary>YouTube：https://www.youtube.com/@handle 存在 → 已注册，404 → 未注册。</summary>
internal static class YtChecker
{
    public static Task CheckManyAsync(IEnumerable<string> names, int workers, double delaySec, int retries,
        ProbeControl control, Action<CheckResult> onResult, CancellationToken ct = default)
    {
        // The handle follows directly with no separator, so a set youtube_url must end with "@".
        string baseUrl = Probe.Setting("youtube_url", "https://www.youtube.com/@");
        return Probe.RunAsync(names, workers, delaySec, retries, control,
            (name, token) => Probe.PageExistsAsync(name, baseUrl + Uri.EscapeDataString(name), token), onResult, ct);
    }
}
