using System.Globalization;
using System.Text.RegularExpressions;

namespace Meltanex.MewUI.Rules;

/// <summary>域名判罚（含 Punycode / 中文标签）。</summary>
internal static partial class DomainRules
{
    public static string Normalize(string name)
    {
        var s = (name ?? string.Empty).Trim();
        if (string.IsNullOrEmpty(s)) return "";

        var low = s.ToLowerInvariant();
        if (s.Contains("://", StringComparison.Ordinal) || low.StartsWith("www."))
        {
            try
            {
                if (!s.Contains("://", StringComparison.Ordinal)) s = "http://" + s;
                var host = new Uri(s).Host;
                if (!string.IsNullOrEmpty(host)) s = host;
            }
            catch
            {
                // 忽略
            }
        }

        s = s.Trim().TrimEnd('.').ToLowerInvariant();
        if (s.Contains('/')) s = s.Split('/')[0];
        if (s.Contains('?')) s = s.Split('?')[0];
        s = s.TrimStart('@').Trim();
        if (s.StartsWith("www.", StringComparison.Ordinal)) s = s[4..];
        if (s.Contains(' ')) s = s.Split(' ', StringSplitOptions.RemoveEmptyEntries)[0];
        return s;
    }

    /// <summary>转 Punycode；中文域名 → xn--...</summary>
    public static string? ToAscii(string name)
    {
        var s = Normalize(name);
        if (string.IsNullOrEmpty(s)) return null;

        try
        {
            var idn = new IdnMapping();
            // GetAscii throws on labels it cannot map. Null means the name has no ASCII form.
            return idn.GetAscii(s);
        }
        catch
        {
            return null;
        }
    }

    public static string? ValidationError(string name)
    {
        var s = Normalize(name);
        if (string.IsNullOrEmpty(s)) return "empty";
        if (!s.Contains('.')) return "no_tld";

        var labels = s.Split('.');
        if (labels.Length < 2) return "no_tld";

        foreach (var label in labels)
        {
            if (string.IsNullOrEmpty(label)) return "empty_label";
            // 63 is the DNS limit for a single label, counted in its ASCII (Punycode) form; IdnMapping
            // refuses a non-ASCII label whose form would be longer.
            if (label.Length > 63 || (!label.All(char.IsAscii) && ToAscii(label) is null)) return "label_too_long";
            if (!LabelUniRegex().IsMatch(label)) return $"bad_label:{label}";
        }

        return null;
    }

    /// <summary>
    /// Labels are ASCII letters, digits or any non-ASCII character. Hyphens, one or more as in the
    /// Punycode prefix "xn--", are allowed only between such characters, never at either end.
    /// </summary>
    [GeneratedRegex(@"^[0-9A-Za-z\u0080-\uFFFF]+(?:-+[0-9A-Za-z\u0080-\uFFFF]+)*$",
        RegexOptions.CultureInvariant)]
    private static partial Regex LabelUniRegex();
}
