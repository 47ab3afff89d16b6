using System.Net;
using System.Net.Sockets;
using System.Text;
using DnsClient;
using Meltanex.MewUI.Rules;

namespace Meltanex.MewUI.Checking;

/// <summary>域名：DNS(NS) → WHOIS → RDAP 兜底，均查 Punycode 形式。</summary>
internal static class DomainChecker
{
    /// <summary>WHOIS answers that say no such domain is registered.</summary>
    private static readonly string[] NoMatch =
    [
        "no match", "not found", "no data found", "no entries found", "no object found",
        "status: free", "status: available", "is available for registration"
    ];

    public static Task CheckManyAsync(IEnumerable<string> names, int workers, double delaySec, int retries,
        ProbeControl control, Action<CheckResult> onResult, CancellationToken ct = default)
    {
        // An empty setting means no fixed server: DNS then uses the system resolver and WHOIS
        // starts from IANA's referral.
        string dnsServer = Probe.Setting("dns_server", "");
        string whoisServer = Probe.Setting("whois_server", "");
        string rdap = Probe.Setting("rdap_url", "https://rdap.org/domain/");
        // One resolver is built per run and shared by every check. Caching is switched off only
        // when a DNS server is set.
        var dns = dnsServer.Length > 0
            ? new LookupClient(new LookupClientOptions(Endpoint(dnsServer, 53)) { UseCache = false })
            : new LookupClient();
        return Probe.RunAsync(names, workers, delaySec, retries, control,
            (name, token) => CheckOneAsync(name, dns, whoisServer, rdap, token), onResult, ct);
    }

    private static async Task<CheckResult> CheckOneAsync(string name, LookupClient dns, string whoisServer, string rdap,
        CancellationToken ct)
    {
        // A name that cannot be converted is reported with no network call. Its Status is "error",
        // so the retry loop converts it again each time.
        var ascii = DomainRules.ToAscii(name);
        if (ascii is null)
            return Probe.Error(name, "idn");

        try
        {
            // Only DnsResponseException is swallowed. Any other exception leaves this method, and
            // the retry loop turns it into an error result.
            var ns = await dns.QueryAsync(ascii, QueryType.NS, QueryClass.IN, ct).ConfigureAwait(false);
            // An NS record shows the domain is delegated. An empty answer does not prove it is
            // free, so the check goes on to WHOIS.
            if (ns.Answers.NsRecords().Any())
                return new CheckResult { Name = name, Status = "taken", Why = "dns" };
        }
        catch (DnsResponseException)
        {
            // No DNS answer decides nothing; WHOIS is asked next.
        }

        var whois = await WhoisAsync(ascii, whoisServer, ct).ConfigureAwait(false);
        if (!string.IsNullOrWhiteSpace(whois))
        {
            // Any non-blank reply without one of these phrases counts as taken, including a
            // refusal or rate-limit text.
            bool free = NoMatch.Any(m => whois.Contains(m, StringComparison.OrdinalIgnoreCase));
            return new CheckResult { Name = name, Status = free ? "free" : "taken", Why = "whois" };
        }

        // Reached only when WHOIS gave nothing. The ASCII name is appended directly, so a set
        // rdap_url must end with a slash.
        var (status, _) = await Probe.GetAsync(rdap + ascii, ct).ConfigureAwait(false);
        return status switch
        {
            200 => new CheckResult { Name = name, Status = "taken", Http = status, Why = "rdap" },
            404 => new CheckResult { Name = name, Status = "free", Http = status, Why = "rdap" },
            _ => Probe.Error(name, $"RDAP HTTP {status}", status)
        };
    }

    /// <summary>
    /// The WHOIS answer, or null where no server can be reached. A set server is asked directly;
    /// otherwise IANA names the TLD's server ("refer:").
    /// </summary>
    private static async Task<string?> WhoisAsync(string domain, string server, CancellationToken ct)
    {
        try
        {
            if (server.Length > 0)
                return await QueryWhoisAsync(server, domain, ct).ConfigureAwait(false);

            // IANA is asked about the TLD only, so "a.b.cn" sends "cn". A name without a dot sends
            // the whole name, because LastIndexOf gives -1.
            var iana = await QueryWhoisAsync("whois.iana.org:43", domain[(domain.LastIndexOf('.') + 1)..], ct).ConfigureAwait(false);
            var refer = iana.Split('\n')
                .Select(l => l.Trim())
                .FirstOrDefault(l => l.StartsWith("refer:", StringComparison.OrdinalIgnoreCase))?[6..].Trim();
            return string.IsNullOrEmpty(refer) ? null : await QueryWhoisAsync(refer + ":43", domain, ct).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is SocketException or IOException or OperationCanceledException && !ct.IsCancellationRequested)
        {
            // The && binds only to OperationCanceledException. A time-out from the 10-second token
            // returns null, while the caller's cancellation propagates.
            return null;
        }
    }

    private static async Task<string> QueryWhoisAsync(string hostPort, string query, CancellationToken ct)
    {
        // The host is resolved synchronously by Dns.GetHostAddresses, so that lookup is bound
        // neither by the time limit nor by the token.
        var ep = Endpoint(hostPort, 43);
        using var timeout = CancellationTokenSource.CreateLinkedTokenSource(ct);
        // Each query has its own 10-second limit covering connect, write and read. It is linked to
        // the caller's token.
        timeout.CancelAfter(TimeSpan.FromSeconds(10));
        using var tcp = new TcpClient(ep.AddressFamily);
        await tcp.ConnectAsync(ep, timeout.Token).ConfigureAwait(false);
        await using var stream = tcp.GetStream();
        // WHOIS takes a single query line ended by CRLF. The server closes the connection after
        // replying, which ends ReadToEndAsync.
        await stream.WriteAsync(Encoding.ASCII.GetBytes(query + "\r\n"), timeout.Token).ConfigureAwait(false);
        using var reader = new StreamReader(stream, Encoding.UTF8);
        return await reader.ReadToEndAsync(timeout.Token).ConfigureAwait(false);
    }

    /// <summary>"host:port" (or "host") to an address, IPv4 first.</summary>
    private static IPEndPoint Endpoint(string hostPort, int defaultPort)
    {
        // Only a colon after the first character splits, so "host:4343" gives port 4343. A
        // non-numeric port throws from int.Parse.
        int colon = hostPort.LastIndexOf(':');
        string host = colon > 0 ? hostPort[..colon] : hostPort;
        int port = colon > 0 ? int.Parse(hostPort[(colon + 1)..]) : defaultPort;
        var addresses = Dns.GetHostAddresses(host);
        // IPv4 is preferred. Otherwise the first address of any family is used.
        var address = addresses.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork) ?? addresses[0];
        return new IPEndPoint(address, port);
    }
}
