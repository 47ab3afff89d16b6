using System.Text;
using Velmetia.MewUI;
using Velmetia.MewUI.Controls;

namespace Meltanex.MewUI.Ui;

/// <summary>
/// 字典生成：规则 = 普通文字 + {标签}，按顺序展开所有组合，写入 output/&lt;规则&gt;.txt。
/// </summary>
internal static class GenPage
{
    /// <summary>DictCatalog.GetPool 认识的标签（别名只列一个）。</summary>
    private static readonly string[] Tags =
    {
        "声母", "韵母", "字母", "全字母", "数字", "双拼", "名词", "动词", "形容词", "单词",
        "城市", "城市简写", "省份简写", "国家", "国家简写",
        "成语", "成语拼音", "百家姓", "百家姓拼音", "三字经", "三字经拼音",
        "全汉字", "汉字拼音", "简体字", "繁体字", "网红词", "网红词拼音",
        "历史人物", "历史人物拼音", "明星", "明星拼音", "网红", "网红拼音",
        "神话人物", "神话人物拼音", "虚构人物", "虚构人物拼音", "品牌", "品牌拼音", "英文品牌",
        "名人", "名人拼音"
    };

    public static UIElement Build(Window owner)
    {
        // Both this page and the editor window use this one catalog. That is how
        // RefreshCustomLabels picks up a label saved in the editor.
        var catalog = new DictCatalog();
        TextBox rule = null!;
        Label status = null!;
        MultiLineTextBox result = null!;

        new TextBox().Ref(out rule).Width(420);
        new Label().Ref(out status).Text("点标签按钮或直接输入规则，例如 {声母}{韵母} 或 a{数字}{数字}").TextWrapping(TextWrapping.Wrap);
        new MultiLineTextBox().Ref(out result).Wrap(false).IsReadOnly(true).FontFamily("Consolas").FontSize(12);

        // The tag is always appended at the end of the rule, not at the caret.
        void Insert(string tag) => rule.Text = (rule.Text ?? "") + "{" + tag + "}";

        var tagButtons = new WrapPanel().Orientation(Orientation.Horizontal).Spacing(6);
        foreach (var tag in Tags)
            tagButtons.Children(new Button().Content(tag).OnClick(() => Insert(tag)));

        var customButtons = new Button[DictCatalog.CustomSlotCount];
        var customPanel = new WrapPanel().Orientation(Orientation.Horizontal).Spacing(6);
        for (var k = 1; k <= DictCatalog.CustomSlotCount; k++)
        {
            // tag is built inside the loop, so each handler keeps its own slot number. k is shared
            // by all iterations and ends at CustomSlotCount + 1.
            var tag = $"自定义{k}";
            customButtons[k - 1] = new Button().Content(catalog.CustomButtonLabel(k)).OnClick(() => Insert(tag));
            customPanel.Children(customButtons[k - 1]);
        }

        void RefreshCustomLabels()
        {
            for (var k = 1; k <= DictCatalog.CustomSlotCount; k++)
                customButtons[k - 1].Content(catalog.CustomButtonLabel(k));
        }

        customPanel.Children(new Button().Content("设置自定义标签")
            .OnClick(() => CustomEditorWindow.Show(owner, catalog, RefreshCustomLabels)));

        void OnGenerate()
        {
            try
            {
                var (path, names) = Generate(catalog, rule.Text ?? "");
                result.Text = string.Join("\n", names);
                status.Text = $"已生成 {names.Count} 条 → {path}";
            }
            catch (Exception ex) when (ex is ArgumentException or IOException)
            {
                status.Text = "生成失败：" + ex.Message;
            }
        }

        return new Grid()
            .Rows("Auto,Auto,Auto,Auto,*")
            .Spacing(8)
            .Children(
                new GroupBox().Header("规则").Content(
                    new StackPanel().Orientation(Orientation.Horizontal).Spacing(8).Children(
                        new Label().Text("规则").VerticalAlignment(VerticalAlignment.Center),
                        rule,
                        new Button().Content("生成", isDefault: true).OnClick(OnGenerate))).Row(0),
                new GroupBox().Header("标签").Content(tagButtons).Row(1),
                new GroupBox().Header("自定义标签").Content(customPanel).Row(2),
                status.Row(3),
                new GroupBox().Header("生成结果", showUnderline: true).Content(
                    new Border().ClipToBounds().Child(result)).Row(4));
    }

    /// <summary>
    /// 展开规则写入 output/&lt;规则&gt;.txt（程序目录下）。空规则或未知标签抛 ArgumentException，不写文件。
    /// </summary>
    internal static (string Path, List<string> Names) Generate(DictCatalog catalog, string rule)
    {
        rule = rule.Trim();
        if (rule.Length == 0)
            throw new ArgumentException("请先输入规则");

        var names = Expand(catalog, rule);
        var dir = QueryPage.GenOutputDir();
        Directory.CreateDirectory(dir);
        // The sanitized rule is the file name, so generating the same rule again overwrites the
        // earlier file.
        var path = Path.Combine(dir, QueryPage.SanitizeFileStem(rule) + ".txt");
        // The file is UTF-8 without a byte-order mark. A trailing newline is written only when
        // there is at least one name, so an empty result gives an empty file.
        File.WriteAllText(path, string.Join("\n", names) + (names.Count > 0 ? "\n" : ""), new UTF8Encoding(false));
        return (path, names);
    }

    /// <summary>
    /// 每个 {标签} 依次取词库中的每一项，普通文字原样保留；结果经 NameRules.Normalize，去空去重。
    /// </summary>
    internal static List<string> Expand(DictCatalog catalog, string rule)
    {
        // Starts with one empty string so the first segment has something to extend. The count
        // multiplies with each tag: pools of 3 and 4 give 12 combinations before dedupe.
        var combos = new List<string> { "" };
        var i = 0;
        while (i < rule.Length)
        {
            var open = rule.IndexOf('{', i);
            // A "}" before any "{" is kept as ordinary text, because the search for "}" starts
            // after the "{".
            var close = open < 0 ? -1 : rule.IndexOf('}', open + 1);
            if (close < 0)
            {
                // 没有成对的花括号：余下部分都是普通文字。
                combos = combos.Select(c => c + rule[i..]).ToList();
                break;
            }

            var literal = rule[i..open];
            // 先取词库：未知标签在这里抛出，还没有展开任何组合。
            var pool = catalog.GetPool(rule[(open + 1)..close]);
            // A tag whose pool is empty empties every combination, so the whole result becomes
            // empty.
            combos = combos.SelectMany(c => pool.Select(item => c + literal + item)).ToList();
            i = close + 1;
        }

        var seen = new HashSet<string>(StringComparer.Ordinal);
        // Dedupe runs after normalization and is case-sensitive. The first occurrence keeps its
        // place.
        return combos.Select(NameRules.Normalize).Where(n => n.Length > 0 && seen.Add(n)).ToList();
    }
}
