/*
 * Holds one lookup's outcome and renders it as a single tab-separated line of name, status and one
 * detail field.
 */
namespace Meltanex.MewUI.Checking;

/// <summary>
/// 单条查询结果。
/// ToString() = "name\tstatus\terror"（有错误时）或 "name\tstatus\twhy"。
/// </summary>
internal sealed class CheckResult
{
    public required string Name { get; init; }
    public required string Status { get; init; }
    public int? Http { get; init; }
    public string? Why { get; init; }
    public string? Error { get; init; }

    public override string ToString()
    {
        // A non-empty Error replaces Why in the third field, and Http never appears in the line.
        if (!string.IsNullOrEmpty(Error))
            return $"{Name}\t{Status}\t{Error}";
        return $"{Name}\t{Status}\t{Why}";
    }
}
