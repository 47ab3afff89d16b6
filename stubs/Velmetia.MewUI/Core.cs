// Stand-in for the Velmetia.MewUI UI framework: the shell types (application, window, dialogs,
// colours, icons) that the app calls, drawn by Avalonia.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.Themes.Fluent;

namespace Velmetia.MewUI;

public enum Orientation { Horizontal, Vertical }

public enum VerticalAlignment { Top, Center, Bottom, Stretch }

public enum TextWrapping { NoWrap, Wrap }

public enum PromptIconKind { Info, Success, Warning, Error }

public readonly record struct Color(byte R, byte G, byte B)
{
    public static Color FromRgb(byte r, byte g, byte b) => new(r, g, b);

    internal IBrush ToBrush() => new SolidColorBrush(Avalonia.Media.Color.FromRgb(R, G, B));
}

public sealed class IconSource
{
    internal byte[] Bytes { get; }

    private IconSource(byte[] bytes) => Bytes = bytes;

    public static IconSource FromBytes(byte[] bytes) => new(bytes);

    public static IconSource FromFile(string path) => new(File.ReadAllBytes(path));
}

/// <summary>The base of every MewUI element: a decorator around the Avalonia control it draws with.</summary>
public abstract class UIElement : Decorator
{
    internal virtual void SetPadding(Thickness padding) => Padding = padding;
}

public class Window : Avalonia.Controls.Window
{
    public Window() => WindowStartupLocation = WindowStartupLocation.CenterOwner;

    protected override Type StyleKeyOverride => typeof(Avalonia.Controls.Window);
}

/// <summary>The Avalonia application that hosts the MewUI windows (Fluent theme).</summary>
public sealed class AvaloniaHost : Avalonia.Application
{
    public override void Initialize() => Styles.Add(new FluentTheme());
}

public sealed class Dispatcher
{
    public void BeginInvoke(Action action) => Avalonia.Threading.Dispatcher.UIThread.Post(action);
}

public sealed class Application
{
    public static Application? Current { get; private set; }

    public Dispatcher Dispatcher { get; } = new();

    internal Window? MainWindow { get; private set; }

    /// <summary>Starts the UI, shows the window the factory builds, and returns once it is closed.</summary>
    public static void Run(Func<Window> createMainWindow)
    {
        AppBuilder.Configure<AvaloniaHost>().UsePlatformDetect().SetupWithoutStarting();
        var app = Current = new Application();
        var main = app.MainWindow = createMainWindow();
        using var closed = new CancellationTokenSource();
        main.Closed += (_, _) => closed.Cancel();
        main.Show();
        Avalonia.Threading.Dispatcher.UIThread.MainLoop(closed.Token);
    }
}

public static class MessageBox
{
    /// <summary>A small dialog with the text and an OK button, modal over the owner when one is given.</summary>
    public static void Notify(string text, PromptIconKind icon, string? title = null, Window? owner = null)
    {
        var ok = new Button { Content = "确定", IsDefault = true, HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Right };
        var mark = icon switch
        {
            PromptIconKind.Success => "✔ ",
            PromptIconKind.Warning => "⚠ ",
            PromptIconKind.Error => "✖ ",
            _ => "ℹ "
        };
        var box = new Avalonia.Controls.Window
        {
            Title = title ?? (icon == PromptIconKind.Error ? "错误" : "提示"),
            SizeToContent = SizeToContent.WidthAndHeight,
            MinWidth = 280,
            Padding = new Thickness(16),
            Content = new StackPanel
            {
                Spacing = 12,
                Children = { new TextBlock { Text = mark + text, TextWrapping = Avalonia.Media.TextWrapping.Wrap, MaxWidth = 420 }, ok }
            }
        };
        ok.Click += (_, _) => box.Close();
        if (owner is not null) box.ShowDialog(owner);
        else box.Show();
    }
}

public sealed record FileFilter(string Name, IReadOnlyList<string> Patterns);

public sealed class OpenFileDialogOptions
{
    public Window? Owner { get; init; }
    public string? Title { get; init; }
    public string? InitialDirectory { get; init; }
    public IReadOnlyList<FileFilter>? Filters { get; init; }
}

public static class FileDialog
{
    /// <summary>The system file picker; the chosen file's path, or null when it is cancelled.</summary>
    public static async Task<string?> OpenFileAsync(OpenFileDialogOptions options, CancellationToken ct)
    {
        var top = options.Owner ?? Application.Current?.MainWindow
            ?? throw new InvalidOperationException("No window to open the file picker over.");
        var storage = top.StorageProvider;
        var files = await storage.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = options.Title,
            SuggestedStartLocation = options.InitialDirectory is { } dir ? await storage.TryGetFolderFromPathAsync(dir) : null,
            FileTypeFilter = options.Filters?.Select(f => new FilePickerFileType(f.Name) { Patterns = f.Patterns }).ToList()
        });
        ct.ThrowIfCancellationRequested();
        return files.Count > 0 ? files[0].TryGetLocalPath() : null;
    }
}
