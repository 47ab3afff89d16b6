// Stand-in for the services the app's checkers ask: t.me, Fragment, YouTube, X, Instagram, RDAP and
// the sponsor text over HTTP, WHOIS over TCP and DNS (NS records) over UDP, all on this machine.
// Every answer comes from the registry file of registered names per service.
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using DNS.Server;

namespace ProbeServers;

public sealed class ProbeServerHost : IAsyncDisposable
{
    private readonly WebApplication _web;
    private readonly TcpListener _whois;
    private readonly DnsServer _dns;
    private readonly CancellationTokenSource _stop = new();

    private ProbeServerHost(WebApplication web, TcpListener whois, DnsServer dns) => (_web, _whois, _dns) = (web, whois, dns);

    /// <summary>Cancelled when the web host shuts down, as it does on SIGTERM or Ctrl+C.</summary>
    public CancellationToken Stopping => _web.Lifetime.ApplicationStopping;

    /// <summary>Registered names per service ("telegram", "fragment", …, "domain", "dns"), lower case, domains in ASCII.</summary>
    public static Dictionary<string, HashSet<string>> LoadRegistry(string path)
    {
        var raw = JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(path)) ?? new();
        var idn = new IdnMapping();
        return raw.ToDictionary(kv => kv.Key, kv => kv.Value
            .Select(n => kv.Key is "domain" or "dns" ? idn.GetAscii(n.Trim().ToLowerInvariant()) : n.Trim().ToLowerInvariant())
            .ToHashSet());
    }

    public static async Task<ProbeServerHost> StartAsync(string registryPath, string sponsorPath, int httpPort, int whoisPort, int dnsPort)
    {
        var registry = LoadRegistry(registryPath);
        bool Has(string service, string name) => registry.TryGetValue(service, out var set) && set.Contains(name.ToLowerInvariant());

        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, httpPort));
        var web = builder.Build();
        web.MapGet("/tme/{name}", (string name) => Results.Content(Has("telegram", name)
            ? $"<html><div class=\"tgme_page_title\"><span dir=\"auto\">{name}</span></div></html>"
            : $"<html><div class=\"tgme_page_description\">If you have Telegram, you can contact @{name} right away.</div></html>", "text/html"));
        web.MapGet("/fragment/username/{name}", (string name) => Has("fragment", name)
            ? Results.Content($"<html><h1>@{name}</h1><span class=\"tm-section-header-status\">For sale</span></html>", "text/html")
            : Results.NotFound());
        web.MapGet("/youtube/{handle}", (string handle) => Has("youtube", handle.TrimStart('@')) ? Results.Ok() : Results.NotFound());
        web.MapGet("/instagram/{name}", (string name) => Has("instagram", name) ? Results.Ok() : Results.NotFound());
        web.MapGet("/x/i/users/username_available.json", (string username) => Has("x", username)
            ? Results.Json(new { valid = false, reason = "taken", msg = "Username has already been taken" })
            : Results.Json(new { valid = true, reason = "available", msg = "Available!" }));
        web.MapGet("/rdap/domain/{domain}", (string domain) => Has("domain", domain)
            ? Results.Json(new { objectClassName = "domain", ldhName = domain })
            : Results.NotFound(new { errorCode = 404, title = "Not Found" }));
        web.MapGet("/sponsor.txt", () => Results.Text(File.ReadAllText(sponsorPath), "text/plain; charset=utf-8"));
        await web.StartAsync();

        var whois = new TcpListener(IPAddress.Loopback, whoisPort);
        whois.Start();

        var zone = new MasterFile();
        foreach (var domain in registry.GetValueOrDefault("dns") ?? [])
            zone.AddNameServerResourceRecord(domain, "ns1." + domain);
        var dns = new DnsServer(zone);
        var host = new ProbeServerHost(web, whois, dns);
        _ = dns.Listen(dnsPort, IPAddress.Loopback);
        _ = host.ServeWhoisAsync(name => Has("domain", name));
        return host;
    }

    /// <summary>One query line per connection; the answer names the domain or says there is no match.</summary>
    private async Task ServeWhoisAsync(Func<string, bool> registered)
    {
        while (!_stop.IsCancellationRequested)
        {
            TcpClient client;
            try { client = await _whois.AcceptTcpClientAsync(_stop.Token); }
            catch (Exception) { return; }
            _ = Task.Run(async () =>
            {
                using (client)
                {
                    var stream = client.GetStream();
                    var query = (await new StreamReader(stream, Encoding.ASCII).ReadLineAsync() ?? "").Trim().ToLowerInvariant();
                    var answer = registered(query)
                        ? $"Domain Name: {query.ToUpperInvariant()}\r\nRegistrar: Stand-in Registrar\r\nName Server: NS1.{query.ToUpperInvariant()}\r\n"
                        : $"No match for \"{query.ToUpperInvariant()}\".\r\n";
                    await stream.WriteAsync(Encoding.UTF8.GetBytes(answer));
                }
            });
        }
    }

    public async ValueTask DisposeAsync()
    {
        _stop.Cancel();
        _whois.Stop();
        _dns.Dispose();
        await _web.DisposeAsync();
    }
}
