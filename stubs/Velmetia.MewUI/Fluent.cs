// Stand-in for the Velmetia.MewUI UI framework: its fluent members, each setting the Avalonia
// control behind the element and returning the element.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using System.Diagnostics.CodeAnalysis;
using Avalonia.Media;
using Velmetia.MewUI.Controls;
using Av = Avalonia.Controls;

namespace Velmetia.MewUI;

/// <summary>
/// Lets a whole window be built as one chained expression, with Ref capturing an element into a
/// variable partway through. Grid rows and columns and docking are set as attached properties on
/// the element, which the enclosing Avalonia Grid or DockPanel reads. Font family and size go on
/// the element's child when it has one, and on the element otherwise. MewUI enums are mapped case
/// by case to Avalonia's, and any vertical alignment not listed becomes Stretch. Children, Items,
/// Tab and OnClick add to what is already there rather than replace it.
/// </summary>
public static class ElementExtensions
{
    public static T Ref<T>(this T self, [NotNull] out T? reference) where T : class
    {
        reference = self;
        return self;
    }

    public static T Width<T>(this T e, double width) where T : UIElement { e.Width = width; return e; }

    public static T Height<T>(this T e, double height) where T : UIElement { e.Height = height; return e; }

    public static T Margin<T>(this T e, double all) where T : UIElement { e.Margin = new Thickness(all); return e; }

    public static T Padding<T>(this T e, double all) where T : UIElement { e.SetPadding(new Thickness(all)); return e; }

    public static T Padding<T>(this T e, double left, double top, double right, double bottom) where T : UIElement
    {
        e.SetPadding(new Thickness(left, top, right, bottom));
        return e;
    }

    public static T VerticalAlignment<T>(this T e, VerticalAlignment alignment) where T : UIElement
    {
        e.VerticalAlignment = alignment switch
        {
            MewUI.VerticalAlignment.Top => Avalonia.Layout.VerticalAlignment.Top,
            MewUI.VerticalAlignment.Center => Avalonia.Layout.VerticalAlignment.Center,
            MewUI.VerticalAlignment.Bottom => Avalonia.Layout.VerticalAlignment.Bottom,
            _ => Avalonia.Layout.VerticalAlignment.Stretch
        };
        return e;
    }

    public static T ClipToBounds<T>(this T e, bool clip = true) where T : UIElement { e.ClipToBounds = clip; return e; }

    public static T Row<T>(this T e, int row) where T : UIElement { Av.Grid.SetRow(e, row); return e; }

    public static T Column<T>(this T e, int column) where T : UIElement { Av.Grid.SetColumn(e, column); return e; }

    public static T DockRight<T>(this T e) where T : UIElement { Av.DockPanel.SetDock(e, Dock.Right); return e; }

    public static T FontFamily<T>(this T e, string family) where T : UIElement
    {
        (e.Child ?? e).SetValue(TextElement.FontFamilyProperty, new FontFamily(family));
        return e;
    }

    public static T FontSize<T>(this T e, double size) where T : UIElement
    {
        (e.Child ?? e).SetValue(TextElement.FontSizeProperty, size);
        return e;
    }

    public static Controls.Label Text(this Controls.Label l, string text) { l.Text = text; return l; }

    public static Controls.Label Bold(this Controls.Label l) { l.Block.FontWeight = FontWeight.Bold; return l; }

    public static Controls.Label TextWrapping(this Controls.Label l, TextWrapping wrapping)
    {
        l.Block.TextWrapping = wrapping == MewUI.TextWrapping.Wrap ? Avalonia.Media.TextWrapping.Wrap : Avalonia.Media.TextWrapping.NoWrap;
        return l;
    }

    public static MultiLineTextBox Wrap(this MultiLineTextBox t, bool wrap)
    {
        t.Box.TextWrapping = wrap ? Avalonia.Media.TextWrapping.Wrap : Avalonia.Media.TextWrapping.NoWrap;
        return t;
    }

    public static MultiLineTextBox IsReadOnly(this MultiLineTextBox t, bool readOnly) { t.Box.IsReadOnly = readOnly; return t; }

    public static Controls.Button Content(this Controls.Button b, string text, bool isDefault = false)
    {
        b.Native.Content = text;
        b.Native.IsDefault = isDefault;
        return b;
    }

    public static Controls.Button OnClick(this Controls.Button b, Action onClick)
    {
        b.Native.Click += (_, _) => onClick();
        return b;
    }

    public static Controls.CheckBox Content(this Controls.CheckBox c, string text) { c.Native.Content = text; return c; }

    public static Controls.CheckBox IsChecked(this Controls.CheckBox c, bool value) { c.IsChecked = value; return c; }

    public static Controls.ComboBox Items(this Controls.ComboBox c, params string[] items)
    {
        foreach (var item in items) c.Native.Items.Add(item);
        return c;
    }

    public static Controls.ComboBox SelectedIndex(this Controls.ComboBox c, int index) { c.SelectedIndex = index; return c; }

    public static Controls.NumericUpDown IsInteger(this Controls.NumericUpDown n)
    {
        n.Native.FormatString = "0";
        n.Native.Increment = 1;
        return n;
    }

    public static Controls.NumericUpDown Range(this Controls.NumericUpDown n, double min, double max)
    {
        (n.Native.Minimum, n.Native.Maximum) = ((decimal)min, (decimal)max);
        return n;
    }

    public static Controls.NumericUpDown SmallChange(this Controls.NumericUpDown n, double step) { n.Native.Increment = (decimal)step; return n; }

    public static Controls.NumericUpDown Value(this Controls.NumericUpDown n, double value) { n.Value = value; return n; }

    public static Controls.ProgressBar Minimum(this Controls.ProgressBar p, double value) { p.Native.Minimum = value; return p; }

    public static Controls.ProgressBar Maximum(this Controls.ProgressBar p, double value) { p.Native.Maximum = value; return p; }

    public static Controls.ProgressBar Value(this Controls.ProgressBar p, double value) { p.Value = value; return p; }

    public static T Children<T>(this T p, params UIElement[] children) where T : PanelElement
    {
        p.Panel.Children.AddRange(children);
        return p;
    }

    public static T Spacing<T>(this T p, double spacing) where T : PanelElement { p.SetSpacing(spacing); return p; }

    public static Controls.StackPanel Orientation(this Controls.StackPanel p, Orientation o)
    {
        p.Native.Orientation = o == MewUI.Orientation.Horizontal ? Avalonia.Layout.Orientation.Horizontal : Avalonia.Layout.Orientation.Vertical;
        return p;
    }

    public static Controls.WrapPanel Orientation(this Controls.WrapPanel p, Orientation o)
    {
        p.Native.Orientation = o == MewUI.Orientation.Horizontal ? Avalonia.Layout.Orientation.Horizontal : Avalonia.Layout.Orientation.Vertical;
        return p;
    }

    /// <summary>Rows from a list such as "Auto,*,320".</summary>
    public static Controls.Grid Rows(this Controls.Grid g, string rows) { g.Native.RowDefinitions = new RowDefinitions(rows); return g; }

    public static Controls.Grid Columns(this Controls.Grid g, string columns) { g.Native.ColumnDefinitions = new ColumnDefinitions(columns); return g; }

    public static Controls.Border Child(this Controls.Border b, UIElement child) { b.Native.Child = child; return b; }

    public static Controls.Border BorderThickness(this Controls.Border b, double thickness) { b.Native.BorderThickness = new Thickness(thickness); return b; }

    public static Controls.Border BorderBrush(this Controls.Border b, Color color) { b.Native.BorderBrush = color.ToBrush(); return b; }

    public static GroupBox Header(this GroupBox g, string title, bool showUnderline = false)
    {
        g.HeaderText.Text = title;
        g.Underline.IsVisible = showUnderline;
        return g;
    }

    public static GroupBox Content(this GroupBox g, UIElement content) { g.Host.Content = content; return g; }

    public static Controls.ScrollViewer AutoVerticalScroll(this Controls.ScrollViewer s)
    {
        s.Native.VerticalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Auto;
        return s;
    }

    public static Controls.ScrollViewer NoHorizontalScroll(this Controls.ScrollViewer s)
    {
        s.Native.HorizontalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Disabled;
        return s;
    }

    public static Controls.ScrollViewer Content(this Controls.ScrollViewer s, UIElement content) { s.Native.Content = content; return s; }

    public static T Content<T>(this T c, UIElement content) where T : Controls.ContentControl { c.Content = content; return c; }

    public static Controls.TabControl Tab(this Controls.TabControl t, string title, UIElement content) { t.Add(title, content); return t; }

    public static Window Title(this Window w, string title) { w.Title = title; return w; }

    /// <summary>A resizable window of the given start size.</summary>
    public static Window Resizable(this Window w, double windowWidth, double windowHeight)
    {
        (w.Width, w.Height, w.CanResize) = (windowWidth, windowHeight, true);
        return w;
    }

    public static Window Padding(this Window w, double all) { w.Padding = new Thickness(all); return w; }

    public static Window Content(this Window w, UIElement content) { w.Content = content; return w; }

    public static Window Icon(this Window w, IconSource icon) { w.Icon = new WindowIcon(new MemoryStream(icon.Bytes)); return w; }
}
