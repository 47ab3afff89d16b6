/*
 * Extracts an X or Twitter handle from a profile link or @mention, lowercases it, and checks its
 * length and characters. Reserved words are a separate check that the validator does not apply.
 */
using System.Text.RegularExpressions;

namespace Meltanex.MewUI.Rules;

/// <summary>X / Twitter 用户名判罚。</summary>
internal static partial class XRules
{
    [GeneratedRegex(@"^[A-Za-z0-9_]{4,15}$", RegexOptions.CultureInvariant)]
    private static partial Regex HandleRegex();

    public static string Normalize(string name)
    {
        var s = (name ?? string.Empty).Trim();
        if (string.IsNullOrEmpty(s)) return "";

        var low = s.ToLowerInvariant();
        if (low.Contains("x.com/") || low.Contains("twitter.com/")
            || low.StartsWith("http://") || low.StartsWith("https://"))
        {
            try
            {
                if (!s.Contains("://", StringComparison.Ordinal)) s = "https://" + s;
                var path = new Uri(s).AbsolutePath.Trim('/');
                var seg = path.Split('/')[0];
                // The first path segment is taken whatever it is, so x.com/Jack/status/1 yields
                // jack. An empty path leaves the whole input in place.
                if (!string.IsNullOrEmpty(seg)) s = seg;
            }
            catch
            {
                // 忽略
            }
        }

        s = s.Trim().TrimStart('@').Trim();
        if (s.Contains(' ')) s = s.Split(' ', StringSplitOptions.RemoveEmptyEntries)[0];
        return s.ToLowerInvariant();
    }

    private static readonly string[] Reserved = ["twitter", "admin"];

    public static string? ValidationError(string name)
    {
        var s = Normalize(name);
        if (string.IsNullOrEmpty(s)) return "empty";
        if (s.Length < 4) return "too_short(<4)";
        if (s.Length > 15) return "too_long(>15)";
        // Length is already within 4 to 15 here, so a failure means a character outside ASCII
        // letters, digits and underscore.
        if (!HandleRegex().IsMatch(s)) return "invalid_char";
        return null;
    }

    public static bool IsReserved(string name)
    {
        var low = Normalize(name);
        // This is a substring match, not equality: mytwitterfan counts as reserved because it
        // contains twitter.
        return Reserved.Any(r => low.Contains(r, StringComparison.Ordinal));
    }
}
