// Stand-in for the web, WHOIS and DNS services that the app's checkers ask; see ProbeServerHost.
// Usage: ProbeServers [registry.json] [httpPort whoisPort dnsPort]  (defaults match stubs/update.json)
using ProbeServers;

string here = AppContext.BaseDirectory;
string registry = args.Length > 0 ? args[0] : Path.Combine(here, "registry.json");
int[] ports = args.Length >= 4 ? args[1..4].Select(int.Parse).ToArray() : [18080, 18043, 18053];
await using var host = await ProbeServerHost.StartAsync(registry, Path.Combine(here, "sponsor.txt"), ports[0], ports[1], ports[2]);
Console.WriteLine($"ProbeServers: HTTP localhost:{ports[0]}, WHOIS localhost:{ports[1]}, DNS localhost:{ports[2]} (Ctrl+C or kill stops)");
var stop = new TaskCompletionSource();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.TrySetResult(); };
AppDomain.CurrentDomain.ProcessExit += (_, _) => stop.TrySetResult();
host.Stopping.Register(() => stop.TrySetResult());
await stop.Task;
