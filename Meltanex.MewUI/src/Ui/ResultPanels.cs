/*
 * Builds a grid of text columns for one platform's lookups and moves each name from the editable
 * pending column into the column that matches its status. Four StringBuilders hold each result
 * column's full text, and _pending holds the names still waiting; every update rewrites a box from
 * its store. Callers fill the pending list with SetPending, read the names to check with
 * GetPendingLines, then report each outcome through ApplyResult; ClearAll resets everything.
 */
using System.Text;
using Velmetia.MewUI;
using Velmetia.MewUI.Controls;

namespace Meltanex.MewUI.Ui;

/// <summary>
/// 统一结果区：待查询 / 未注册 / 可购买 / 已注册 / 查询失败 五列（或四列），
/// 含"待查询"逐条移出语义。
/// </summary>
internal sealed class ResultPanels
{
    /// <summary>
    /// The set is case-insensitive, so names that differ only in case count once, and ApplyResult
    /// removes them whatever case it receives.
    /// </summary>
    private readonly HashSet<string> _pending = new(StringComparer.OrdinalIgnoreCase);
    private readonly StringBuilder _free = new();
    private readonly StringBuilder _frag = new();
    private readonly StringBuilder _taken = new();
    private readonly StringBuilder _fail = new();

    public required string Platform { get; init; }
    public required UIElement Root { get; init; }

    public required MultiLineTextBox Preview { get; init; }
    public required MultiLineTextBox Free { get; init; }
    public MultiLineTextBox? Frag { get; init; }
    public required MultiLineTextBox Taken { get; init; }
    public required MultiLineTextBox Fail { get; init; }

    /// <summary>Telegram 五列</summary>
    public static ResultPanels CreateTelegram()
    {
        MultiLineTextBox preview;
        MultiLineTextBox free;
        MultiLineTextBox frag;
        MultiLineTextBox taken;
        MultiLineTextBox fail;
        // Five equal-width columns. Frag is set only here, which gives fragment results their own
        // column.
        var root = new Grid()
            .Columns("*,*,*,*,*")
            .Rows("*")
            .Spacing(6)
            .Children(
                MakeCol("待查询列表", out preview, readOnly: false).Column(0),
                MakeCol("未注册", out free).Column(1),
                MakeCol("可购买", out frag).Column(2),
                MakeCol("已注册", out taken).Column(3),
                MakeCol("查询失败", out fail).Column(4));

        return new ResultPanels
        {
            Platform = "telegram",
            Root = root,
            Preview = preview,
            Free = free,
            Frag = frag,
            Taken = taken,
            Fail = fail
        };
    }

    /// <summary>四列（DNS / X / IG / YT）：无"可购买"</summary>
    public static ResultPanels CreateFour(string platform)
    {
        MultiLineTextBox preview;
        MultiLineTextBox free;
        MultiLineTextBox taken;
        MultiLineTextBox fail;
        var root = new Grid()
            .Columns("*,*,*,*")
            .Rows("*")
            .Spacing(6)
            .Children(
                MakeCol("待查询列表", out preview, readOnly: false).Column(0),
                MakeCol("未注册", out free).Column(1),
                MakeCol("已注册", out taken).Column(2),
                MakeCol("查询失败", out fail).Column(3));

        return new ResultPanels
        {
            Platform = platform,
            Root = root,
            Preview = preview,
            Free = free,
            Frag = null,
            Taken = taken,
            Fail = fail
        };
    }

    /// <summary>
    /// Returns the framed column and hands its text box back through box. Only the pending column
    /// is created editable, and wrapping is off so each name stays on one line.
    /// </summary>
    private static GroupBox MakeCol(string title, out MultiLineTextBox box, bool readOnly = true)
    {
        return new GroupBox()
            .Header(title, showUnderline: true)
            .Content(new Border()
                .ClipToBounds()
                .Child(new MultiLineTextBox()
                    .Ref(out box)
                    .Wrap(false)
                    .IsReadOnly(readOnly)
                    .FontFamily("Consolas")
                    .FontSize(12)));
    }

    /// <summary>
    /// Clears both the stores and the boxes; clearing only the boxes would let the next ApplyResult
    /// bring old entries back.
    /// </summary>
    public void ClearAll()
    {
        _pending.Clear();
        _free.Clear();
        _frag.Clear();
        _taken.Clear();
        _fail.Clear();
        Preview.Text = "";
        Free.Text = "";
        if (Frag is not null) Frag.Text = "";
        Taken.Text = "";
        Fail.Text = "";
    }

    public void SetPending(IEnumerable<string> names)
    {
        _pending.Clear();
        foreach (var n in names) _pending.Add(n);
        // Preview is rebuilt from the deduplicated set, so pasting Alice and alice shows a single
        // entry.
        Preview.Text = string.Join("\n", _pending);
    }

    /// <summary>
    /// 读取"待查询"列表中的有效行（去空行、去 # 注释行）。
    /// </summary>
    public IReadOnlyList<string> GetPendingLines()
    {
        // Parses the box's current text rather than _pending, so edits typed into the pending
        // column are included. Lines are trimmed, and blank lines and lines starting with # are
        // dropped.
        var t = Preview.Text ?? "";
        return t.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Where(s => !string.IsNullOrWhiteSpace(s) && !s.StartsWith('#'))
            .ToList();
    }

    /// <summary>
    /// 应用一行查询结果（free / taken / fragment / 其它）。
    /// ★ 从"待查询"中移出 + 写入对应列。
    /// </summary>
    public void ApplyResult(string name, string status, bool autoScroll)
    {
        _pending.Remove(name);
        // The pending box is regenerated from _pending, so names typed into it without going
        // through SetPending disappear on the first result.
        Preview.Text = string.Join("\n", _pending);

        switch (status)
        {
            case "free":
                _free.AppendLine(name);
                Free.Text = _free.ToString();
                if (autoScroll) Free.ScrollToEnd();
                break;
            case "fragment":
                // The four-column layout has no Frag box, so fragment results are listed as taken
                // there.
                if (Frag is not null)
                {
                    _frag.AppendLine(name);
                    Frag.Text = _frag.ToString();
                    if (autoScroll) Frag.ScrollToEnd();
                }
                else
                {
                    _taken.AppendLine(name);
                    Taken.Text = _taken.ToString();
                    if (autoScroll) Taken.ScrollToEnd();
                }
                break;
            case "taken":
                _taken.AppendLine(name);
                Taken.Text = _taken.ToString();
                if (autoScroll) Taken.ScrollToEnd();
                break;
            // error / 其它
            default:
                // Any other status, errors included, keeps the status beside the name,
                // tab-separated, so the reason stays visible.
                _fail.AppendLine($"{name}\t{status}");
                Fail.Text = _fail.ToString();
                if (autoScroll) Fail.ScrollToEnd();
                break;
        }
    }
}
