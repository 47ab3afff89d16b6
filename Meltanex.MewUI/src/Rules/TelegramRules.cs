/*
 * Strips a leading @ from a Telegram username, lowercases it, then returns the first rule it
 * breaks, or null if it breaks none; IsValid wraps that check.
 */
using System.Text.RegularExpressions;

namespace Meltanex.MewUI.Rules;

/// <summary>Telegram 用户名判罚。</summary>
internal static partial class TelegramRules
{
    [GeneratedRegex(@"^[a-z][a-z0-9_]{3,31}$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex UsernameRegex();

    public static string Normalize(string name)
    {
        return (name ?? string.Empty).Trim().TrimStart('@').ToLowerInvariant();
    }

    public static string? ValidationError(string name)
    {
        var s = Normalize(name);
        if (string.IsNullOrEmpty(s)) return "empty";
        if (s.Length < 5) return "too_short(<5)";
        if (s.Length > 32) return "too_long(>32)";
        if (char.IsDigit(s[0])) return "starts_with_digit";
        if (!char.IsLetter(s[0])) return "must_start_with_letter";
        if (s.EndsWith('_')) return "ends_with_underscore";

        foreach (var ch in s)
        {
            // char.IsLetter accepts non-ASCII letters, so a name such as ёжик_bot passes this loop
            // and is rejected only by the ASCII pattern, as invalid_pattern.
            if (!char.IsLetter(ch) && !char.IsDigit(ch) && ch != '_')
                return $"invalid_char:{ch}";
        }

        if (!UsernameRegex().IsMatch(s)) return "invalid_pattern";

        return null;
    }

    public static bool IsValid(string name) => ValidationError(name) is null;
}
