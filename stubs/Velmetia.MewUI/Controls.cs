// Stand-in for the Velmetia.MewUI UI framework: its controls, each a UIElement around the Avalonia
// control that draws it.
using Avalonia;
using Avalonia.Controls.Primitives;
using Avalonia.Media;
using Avalonia.Threading;
using Av = Avalonia.Controls;

namespace Velmetia.MewUI.Controls;

/// <summary>
/// Puts each Avalonia control inside a UIElement, itself a Decorator, as its Child. Internal fields
/// give the fluent extensions direct access to the native control. TabControl keeps a TabItem list
/// parallel to its TabStrip's items. On each selection change it moves the selected tab's content
/// into one shared ContentControl, and TabItem.Content swaps that host only while its own tab is
/// selected. Read off the UI thread, TextBox.Text blocks on a dispatcher call instead of reading
/// the control directly.
/// </summary>
public sealed class Label : UIElement
{
    internal readonly Av.TextBlock Block = new() { VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center };

    public Label() => Child = Block;

    public string? Text { get => Block.Text; set => Block.Text = value; }
}

public class TextBox : UIElement
{
    internal readonly Av.TextBox Box = new();

    public TextBox() => Child = Box;

    /// <summary>
    /// Readable from worker threads too (the app saves results from one): the read waits its turn
    /// behind the updates already posted to the UI thread.
    /// </summary>
    public string? Text
    {
        get => Avalonia.Threading.Dispatcher.UIThread.CheckAccess()
            ? Box.Text
            : Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() => Box.Text, DispatcherPriority.Default).GetAwaiter().GetResult();
        set => Box.Text = value;
    }
}

public sealed class MultiLineTextBox : TextBox
{
    public MultiLineTextBox()
    {
        Box.AcceptsReturn = true;
        Box.TextWrapping = Avalonia.Media.TextWrapping.Wrap;
        Box.VerticalContentAlignment = Avalonia.Layout.VerticalAlignment.Top;
    }

    /// <summary>Scrolls the last line into view; the caret stays where it is.</summary>
    public void ScrollToEnd() => Box.ScrollToLine(Math.Max(0, Box.GetLineCount() - 1));
}

public sealed class Button : UIElement
{
    internal readonly Av.Button Native = new();

    public Button() => Child = Native;
}

public sealed class CheckBox : UIElement
{
    internal readonly Av.CheckBox Native = new();

    public CheckBox() => Child = Native;

    public bool? IsChecked { get => Native.IsChecked; set => Native.IsChecked = value; }
}

public sealed class ComboBox : UIElement
{
    internal readonly Av.ComboBox Native = new();

    public ComboBox()
    {
        Child = Native;
        Native.SelectionChanged += (_, _) => SelectionChanged?.Invoke(Native.SelectedIndex);
    }

    public event Action<int>? SelectionChanged;

    public int SelectedIndex { get => Native.SelectedIndex; set => Native.SelectedIndex = value; }
}

public sealed class NumericUpDown : UIElement
{
    internal readonly Av.NumericUpDown Native = new() { Value = 0, ShowButtonSpinner = false };

    public NumericUpDown() => Child = Native;

    public double Value { get => (double)(Native.Value ?? 0); set => Native.Value = (decimal)value; }
}

public sealed class ProgressBar : UIElement
{
    internal readonly Av.ProgressBar Native = new();

    public ProgressBar() => Child = Native;

    public double Value { get => Native.Value; set => Native.Value = value; }
}

public sealed class Border : UIElement
{
    internal readonly Av.Border Native = new();

    public Border() => Child = Native;

    internal override void SetPadding(Thickness padding) => Native.Padding = padding;
}

/// <summary>A UIElement whose single content can be swapped.</summary>
public class ContentControl : UIElement
{
    public UIElement? Content { get => Child as UIElement; set => Child = value; }
}

public sealed class ScrollViewer : UIElement
{
    internal readonly Av.ScrollViewer Native = new();

    public ScrollViewer() => Child = Native;
}

/// <summary>A framed box with a header line above its content.</summary>
public sealed class GroupBox : UIElement
{
    internal readonly Av.TextBlock HeaderText = new() { FontWeight = FontWeight.SemiBold, Margin = new Thickness(0, 0, 0, 4) };
    internal readonly Av.Border Underline = new() { Height = 1, Background = Brushes.Gray, IsVisible = false, Margin = new Thickness(0, 0, 0, 6) };
    internal readonly ContentControl Host = new();

    public GroupBox()
    {
        var dock = new Av.DockPanel();
        Av.DockPanel.SetDock(HeaderText, Av.Dock.Top);
        Av.DockPanel.SetDock(Underline, Av.Dock.Top);
        dock.Children.AddRange([HeaderText, Underline, Host]);
        Child = new Av.Border
        {
            BorderBrush = Brushes.Silver,
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(8),
            Child = dock
        };
    }
}

/// <summary>The base of the layout panels: children are added in order.</summary>
public abstract class PanelElement : UIElement
{
    internal readonly Av.Panel Panel;

    protected PanelElement(Av.Panel panel) => Child = Panel = panel;

    internal abstract void SetSpacing(double spacing);
}

public sealed class StackPanel : PanelElement
{
    public StackPanel() : base(new Av.StackPanel()) { }

    internal Av.StackPanel Native => (Av.StackPanel)Panel;

    internal override void SetSpacing(double spacing) => Native.Spacing = spacing;
}

public sealed class WrapPanel : PanelElement
{
    public WrapPanel() : base(new Av.WrapPanel()) { }

    internal Av.WrapPanel Native => (Av.WrapPanel)Panel;

    internal override void SetSpacing(double spacing) => (Native.ItemSpacing, Native.LineSpacing) = (spacing, spacing);
}

public sealed class DockPanel : PanelElement
{
    public DockPanel() : base(new Av.DockPanel()) { }

    internal Av.DockPanel Native => (Av.DockPanel)Panel;

    internal override void SetSpacing(double spacing) => (Native.HorizontalSpacing, Native.VerticalSpacing) = (spacing, spacing);
}

public sealed class Grid : PanelElement
{
    public Grid() : base(new Av.Grid()) { }

    internal Av.Grid Native => (Av.Grid)Panel;

    internal override void SetSpacing(double spacing) => (Native.RowSpacing, Native.ColumnSpacing) = (spacing, spacing);
}

/// <summary>One tab: its title and the content shown while it is selected.</summary>
public sealed class TabItem
{
    private readonly TabControl _owner;
    private UIElement? _content;

    internal TabItem(TabControl owner, UIElement? content) => (_owner, _content) = (owner, content);

    public UIElement? Content
    {
        get => _content;
        set
        {
            _content = value;
            if (ReferenceEquals(_owner.SelectedTab, this)) _owner.Host.Content = value;
        }
    }
}

/// <summary>A tab strip over one content area that shows the selected tab's content.</summary>
public sealed class TabControl : UIElement
{
    internal readonly TabStrip Strip = new();
    internal readonly ContentControl Host = new() { Margin = new Thickness(0, 6, 0, 0) };
    private readonly List<TabItem> _tabs = [];

    public TabControl()
    {
        var dock = new Av.DockPanel();
        Av.DockPanel.SetDock(Strip, Av.Dock.Top);
        dock.Children.AddRange([Strip, Host]);
        Child = dock;
        Strip.SelectionChanged += (_, _) =>
        {
            Host.Content = SelectedTab?.Content;
            SelectionChanged?.Invoke(Strip.SelectedIndex);
        };
    }

    public event Action<int>? SelectionChanged;

    public IReadOnlyList<TabItem> Tabs => _tabs;

    public int SelectedIndex { get => Strip.SelectedIndex; set => Strip.SelectedIndex = value; }

    internal TabItem? SelectedTab => SelectedIndex >= 0 && SelectedIndex < _tabs.Count ? _tabs[SelectedIndex] : null;

    internal void Add(string title, UIElement content)
    {
        _tabs.Add(new TabItem(this, content));
        Strip.Items.Add(new TabStripItem { Content = title, FontSize = 16 });
        if (SelectedIndex < 0) SelectedIndex = 0;
    }
}
