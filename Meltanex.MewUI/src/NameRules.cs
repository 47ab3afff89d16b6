/*
 * Makes names comparable by trimming whitespace, removing leading @ characters, and lowercasing
 * culture-invariantly.
 */
namespace Meltanex.MewUI;

public static class NameRules
{
    public static string Normalize(string name)
    {
        // Null or empty input returns an empty string.
        if (string.IsNullOrEmpty(name))
        {
            return "";
        }

        // Trimming comes first, so "  @@Foo" becomes "foo".
        return name.Trim().TrimStart('@').ToLowerInvariant();
    }
}
