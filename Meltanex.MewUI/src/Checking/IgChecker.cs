namespace Meltanex.MewUI.Checking;

/// <summary>Instagram：https://www.instagram.com/name/ 存在 → 已注册，404 → 未注册。</summary>
internal static class IgChecker
{
    public static Task CheckManyAsync(IEnumerable<string> names, int workers, double delaySec, int retries,
        ProbeControl control, Action<CheckResult> onResult, CancellationToken ct = default)
    {
        // The escaped name is followed by a slash, so "a b" becomes "a%20b/". A set instagram_url
        // must end with a slash.
        string baseUrl = Probe.Setting("instagram_url", "https://www.instagram.com/");
        return Probe.RunAsync(names, workers, delaySec, retries, control,
            (name, token) => Probe.PageExistsAsync(name, baseUrl + Uri.EscapeDataString(name) + "/", token), onResult, ct);
    }
}
