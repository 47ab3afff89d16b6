/*
 * Pulls a YouTube handle out of links or @mentions and checks it under rules that allow Unicode
 * letters. Normalize feeds ValidationError, and Separators marks the characters that are allowed
 * inside a handle but not at either end.
 */
using System.Globalization;
using System.Text;

namespace Meltanex.MewUI.Rules;

/// <summary>YouTube @ 句柄判罚。</summary>
internal static class YtRules
{
    private static readonly HashSet<char> Separators = ['_', '-', '.', '·'];

    public static string Normalize(string name)
    {
        var s = (name ?? string.Empty).Trim();
        if (string.IsNullOrEmpty(s)) return "";

        var low = s.ToLowerInvariant();
        if (low.Contains("youtube.com/") || low.Contains("youtu.be/")
            || low.StartsWith("http://") || low.StartsWith("https://"))
        {
            try
            {
                if (!s.Contains("://", StringComparison.Ordinal)) s = "https://" + s;
                var path = Uri.UnescapeDataString(new Uri(s).AbsolutePath).Trim('/');
                // Segments are scanned in order. The first one starting with @ wins; otherwise the
                // first non-empty one outside channel, c, user and watch is taken, so
                // youtube.com/channel/UCabc gives ucabc after lowercasing.
                foreach (var seg in path.Split('/'))
                {
                    if (seg.StartsWith('@'))
                    {
                        s = seg[1..];
                        break;
                    }

                    if (!string.IsNullOrEmpty(seg)
                        && seg is not ("channel" or "c" or "user" or "watch"))
                    {
                        s = seg.TrimStart('@');
                        break;
                    }
                }
            }
            catch
            {
                // 忽略
            }
        }

        s = s.Trim().TrimStart('@').Trim();
        if (s.Contains(' ')) s = s.Split(' ', StringSplitOptions.RemoveEmptyEntries)[0];

        // 仅 ASCII 大写转小写
        var sb = new StringBuilder(s.Length);
        foreach (var ch in s)
        {
            // Only A to Z are lowered, so non-ASCII letters keep their case.
            sb.Append(ch is >= 'A' and <= 'Z' ? char.ToLowerInvariant(ch) : ch);
        }

        return sb.ToString();
    }

    public static string? ValidationError(string name)
    {
        var s = Normalize(name);
        if (string.IsNullOrEmpty(s)) return "empty";
        if (s.Length > 30) return "too_long(>30)";

        if (Separators.Contains(s[0]) || Separators.Contains(s[^1]))
            return "separator_edge";

        foreach (var ch in s)
        {
            if (Separators.Contains(ch)) continue;
            if (char.IsLetterOrDigit(ch)) continue;

            var cat = CharUnicodeInfo.GetUnicodeCategory(ch);
            // char.IsLetterOrDigit does not accept letter numbers such as Roman numeral
            // characters, so that category is admitted here.
            if (cat == UnicodeCategory.OtherLetter || cat == UnicodeCategory.LetterNumber)
                continue;

            return $"invalid_char:{ch}";
        }

        // Any Han or Hangul character lifts the three-character minimum, so 中 alone is accepted
        // while ab is too_short.
        if (!s.Any(IsHanOrHangul) && s.Length < 3)
            return "too_short(<3)";

        return null;
    }

    /// <summary>
    /// The ranges cover CJK Extension A, CJK Unified Ideographs and Hangul syllables.
    /// </summary>
    private static bool IsHanOrHangul(char ch)
        => (ch is >= '\u3400' and <= '\u4DBF')
           || (ch is >= '\u4E00' and <= '\u9FFF')
           || (ch is >= '\uAC00' and <= '\uD7AF');
}
