using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.VisualTree;
using Meltanex.MewUI.Checking;
using Meltanex.MewUI.Ui;
using ProbeServers;
using Xunit;

namespace Meltanex.MewUI.Tests;

/// <summary>The stand-in servers on free ports, with update.json beside the tests pointing at them.</summary>
public sealed class ServersFixture : IAsyncLifetime
{
    /// <summary>
    /// Holds registry.json and sponsor.txt for the host; DisposeAsync removes it recursively after
    /// the host has stopped.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("probe").FullName;
    private ProbeServerHost? _host;
    /// <summary>
    /// The base settings; Write overlays overrides on a copy, so this dictionary never changes
    /// after InitializeAsync.
    /// </summary>
    public readonly Dictionary<string, string> Settings = new();

    /// <summary>
    /// Binding to port 0 lets the OS pick an unused port; the socket is closed on return, so only
    /// the number is handed on. Callers pass Stream/Tcp for HTTP and WHOIS and Dgram/Udp for DNS.
    /// </summary>
    public static int FreePort(SocketType type, ProtocolType protocol)
    {
        using var s = new Socket(AddressFamily.InterNetwork, type, protocol);
        s.Bind(new IPEndPoint(IPAddress.Loopback, 0));
        return ((IPEndPoint)s.LocalEndPoint!).Port;
    }

    public async Task InitializeAsync()
    {
        var registry = Path.Combine(_dir, "registry.json");
        // Names listed here exist on that service and any other name is free. "wallet" is only
        // under fragment, so the Telegram test expects wallet=fragment with the Fragment check on
        // and free with it off; "durov" is under both and still comes out taken.
        File.WriteAllText(registry, """
            { "telegram": ["durov"], "fragment": ["wallet", "durov"], "youtube": ["mrbeast"], "x": ["jack"],
              "instagram": ["natgeo"], "domain": ["example.com", "parked.net", "中文.cn"], "dns": ["example.com", "中文.cn"] }
            """);
        File.WriteAllText(Path.Combine(_dir, "sponsor.txt"), "ad");
        int http = FreePort(SocketType.Stream, ProtocolType.Tcp), whois = FreePort(SocketType.Stream, ProtocolType.Tcp);
        int dns = FreePort(SocketType.Dgram, ProtocolType.Udp);
        _host = await ProbeServerHost.StartAsync(registry, Path.Combine(_dir, "sponsor.txt"), http, whois, dns);
        // All web services share the one HTTP port and differ only by path, while DNS and WHOIS
        // get their own ports as host:port.
        string web = $"http://localhost:{http}/";
        Settings["sponsor_url"] = web + "sponsor.txt";
        Settings["telegram_url"] = web + "tme/";
        Settings["fragment_url"] = web + "fragment/username/";
        Settings["youtube_url"] = web + "youtube/@";
        Settings["x_url"] = web + "x/i/users/username_available.json?username=";
        Settings["instagram_url"] = web + "instagram/";
        Settings["rdap_url"] = web + "rdap/domain/";
        Settings["dns_server"] = $"localhost:{dns}";
        Settings["whois_server"] = $"localhost:{whois}";
        Write();
    }

    /// <summary>
    /// Overrides replace keys of the same name. For example, Write(("whois_server", "localhost:P"))
    /// changes only that entry, and Write() with no arguments restores the defaults.
    /// </summary>
    public void Write(params (string Key, string Value)[] overrides)
    {
        var all = new Dictionary<string, string>(Settings);
        foreach (var (k, v) in overrides) all[k] = v;
        // The checkers take their settings from this file, so it must be rewritten before each run
        // that needs different ones.
        File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "update.json"), JsonSerializer.Serialize(all));
    }

    public async Task DisposeAsync()
    {
        // The file is removed first, so no checker is left pointing at a host that is shutting
        // down.
        File.Delete(Path.Combine(AppContext.BaseDirectory, "update.json"));
        if (_host is not null) await _host.DisposeAsync();
        Directory.Delete(_dir, true);
    }
}

public class CheckerTests(ServersFixture servers) : IClassFixture<ServersFixture>
{
    /// <summary>
    /// Each call gets a fresh ProbeControl. Results are keyed by name, so a later report for the
    /// same name replaces an earlier one, and the concurrent dictionary tolerates reports arriving
    /// from several workers at once.
    /// </summary>
    private static async Task<Dictionary<string, CheckResult>> Run(Func<ProbeControl, Action<CheckResult>, Task> check)
    {
        var results = new ConcurrentDictionary<string, CheckResult>();
        await check(new ProbeControl(), r => results[r.Name] = r);
        return new(results);
    }

    /// <summary>
    /// Ordinal ordering makes the string stable and puts non-ASCII names such as "中文.cn" after the
    /// ASCII ones.
    /// </summary>
    private static string Statuses(Dictionary<string, CheckResult> r)
        => string.Join(" ", r.OrderBy(kv => kv.Key, StringComparer.Ordinal).Select(kv => $"{kv.Key}={kv.Value.Status}"));

    [Fact]
    public async Task Telegram_tells_accounts_Fragment_listings_and_free_names_apart()
    {
        string[] names = ["durov", "wallet", "freename"];
        var withFrag = await Run((c, on) => TelegramChecker.CheckManyAsync(names, 4, 0, true, 0, c, on));
        // Only the boolean differs between the two runs, and only wallet's status changes with it.
        var withoutFrag = await Run((c, on) => TelegramChecker.CheckManyAsync(names, 4, 0, false, 0, c, on));

        Assert.Equal("durov=taken freename=free wallet=fragment", Statuses(withFrag));
        Assert.Equal("durov=taken freename=free wallet=free", Statuses(withoutFrag));
    }

    [Fact]
    public async Task YouTube_Instagram_and_X_follow_the_registry()
    {
        var yt = await Run((c, on) => YtChecker.CheckManyAsync(["mrbeast", "nobody1"], 2, 0, 0, c, on));
        var ig = await Run((c, on) => IgChecker.CheckManyAsync(["natgeo", "nobody1"], 2, 0, 0, c, on));
        var x = await Run((c, on) => XChecker.CheckManyAsync(["jack", "nobody1", "myadmin1"], 2, 0, 0, c, on));

        Assert.Equal("mrbeast=taken nobody1=free", Statuses(yt));
        // A free YouTube name is reported together with the 404 the server gave.
        Assert.Equal(404, yt["nobody1"].Http);
        Assert.Equal("natgeo=taken nobody1=free", Statuses(ig));
        Assert.Equal("jack=taken myadmin1=taken nobody1=free", Statuses(x));
        Assert.Equal("taken", x["jack"].Why);
        Assert.Equal("reserved", x["myadmin1"].Why);
        // "myadmin1" is reported as reserved with no HTTP status, unlike "jack", which the
        // registry marks taken.
        Assert.Null(x["myadmin1"].Http);
    }

    [Fact]
    public async Task Domain_asks_DNS_then_WHOIS_and_RDAP_when_WHOIS_is_unreachable()
    {
        string[] names = ["example.com", "中文.cn", "parked.net", "free-one.com"];
        var direct = await Run((c, on) => DomainChecker.CheckManyAsync(names, 4, 0, 0, c, on));
        // A freshly chosen port with no listener makes every WHOIS connection fail. Names DNS
        // already settles (example.com, 中文.cn) keep "dns", while parked.net and free-one.com
        // switch from "whois" to "rdap" with unchanged statuses.
        servers.Write(("whois_server", $"localhost:{ServersFixture.FreePort(SocketType.Stream, ProtocolType.Tcp)}"));
        try
        {
            var viaRdap = await Run((c, on) => DomainChecker.CheckManyAsync(names, 4, 0, 0, c, on));

            Assert.Equal("example.com=taken free-one.com=free parked.net=taken 中文.cn=taken", Statuses(direct));
            Assert.Equal(["dns", "dns", "whois", "whois"], names.Select(n => direct[n].Why));
            Assert.Equal(Statuses(direct), Statuses(viaRdap));
            Assert.Equal(["dns", "dns", "rdap", "rdap"], names.Select(n => viaRdap[n].Why));
        }
        finally
        {
            servers.Write();
        }
    }

    [Fact]
    public async Task A_failing_probe_is_retried_then_reported_as_an_error()
    {
        // Answers every connection with a 503 and closes it, counting each accepted connection as
        // one attempt.
        using var broken = new TcpListener(IPAddress.Loopback, 0);
        broken.Start();
        int attempts = 0;
        _ = Task.Run(async () =>
        {
            while (true)
            {
                using var c = await broken.AcceptTcpClientAsync();
                Interlocked.Increment(ref attempts);
                await c.GetStream().WriteAsync("HTTP/1.1 503 Service Unavailable\r\nContent-Length: 0\r\nConnection: close\r\n\r\n"u8.ToArray());
            }
        });
        servers.Write(("youtube_url", $"http://localhost:{((IPEndPoint)broken.LocalEndpoint).Port}/"));
        try
        {
            // The last argument is 2 and the test expects 3 attempts: one try plus two retries.
            // The error then carries the final status text.
            var r = await Run((c, on) => YtChecker.CheckManyAsync(["someone"], 1, 0, 2, c, on));

            Assert.Equal("error", r["someone"].Status);
            Assert.Equal("HTTP 503", r["someone"].Error);
            Assert.Equal(3, attempts);
        }
        finally
        {
            servers.Write();
        }
    }

    [AvaloniaFact]
    public async Task QueryPage_sorts_the_pending_names_into_columns_scrolls_and_saves_them()
    {
        string saved = Path.Combine(AppContext.BaseDirectory, "query_output");
        if (Directory.Exists(saved)) Directory.Delete(saved, true);
        // Application.Run sets the current application, whose dispatcher QueryPage posts results through.
        typeof(Velmetia.MewUI.Application).GetProperty("Current")!.SetValue(null, new Velmetia.MewUI.Application());
        var window = MainApp.Create();
        window.Show();
        // Tab 1 holds the query page. The multi-line boxes found next are its input, boxes[0],
        // followed by the result columns in order.
        window.GetLogicalDescendants().OfType<TabStrip>().First().SelectedIndex = 1;
        var boxes = window.GetLogicalDescendants().OfType<TextBox>().Where(b => b.AcceptsReturn).ToList();
        var free = Enumerable.Range(10, 40).Select(i => $"freename{i}").ToList();
        // 43 lines in all: "ab" is rejected as non-compliant, leaving durov, wallet and the 40
        // names freename10 to freename49, which makes 42.
        boxes[0].Text = string.Join("\n", ["durov", "wallet", "ab", .. free]);

        // Raises Click directly on the Avalonia button whose content matches the text, without any
        // pointer input.
        void Click(string text) => window.GetLogicalDescendants().OfType<Button>().First(b => (string?)b.Content == text).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Click("开始查询");
        // First throws if no text block shows this message, so the lookup itself checks the status
        // right after the click.
        var status = window.GetLogicalDescendants().OfType<TextBlock>().First(t => t.Text == "已跳过 1 条不合规，开始查询 42 条…");
        // Polls every 50 ms for up to 300 rounds, about 15 seconds, until the status starts with
        // "完成".
        for (int i = 0; i < 300 && status.Text?.StartsWith("完成") != true; i++) await Task.Delay(50);

        Assert.Equal("完成 42/42", status.Text);
        // Trimmed, non-empty lines in sorted order, so the order in which results arrived does not
        // matter.
        string[] Lines(string text) => text.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Order().ToArray();
        // The input box ends empty, boxes[1] gets the 40 free names, boxes[2] gets wallet,
        // boxes[3] gets durov and boxes[4] gets nothing.
        string[][] columns = [[], [.. free], ["wallet"], ["durov"], []];
        Assert.Equal(columns, boxes.Select(b => Lines(b.Text!)).ToArray());
        // 自动滚屏 is on by default, so the long 未注册 column shows its last line.
        var scroll = boxes[1].GetVisualDescendants().OfType<ScrollViewer>().First();
        // An offset above zero proves the view scrolled, and the sum check, with a one-pixel
        // tolerance, proves the bottom line is visible.
        Assert.True(scroll.Offset.Y > 0 && scroll.Offset.Y + scroll.Viewport.Height >= scroll.Extent.Height - 1);
        Assert.Equal(5, Directory.GetFiles(Path.Combine(saved, "telegram")).Length);
        // The list_free_ file for telegram must hold exactly the free column's names.
        Assert.Equal(columns[1], Lines(File.ReadAllText(Directory.GetFiles(Path.Combine(saved, "telegram"), "list_free_*.txt").Single())));

        // 重新开始 during a run, then a new run: the stopped one must not end the new one's busy state.
        Click("重新开始");
        Click("开始查询");
        await Task.Delay(100);
        Click("重新开始");
        Click("开始查询");
        await Task.Delay(100);
        Click("开始查询");
        // The third click must be refused as busy, which shows the second run is still busy after
        // the first run was stopped.
        Assert.Equal("正在忙，请稍候", status.Text);
        for (int i = 0; i < 300 && status.Text?.StartsWith("完成") != true; i++) await Task.Delay(50);
        Assert.Equal("完成 42/42", status.Text);
        // Duplicates left behind by the stopped runs would appear as extra lines and fail this
        // comparison.
        Assert.Equal(columns, boxes.Select(b => Lines(b.Text!)).ToArray());
        window.Close();
        Directory.Delete(saved, true);
    }
}
