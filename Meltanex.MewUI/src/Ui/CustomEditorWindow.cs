/*
 * Builds a window for editing one of six numbered custom dictionary slots: a combo box picks the
 * slot, a text box holds its button label and a multi-line box holds its raw lines. LoadSlot
 * copies the chosen slot's label and lines from the catalog into these controls, and runs on each
 * selection change and once before the window opens. Saving splits the text into lines, passes
 * them to the catalog and reports the count returned, then runs the optional onSaved callback.
 */
using Velmetia.MewUI;
using Velmetia.MewUI.Controls;

namespace Meltanex.MewUI.Ui;

/// <summary>编辑 dict1–6.txt：固定槽位 + 纯文本编辑。</summary>
internal static class CustomEditorWindow
{
    public static void Show(Window? owner, DictCatalog catalog, Action? onSaved = null)
    {
        // Declared first and filled through Ref so that LoadSlot and the click handlers can
        // capture them.
        ComboBox slot = null!;
        TextBox labelBox = null!;
        MultiLineTextBox body = null!;
        Label status = null!;
        Window win = null!;

        new ComboBox().Ref(out slot)
            .Items("1", "2", "3", "4", "5", "6").SelectedIndex(0).Width(64);
        new TextBox().Ref(out labelBox).Width(160);
        new MultiLineTextBox().Ref(out body)
            .Wrap(true).FontFamily("Consolas").FontSize(12);
        new Label().Ref(out status).Text("");

        void LoadSlot()
        {
            // With no selection (-1) this falls back to slot 1; index 2 gives k = 3, meaning
            // dict3.txt.
            var k = (slot.SelectedIndex < 0 ? 0 : slot.SelectedIndex) + 1;
            labelBox.Text = catalog.CustomButtonLabel(k);
            var lines = catalog.ReadCustomDictRawLines(k);
            body.Text = string.Join("\n", lines);
            status.Text = $"dict{k}.txt · 当前 {lines.Count} 条";
        }

        slot.SelectionChanged += _ => LoadSlot();

        var topBar = new StackPanel().Orientation(Orientation.Horizontal).Spacing(8).Children(
            new Label().Text("槽位").VerticalAlignment(VerticalAlignment.Center),
            slot,
            new Label().Text("按钮名").VerticalAlignment(VerticalAlignment.Center),
            labelBox,
            new Label().Text("（最多 12 字）").VerticalAlignment(VerticalAlignment.Center));

        var actions = new StackPanel().Orientation(Orientation.Horizontal).Spacing(8).Children(
            new Button().Content("保存", isDefault: true).OnClick(() =>
            {
                var k = (slot.SelectedIndex < 0 ? 0 : slot.SelectedIndex) + 1;
                // Splitting on both characters turns each CRLF into an extra empty entry.
                var lines = (body.Text ?? "").Split(['\r', '\n']);
                var label = (labelBox.Text ?? "").Trim();
                try
                {
                    // The count shown comes from this return value, not from the number of split
                    // lines.
                    var n = catalog.SaveUserDict(k, lines, label);
                    // Re-read from the catalog so the notice shows the stored label rather than
                    // the raw input.
                    var btn = catalog.CustomButtonLabel(k);
                    status.Text = $"已保存 dict{k}.txt · {n} 条";
                    MessageBox.Notify($"「{btn}」已更新（{n} 条）。", PromptIconKind.Success, null, win);
                    onSaved?.Invoke();
                }
                catch (Exception ex)
                {
                    MessageBox.Notify("保存失败：" + ex.Message, PromptIconKind.Error, null, win);
                }
            }),
            new Button().Content("关闭").OnClick(() => win.Close()));

        var root = new Grid().Rows("Auto,Auto,*,Auto,Auto").Spacing(8).Children(
            topBar.Row(0),
            new Label().Text("词库内容（每行一个片段）：").Row(1),
            new Border().ClipToBounds(true).Child(body).Row(2),
            status.Row(3),
            actions.Row(4));

        new Window()
            .Ref(out win)
            .Title("设置自定义标签")
            .Resizable(520, 420)
            .Padding(10)
            .Content(root);
        if (AppIcon.TryLoad() is { } ic) win.Icon(ic);
        // Fills the fields for the initially selected slot before the window appears.
        LoadSlot();
        if (owner is not null) win.ShowDialog(owner);
        else win.Show();
    }
}
