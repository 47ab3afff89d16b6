using System.Text.Json;
using Meltanex.MewUI.Rules;

namespace Meltanex.MewUI.Checking;

/// <summary>X：保留词直接算已注册；其余按 X 的用户名可用性接口（valid / reason）判断。</summary>
internal static class XChecker
{
    public static Task CheckManyAsync(IEnumerable<string> names, int workers, double delaySec, int retries,
        ProbeControl control, Action<CheckResult> onResult, CancellationToken ct = default)
    {
        string baseUrl = Probe.Setting("x_url", "https://api.x.com/i/users/username_available.json?username=");
        return Probe.RunAsync(names, workers, delaySec, retries, control,
            (name, token) => CheckOneAsync(name, baseUrl, token), onResult, ct);
    }

    private static async Task<CheckResult> CheckOneAsync(string name, string baseUrl, CancellationToken ct)
    {
        // Reserved names never reach the network, so Http stays null.
        if (XRules.IsReserved(name))
            return new CheckResult { Name = name, Status = "taken", Why = "reserved" };

        var (status, body) = await Probe.GetAsync(baseUrl + Uri.EscapeDataString(name), ct).ConfigureAwait(false);
        if (status != 200)
            return Probe.Error(name, $"HTTP {status}", status);

        // A 200 body that is not JSON makes Parse throw, and the retry loop turns that into an
        // error result.
        using var doc = JsonDocument.Parse(body);
        // Only a JSON true counts. A missing field, false, or the string "true" all give taken.
        bool valid = doc.RootElement.TryGetProperty("valid", out var v) && v.ValueKind == JsonValueKind.True;
        // GetString throws when reason is present but is neither a string nor null.
        string? reason = doc.RootElement.TryGetProperty("reason", out var r) ? r.GetString() : null;
        return new CheckResult { Name = name, Status = valid ? "free" : "taken", Http = status, Why = reason };
    }
}
