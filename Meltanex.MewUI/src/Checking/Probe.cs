using System.Net.Http.Headers;

namespace Meltanex.MewUI.Checking;

/// <summary>
/// 各平台检查器共用：服务地址（update.json）、HTTP 客户端、失败重试。
/// </summary>
internal static class Probe
{
    public static readonly HttpClient Http = CreateHttp();

    private static HttpClient CreateHttp()
    {
        var http = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
        http.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue("Mozilla", "5.0"));
        return http;
    }

    /// <summary>
    /// A service address from update.json next to the executable. A missing file, a parse error or
    /// a blank value falls back to the public address.
    /// </summary>
    public static string Setting(string key, string fallback)
    {
        try
        {
            string path = Path.Combine(AppContext.BaseDirectory, "update.json");
            if (File.Exists(path))
            {
                using var doc = System.Text.Json.JsonDocument.Parse(File.ReadAllText(path));
                if (doc.RootElement.TryGetProperty(key, out var prop) && prop.GetString()?.Trim() is { Length: > 0 } value)
                    return value;
            }
        }
        catch { }

        return fallback;
    }

    /// <summary>Runs the names through ProbeRunner; a failed probe is tried up to retries more times.</summary>
    public static Task RunAsync(IEnumerable<string> names, int workers, double delaySec, int retries, ProbeControl control,
        Func<string, CancellationToken, Task<CheckResult>> probe, Action<CheckResult> onResult, CancellationToken ct)
        => ProbeRunner.RunManyAsync(names, workers, delaySec, control,
            (name, token) => WithRetriesAsync(name, retries, probe, token), onResult, ct);

    private static async Task<CheckResult> WithRetriesAsync(string name, int retries,
        Func<string, CancellationToken, Task<CheckResult>> probe, CancellationToken ct)
    {
        CheckResult result = null!;
        for (var attempt = 0; attempt <= retries; attempt++)
        {
            try
            {
                result = await probe(name, ct).ConfigureAwait(false);
            }
            catch (Exception ex) when (!ct.IsCancellationRequested)
            {
                // A time-out of the HTTP client lands here too; only the caller's cancellation stops.
                result = Error(name, ex.Message);
            }

            if (result.Status != "error")
                break;
        }

        return result;
    }

    public static CheckResult Error(string name, string error, int? http = null)
        => new() { Name = name, Status = "error", Error = error, Http = http };

    public static async Task<(int Status, string Body)> GetAsync(string url, CancellationToken ct)
    {
        using var resp = await Http.GetAsync(url, ct).ConfigureAwait(false);
        return ((int)resp.StatusCode, await resp.Content.ReadAsStringAsync(ct).ConfigureAwait(false));
    }

    /// <summary>For pages whose existence is the answer: 200 → taken, 404 → free.</summary>
    public static async Task<CheckResult> PageExistsAsync(string name, string url, CancellationToken ct)
    {
        var (status, _) = await GetAsync(url, ct).ConfigureAwait(false);
        return status switch
        {
            200 => new CheckResult { Name = name, Status = "taken", Http = status },
            404 => new CheckResult { Name = name, Status = "free", Http = status },
            _ => Error(name, $"HTTP {status}", status)
        };
    }
}
