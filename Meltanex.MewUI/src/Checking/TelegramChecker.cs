namespace Meltanex.MewUI.Checking;

/// <summary>
/// Telegram：t.me 页面显示账号 → 已注册；否则（勾选时）Fragment 在售或拍卖 → 可购买；否则未注册。
/// </summary>
internal static class TelegramChecker
{
    /// <summary>Fragment's status for a name that can be bought.</summary>
    private static readonly string[] Listings = ["For sale", "On auction"];

    public static Task CheckManyAsync(IEnumerable<string> names, int workers, double delaySec, bool frag, int retries,
        ProbeControl control, Action<CheckResult> onResult, CancellationToken ct = default)
    {
        string tme = Probe.Setting("telegram_url", "https://t.me/");
        string fragment = Probe.Setting("fragment_url", "https://fragment.com/username/");
        // With frag false, a null Fragment URL is passed and the second request is skipped.
        return Probe.RunAsync(names, workers, delaySec, retries, control,
            (name, token) => CheckOneAsync(name, tme, frag ? fragment : null, token), onResult, ct);
    }

    private static async Task<CheckResult> CheckOneAsync(string name, string tme, string? fragment, CancellationToken ct)
    {
        // The name is appended with no slash, so a set telegram_url must end with one. Any status
        // other than 200 is an error, not a free name.
        var (status, body) = await Probe.GetAsync(tme + Uri.EscapeDataString(name), ct).ConfigureAwait(false);
        if (status != 200)
            return Probe.Error(name, $"HTTP {status}", status);
        // The account page carries a title block; the page for a free name does not.
        if (body.Contains("tgme_page_title", StringComparison.Ordinal))
            return new CheckResult { Name = name, Status = "taken", Http = status, Why = "account" };

        if (fragment is not null)
        {
            // Only a 200 page is searched. The first match in Listings order wins, so "For sale"
            // is checked before "On auction".
            var (fs, fbody) = await Probe.GetAsync(fragment + Uri.EscapeDataString(name), ct).ConfigureAwait(false);
            if (fs != 200 && fs != 404)
                return Probe.Error(name, $"Fragment HTTP {fs}", fs);
            // 404: Fragment does not list the name.
            var listed = fs == 200 ? Listings.FirstOrDefault(l => fbody.Contains(l, StringComparison.OrdinalIgnoreCase)) : null;
            if (listed is not null)
                return new CheckResult { Name = name, Status = "fragment", Http = fs, Why = listed.ToLowerInvariant() };
        }

        // Http is the t.me status, even when Fragment answered 404.
        return new CheckResult { Name = name, Status = "free", Http = status };
    }
}
