/*
 * Reduces an Instagram profile link, @mention or bare name to a lowercase handle and then checks
 * it. ValidationError runs Normalize first, so every check sees the reduced form.
 */
using System.Text.RegularExpressions;

namespace Meltanex.MewUI.Rules;

/// <summary>Instagram 用户名判罚。</summary>
internal static partial class IgRules
{
    [GeneratedRegex(@"^[a-z0-9._]{1,30}$", RegexOptions.CultureInvariant)]
    private static partial Regex HandleRegex();

    public static string Normalize(string name)
    {
        var s = (name ?? string.Empty).Trim();
        if (string.IsNullOrEmpty(s)) return "";

        var low = s.ToLowerInvariant();
        if (low.Contains("instagram.com/") || low.StartsWith("http://") || low.StartsWith("https://"))
        {
            try
            {
                if (!s.Contains("://", StringComparison.Ordinal)) s = "https://" + s;
                var path = Uri.UnescapeDataString(new Uri(s).AbsolutePath).Trim('/');
                var seg = path.Split('/')[0];

                var reserved = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
                {
                    "p", "reel", "reels", "stories", "explore", "accounts"
                };
                // A reserved first segment keeps the whole input, so instagram.com/p/abc stays a
                // URL and later fails the pattern as invalid_char.
                if (!string.IsNullOrEmpty(seg) && !reserved.Contains(seg)) s = seg;
            }
            catch
            {
                // 忽略
            }
        }

        s = s.Trim().TrimStart('@').Trim();
        var core = s.Split(['?', '#'])[0].Trim();
        if (core.Contains(' ')) core = core.Split(' ', StringSplitOptions.RemoveEmptyEntries)[0];
        return core.ToLowerInvariant();
    }

    public static string? ValidationError(string name)
    {
        var s = Normalize(name);
        if (string.IsNullOrEmpty(s)) return "empty";
        // This is tested before the pattern, which also caps length at 30, so an overlong handle
        // reports too_long rather than invalid_char.
        if (s.Length > 30) return "too_long(>30)";
        if (!HandleRegex().IsMatch(s)) return "invalid_char";
        if (s.EndsWith('.')) return "ends_with_dot";
        if (s.Contains("..", StringComparison.Ordinal)) return "double_dot";
        return null;
    }
}
