/*
 * Shows free text as a scrolling stack of bordered cards, one card per block, with blocks
 * separated by a blank line. Each SetText call rebuilds the stack and replaces the host's content.
 */
using Velmetia.MewUI;
using Velmetia.MewUI.Controls;

namespace Meltanex.MewUI.Ui;

/// <summary>
/// 专属广告：按空行分块，每条一个边框卡片。
/// 这里用 ContentControl + StackPanel 手工循环实现。
/// </summary>
internal sealed class SponsorAdsView
{
    private string _text = "";
    private readonly ContentControl _host;

    public UIElement Root { get; }

    public SponsorAdsView()
    {
        _host = new ContentControl();
        Root = new ScrollViewer()
            .AutoVerticalScroll()
            .NoHorizontalScroll()
            .Content(_host);
        // Runs at construction so the view shows the placeholder card before any text is set.
        SetText("");
    }

    public void SetText(string text)
    {
        // Line endings are unified to \n first so that the \n\n split also finds blank lines in
        // CRLF or CR text.
        _text = (text ?? "").Replace("\r\n", "\n").Replace('\r', '\n').Trim();

        var stack = new StackPanel().Spacing(8).VerticalAlignment(VerticalAlignment.Top);

        var parts = SplitAds(_text);
        if (parts.Count == 0) parts.Add("（暂无广告）");

        foreach (var ad in parts)
        {
            stack.Children(new Border()
                .BorderThickness(1)
                .BorderBrush(Color.FromRgb(0x90, 0x98, 0xA8))
                .Padding(8)
                .ClipToBounds()
                .VerticalAlignment(VerticalAlignment.Top)
                .Child(new Label()
                    .Text(ad)
                    .TextWrapping(TextWrapping.Wrap)
                    .VerticalAlignment(VerticalAlignment.Top)));
        }

        _host.Content = stack;
    }

    /// <summary>按空行分块。</summary>
    private static List<string> SplitAds(string text)
    {
        var list = new List<string>();
        if (string.IsNullOrWhiteSpace(text)) return list;

        // Only an exactly empty line separates blocks. A line holding spaces keeps its neighbours
        // in one card, and extra blank lines only produce empty blocks, which are skipped.
        var blocks = text.Split("\n\n", StringSplitOptions.None);
        foreach (var block in blocks)
        {
            var t = block.Trim();
            if (t.Length > 0) list.Add(t);
        }

        if (list.Count == 0) list.Add(text.Trim());

        return list;
    }
}
