/*
 * Table-driven tests that pin Normalize and ValidationError for five rule sets: Telegram, YouTube,
 * domains, X and Instagram. Each row gives the raw input, its expected normalized form, and the
 * expected error code or null. ValidationError receives the raw input, so rows such as "
 * @CoolName " also show that validation normalizes before checking.
 */
using Meltanex.MewUI.Rules;
using Xunit;

namespace Meltanex.MewUI.Tests;

public class RulesTests
{
    /// <summary>
    /// Telegram usernames need 5 to 32 characters and must start with a letter. A leading digit has
    /// its own code, and a trailing underscore is refused. invalid_char names the offending
    /// character, while a non-ASCII letter such as é yields invalid_pattern instead.
    /// </summary>
    [Theory]
    [InlineData("  @CoolName ", "coolname", null)]
    [InlineData("", "", "empty")]
    [InlineData("abcd", "abcd", "too_short(<5)")]
    [InlineData("a234567890123456789012345678901234", "a234567890123456789012345678901234", "too_long(>32)")]
    [InlineData("1abcde", "1abcde", "starts_with_digit")]
    [InlineData("_abcde", "_abcde", "must_start_with_letter")]
    [InlineData("abcde_", "abcde_", "ends_with_underscore")]
    [InlineData("abc-de", "abc-de", "invalid_char:-")]
    [InlineData("abcdé", "abcdé", "invalid_pattern")]
    public void Telegram(string input, string normalized, string? error)
    {
        Assert.Equal(normalized, TelegramRules.Normalize(input));
        Assert.Equal(error, TelegramRules.ValidationError(input));
    }

    /// <summary>
    /// YouTube handles are cut from URLs after @ or /c/. Lowercasing leaves Ä unchanged, and
    /// digit-only and CJK handles pass. Length must be 3 to 30, the 31-character row fails, a
    /// leading underscore gives separator_edge, and whitespace-only input counts as empty.
    /// </summary>
    [Theory]
    [InlineData("https://www.youtube.com/@MrBeast/videos", "mrbeast", null)]
    [InlineData("youtube.com/c/Foo", "foo", null)]
    [InlineData("@10086", "10086", null)]
    [InlineData("ÄBC", "Äbc", null)]
    [InlineData("中", "中", null)]
    [InlineData("ab", "ab", "too_short(<3)")]
    [InlineData("_abc", "_abc", "separator_edge")]
    [InlineData("ab!c", "ab!c", "invalid_char:!")]
    [InlineData("a234567890123456789012345678901", "a234567890123456789012345678901", "too_long(>30)")]
    [InlineData(" ", "", "empty")]
    public void YouTube(string input, string normalized, string? error)
    {
        Assert.Equal(normalized, YtRules.Normalize(input));
        Assert.Equal(error, YtRules.ValidationError(input));
    }

    /// <summary>
    /// Domains are reduced to the URL host, lowercased, and stripped of a leading @ and trailing
    /// dot. Unicode and punycode names pass. A name without a dot gives no_tld, a doubled dot gives
    /// empty_label, and a label starting with a hyphen is reported together with that label.
    /// </summary>
    [Theory]
    [InlineData("https://www.Example.com/path?q=1", "example.com", null)]
    [InlineData("@中文.CN.", "中文.cn", null)]
    [InlineData("localhost", "localhost", "no_tld")]
    [InlineData("a..com", "a..com", "empty_label")]
    [InlineData("-ab.com", "-ab.com", "bad_label:-ab")]
    [InlineData("xn--fiq228c.cn", "xn--fiq228c.cn", null)]
    [InlineData("", "", "empty")]
    public void Domain(string input, string normalized, string? error)
    {
        Assert.Equal(normalized, DomainRules.Normalize(input));
        Assert.Equal(error, DomainRules.ValidationError(input));
    }

    [Fact]
    public void Domain_label_length_and_ascii_form()
    {
        // A 64-character label exceeds the per-label limit. ToAscii returns the punycode form, and
        // null for empty input.
        Assert.Equal("label_too_long", DomainRules.ValidationError(new string('a', 64) + ".com"));
        Assert.Equal("xn--fiq228c.cn", DomainRules.ToAscii("中文.cn"));
        Assert.Null(DomainRules.ToAscii(""));
    }

    /// <summary>
    /// X names are taken from the path segment after the host, even in status URLs. They must be 4
    /// to 15 characters, and an invalid character is reported without naming it.
    /// </summary>
    [Theory]
    [InlineData("https://x.com/Jack/status/1", "jack", null)]
    [InlineData("@abc", "abc", "too_short(<4)")]
    [InlineData("abcdefghijklmnop", "abcdefghijklmnop", "too_long(>15)")]
    [InlineData("ab.cd", "ab.cd", "invalid_char")]
    [InlineData("", "", "empty")]
    public void X(string input, string normalized, string? error)
    {
        Assert.Equal(normalized, XRules.Normalize(input));
        Assert.Equal(error, XRules.ValidationError(input));
    }

    [Fact]
    public void X_reserved_words_match_inside_a_name_and_pass_validation()
    {
        // Reserved words match as substrings, and IsReserved is separate from ValidationError,
        // which still returns null.
        Assert.True(XRules.IsReserved("myadmin1"));
        Assert.Null(XRules.ValidationError("myadmin1"));
        Assert.False(XRules.IsReserved("jack"));
    }

    /// <summary>
    /// Only profile URLs are reduced to a handle. The /p/ path becomes a full https URL that then
    /// fails as invalid_char. Dots may not end the name or appear twice in a row.
    /// </summary>
    [Theory]
    [InlineData("https://www.instagram.com/NatGeo/?hl=en", "natgeo", null)]
    [InlineData("instagram.com/p/abc", "https://instagram.com/p/abc", "invalid_char")]
    [InlineData("abc.", "abc.", "ends_with_dot")]
    [InlineData("a..b", "a..b", "double_dot")]
    [InlineData("a234567890123456789012345678901", "a234567890123456789012345678901", "too_long(>30)")]
    [InlineData("", "", "empty")]
    public void Instagram(string input, string normalized, string? error)
    {
        Assert.Equal(normalized, IgRules.Normalize(input));
        Assert.Equal(error, IgRules.ValidationError(input));
    }
}
