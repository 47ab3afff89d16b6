/*
 * Runs the username and domain availability page: one tab strip shared by five platforms, with a
 * help box, a sponsor box, a result area and a status bar. Build creates every control once and
 * keeps it in a static field, and later tab changes move the single query page into the selected
 * tab and swap the help text, import tip and result panels. A run reads the pending lines, then
 * normalizes, validates, dedupes and sorts them, and passes them to that platform's checker on a
 * pool thread. Each result is posted back to the UI thread through Ui, where the panels, counters
 * and progress bar are updated, and auto-save waits behind those posts before it writes files.
 */
using System.Net.Http.Headers;
using System.Text;
using Velmetia.MewUI;
using Velmetia.MewUI.Controls;
using Meltanex.MewUI.Checking;
using Meltanex.MewUI.Rules;

namespace Meltanex.MewUI.Ui;

internal static class QueryPage
{
    /// <summary>
    /// Order matters: index k here is tab k, so OnTabChanged and AttachPageToSelectedTab map a tab
    /// index to a platform key through this array, and any tab at or past its length counts as the
    /// "more" page.
    /// </summary>
    private static readonly string[] Platforms = { "telegram", "youtube", "domain", "x", "instagram" };
    /// <summary>
    /// Filled in Build with one panel set per platform key; CurrentPanels falls back to the
    /// telegram entry when the active key is missing.
    /// </summary>
    private static readonly Dictionary<string, ResultPanels> Panels = new();

    private static Window? _window;
    private static TabControl? _tabs;
    private static UIElement? _queryPage;
    private static UIElement? _morePage;
    private static Label? _statusLabel;
    private static Label? _helpTitle;
    private static Label? _helpLabel;
    private static SponsorAdsView? _sponsorAds;
    private static Label? _importTip;
    private static ProgressBar? _progress;
    private static ContentControl? _resultHost;
    private static ContentControl? _fragHost;
    /// <summary>
    /// Starts as telegram to match the first tab and the result panels that Build shows first.
    /// </summary>
    private static string _activePlatform = "telegram";
    /// <summary>
    /// Remembers the Fragment checkbox while another platform is shown, because ShowPlatform forces
    /// the box to false there and restores this value when telegram returns.
    /// </summary>
    private static bool _tgFragPref = true;
    /// <summary>
    /// File stem of the last imported list, used as the prefix of saved result files; it stays
    /// "list" until an import sets it.
    /// </summary>
    private static string _ruleSlug = "list";

    private static NumericUpDown? _threads;
    private static NumericUpDown? _delay;
    private static NumericUpDown? _retries;
    private static ComboBox? _order;
    private static CheckBox? _autoSave;
    private static CheckBox? _autoScroll;
    private static CheckBox? _fragCheck;

    /// <summary>
    /// True from the start of a run until its finishing callback or OnRestart, and it blocks
    /// import, a new start and switching platforms meanwhile.
    /// </summary>
    private static bool _busy;
    /// <summary>
    /// Both are replaced on each start; the finishing callback compares its captured controller
    /// with _control to learn whether its run is still the current one.
    /// </summary>
    private static ProbeControl? _control;
    private static CancellationTokenSource? _cts;
    /// <summary>
    /// Counters for the progress bar; they are only changed on the UI thread, through PostResult
    /// and OnStartQuery.
    /// </summary>
    private static int _done;
    private static int _total;

    /// <summary>
    /// Must run before any handler fires; the handlers null-check the fields it sets.
    /// </summary>
    public static UIElement Build(Window owner)
    {
        _window = owner;

        // Threads 1–64 (default 32), delay 0–10 in steps of 0.1 (default 0.4), retries 0–5
        // (default 2); OnStartQuery clamps these values again when it reads them.
        _threads = new NumericUpDown().IsInteger().Range(1, 64).Value(32).Width(64);
        _delay = new NumericUpDown().Range(0, 10).SmallChange(0.1).Value(0.4).Width(64);
        _retries = new NumericUpDown().IsInteger().Range(0, 5).Value(2).Width(52);
        _order = new ComboBox().Items("A→Z", "Z→A").SelectedIndex(0).Width(88);

        _autoSave = new CheckBox().Content("自动保存").IsChecked(true);
        _autoScroll = new CheckBox().Content("自动滚屏").IsChecked(true);
        _fragCheck = new CheckBox().Content("查Fragment").IsChecked(true);
        // The checkbox sits inside a host so ShowPlatform can hide it by swapping the host's
        // content for an empty Border, without rebuilding the WrapPanel.
        _fragHost = new ContentControl().Content(_fragCheck);

        // Telegram gets its own panel set with a Fragment column; the others are four-column sets
        // whose Frag is null, which SaveResultsAsync and AppendPanelLines check for.
        Panels["telegram"] = ResultPanels.CreateTelegram();
        Panels["youtube"] = ResultPanels.CreateFour("youtube");
        Panels["domain"] = ResultPanels.CreateFour("domain");
        Panels["x"] = ResultPanels.CreateFour("x");
        Panels["instagram"] = ResultPanels.CreateFour("instagram");

        _resultHost = new ContentControl().Content(Panels["telegram"].Root);

        _importTip = new Label().Text(ImportTip("telegram")).TextWrapping(TextWrapping.Wrap);

        var controls = new GroupBox().Header("查询选项").Content(
            new WrapPanel().Orientation(Orientation.Horizontal).Spacing(10).Children(
                new StackPanel().Orientation(Orientation.Horizontal).Spacing(4).Children(
                    new Label().Text("查询顺序").VerticalAlignment(VerticalAlignment.Center),
                    _order),
                new StackPanel().Orientation(Orientation.Horizontal).Spacing(4).Children(
                    new Label().Text("查询线程").VerticalAlignment(VerticalAlignment.Center),
                    _threads),
                new StackPanel().Orientation(Orientation.Horizontal).Spacing(4).Children(
                    new Label().Text("延迟").VerticalAlignment(VerticalAlignment.Center),
                    _delay),
                new StackPanel().Orientation(Orientation.Horizontal).Spacing(4).Children(
                    new Label().Text("重试").VerticalAlignment(VerticalAlignment.Center),
                    _retries),
                _autoSave,
                _autoScroll,
                _fragHost));

        // Pause and Resume act on the current run's ProbeControl and do nothing before the first
        // start.
        var actions = new WrapPanel().Orientation(Orientation.Horizontal).Spacing(6).Children(
            new Button().Content("导入列表").OnClick(OnImport),
            new Button().Content("开始查询").OnClick(OnStartQuery),
            new Button().Content("暂停").OnClick(() => _control?.Pause()),
            new Button().Content("继续").OnClick(() => _control?.Resume()),
            new Button().Content("重新开始").OnClick(OnRestart),
            new Button().Content("打开目录").OnClick(OnOpenOutputDir),
            new Button().Content("导出").OnClick(OnExport),
            new Button().Content("检查更新").OnClick(() => SetStatus("软件更新已停用（不再使用 GitHub）")));

        _queryPage = new StackPanel().Spacing(8).Padding(8, 6, 8, 8).Children(
            _importTip,
            controls,
            actions);

        _morePage = new Label().Margin(8).Text("更多平台将在此添加。切换选项卡时，下方结果栏也会一起切换。").TextWrapping(TextWrapping.Wrap);

        // Only the first tab starts with real content; tab order must follow Platforms, and
        // AttachPageToSelectedTab later moves _queryPage into whichever platform tab is selected.
        _tabs = new TabControl()
            .Tab("telegram", _queryPage)
            .Tab("youtube", new Border())
            .Tab("域名", new Border())
            .Tab("X (Twitter)", new Border())
            .Tab("Instagram", new Border())
            .Tab("后续添加", _morePage);
        _tabs.SelectionChanged += _ => OnTabChanged();

        var (hTitle, hBody) = HelpFor("telegram");
        _statusLabel = new Label().Text("就绪");
        _helpTitle = new Label().Text(hTitle).Bold();
        _helpLabel = new Label().Text(hBody).TextWrapping(TextWrapping.Wrap);
        _progress = new ProgressBar().Width(240).Minimum(0).Maximum(100).Value(0);

        var helpGroup = new GroupBox()
            .Header("使用说明")
            .Width(320)
            .Height(300)
            .Content(
                new Border()
                    .ClipToBounds()
                    .Child(new Grid()
                        .Rows("Auto,*")
                        .Spacing(6)
                        .Children(
                            _helpTitle.Row(0),
                            new ScrollViewer()
                                .AutoVerticalScroll()
                                .NoHorizontalScroll()
                                .Content(_helpLabel)
                                .Row(1))));

        _sponsorAds = new SponsorAdsView();
        _sponsorAds.SetText(SponsorDefault());
        var sponsorGroup = new GroupBox()
            .Header("广告赞助")
            .Width(320)
            .Height(300)
            .Content(
                new Border()
                    .ClipToBounds()
                    .Child(_sponsorAds.Root));

        // The tabs take the remaining width; the two fixed 320 columns match the widths of the
        // help and sponsor boxes.
        var topRow = new Grid()
            .Columns("*,320,320")
            .Spacing(8)
            .Children(
                _tabs.Column(0),
                helpGroup.Column(1),
                sponsorGroup.Column(2));

        var bottomBar = new DockPanel()
            .Spacing(8)
            .Children(
                _progress.DockRight(),
                _statusLabel);

        // Fire-and-forget: if the fetch fails, the default sponsor text set above stays.
        _ = Task.Run(FetchSponsorAsync);

        return new Grid()
            .Rows("Auto,*,Auto")
            .Spacing(6)
            .Children(
                topRow.Row(0),
                _resultHost.Row(1),
                bottomBar.Row(2));
    }

    /// <summary>
    /// Tabs not selected that still hold one of the shared pages get an empty Border first, then
    /// the selected tab receives the query page or the more page. For example, moving from tab 0 to
    /// tab 2 leaves tab 0 with a Border and tab 2 with _queryPage. A negative index attaches
    /// nothing.
    /// </summary>
    private static void AttachPageToSelectedTab()
    {
        if (_tabs == null || _queryPage == null || _morePage == null) return;

        int k = _tabs.SelectedIndex;
        var items = _tabs.Tabs;

        for (int i = 0; i < items.Count; i++)
        {
            if (i == k) continue;
            if (ReferenceEquals(items[i].Content, _queryPage) || ReferenceEquals(items[i].Content, _morePage))
                items[i].Content = new Border();
        }

        if (k >= 0 && k < Platforms.Length)
            items[k].Content = _queryPage;
        else if (k >= 0 && k < items.Count)
            items[k].Content = _morePage;
    }

    private static void OnTabChanged()
    {
        // A missing tab control or a negative selection is treated as the first platform.
        int k = _tabs?.SelectedIndex ?? 0;
        if (k < 0) k = 0;

        // The more tab leaves _activePlatform unchanged, so the result area keeps showing the last
        // platform's panels.
        if (k >= Platforms.Length)
        {
            AttachPageToSelectedTab();
            SetStatus("后续平台尚未开放");
            return;
        }

        string p = Platforms[k];
        // During a run, selecting another platform is undone by reselecting the running one. If
        // that assignment raises SelectionChanged again, the re-entry sees p equal to
        // _activePlatform and falls through to ShowPlatform.
        if (_busy && p != _activePlatform)
        {
            try
            {
                int idx = Array.IndexOf(Platforms, _activePlatform);
                if (_tabs != null && idx >= 0)
                    _tabs.SelectedIndex = idx;
            }
            catch { }

            SetStatus("正在查询，请稍候再切换平台");
            return;
        }

        AttachPageToSelectedTab();
        ShowPlatform(p);
    }

    /// <summary>
    /// prev is read before _activePlatform is overwritten so the Fragment preference is saved only
    /// when leaving telegram. Going youtube to domain keeps the saved value, since the box was
    /// already forced off.
    /// </summary>
    private static void ShowPlatform(string platform)
    {
        string prev = _activePlatform;
        _activePlatform = platform;

        var (title, body) = HelpFor(platform);
        if (_helpTitle != null) _helpTitle.Text = title;
        if (_helpLabel != null) _helpLabel.Text = body;
        if (_importTip != null) _importTip.Text = ImportTip(platform);

        if (_resultHost != null && Panels.TryGetValue(platform, out var panel))
            _resultHost.Content = panel.Root;

        if (_fragCheck != null && _fragHost != null)
        {
            if (platform == "telegram")
            {
                _fragCheck.IsChecked = _tgFragPref;
                _fragHost.Content = _fragCheck;
            }
            else
            {
                if (prev == "telegram") _tgFragPref = _fragCheck.IsChecked ?? false;
                // Cleared as well as hidden, so the box reads as unchecked on every non-telegram
                // platform.
                _fragCheck.IsChecked = false;
                _fragHost.Content = new Border();
            }
        }

        SetStatus("当前平台：" + platform);
    }

    private static ResultPanels CurrentPanels() => Panels.TryGetValue(_activePlatform, out var p) ? p : Panels["telegram"];

    /// <summary>
    /// async void click handler, so every step sits inside the try and a failure ends up as a
    /// status message.
    /// </summary>
    private static async void OnImport()
    {
        if (_busy) { SetStatus("正在忙，请稍候"); return; }

        try
        {
            string title = _activePlatform switch
            {
                "domain" => "导入域名列表",
                "youtube" => "导入 YouTube 列表",
                "x" => "导入 X 用户名列表",
                "instagram" => "导入 Instagram 用户名列表",
                _ => "导入 Telegram 用户名列表"
            };

            // The dialog opens in output/, created first so it exists; results are written
            // elsewhere, in query_output/.
            string outDir = GenOutputDir();
            Directory.CreateDirectory(outDir);

            var opts = new OpenFileDialogOptions
            {
                Owner = _window,
                Title = title,
                InitialDirectory = outDir,
                Filters = new[] { new FileFilter("Text", new[] { "*.txt" }), new FileFilter("All", new[] { "*.*" }) }
            };

            // ConfigureAwait(true) resumes on the UI thread, which the panel and status updates
            // after each await require.
            string? path = await FileDialog.OpenFileAsync(opts, default).ConfigureAwait(true);
            if (string.IsNullOrEmpty(path)) return;

            // The slug comes from the chosen file name, e.g. names.txt gives "names", and is set
            // before the file is read.
            _ruleSlug = SanitizeFileStem(Path.GetFileNameWithoutExtension(path));
            SetStatus("导入解析中…");

            // Captured so parsing uses the platform that was active when the dialog opened.
            string platform = _activePlatform;
            string text = await File.ReadAllTextAsync(path, Encoding.UTF8).ConfigureAwait(true);
            var names = ParseImportLines(platform, text);
            names = SortNames(names);

            var panels = CurrentPanels();
            // ClearAll then SetPending replaces every column with the imported list.
            panels.ClearAll();
            panels.SetPending(names);
            SetStatus($"已导入 {names.Count} 条 → {_ruleSlug}");
        }
        catch (Exception ex)
        {
            SetStatus("导入失败：" + ex.Message);
        }
    }

    /// <summary>
    /// Pending lines may have been pasted or edited by hand, so they are normalized again, empty
    /// results dropped and case-insensitive duplicates removed; "Alice", "alice" and "" leave one
    /// name.
    /// </summary>
    private static void OnStartQuery()
    {
        if (_busy) { SetStatus("正在忙，请稍候"); return; }

        var panels = CurrentPanels();
        var rawLines = panels.GetPendingLines()
            .Select(NormalizeCurrent)
            .Where(s => !string.IsNullOrEmpty(s))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        if (rawLines.Count == 0)
        {
            SetStatus("请先点「导入列表」，或在「待查询列表」粘贴内容");
            return;
        }

        // skipped counts lines that fail the platform rules after deduplication, e.g. 10 lines
        // with 3 invalid leave 7 names and skipped 3.
        var names = rawLines.Where(n => ValidationErrorCurrent(n) == null).ToList();
        int skipped = rawLines.Count - names.Count;
        if (names.Count == 0)
        {
            SetStatus($"列表 {rawLines.Count} 条均不符合当前平台规则");
            return;
        }

        // Sorted again, since pasted lines are in any order, and written back so the pending
        // column shows exactly what will be checked.
        names = SortNames(names);

        panels.ClearAll();
        panels.SetPending(names);

        // State is set on the UI thread before the background task starts, so a second click sees
        // _busy at once.
        _busy = true;
        _done = 0;
        _total = names.Count;
        if (_progress != null) _progress.Value = 0;
        SetStatus(skipped > 0
            ? $"已跳过 {skipped} 条不合规，开始查询 {names.Count} 条…"
            : $"查询中 0/{names.Count}");

        _control = new ProbeControl();
        _cts = new CancellationTokenSource();

        // Settings are copied into locals here so the background task never reads controls or
        // statics that a tab change or restart could alter mid-run.
        var ctrl = _control;
        var token = _cts.Token;
        bool autoSave = _autoSave?.IsChecked == true;
        bool autoScroll = _autoScroll?.IsChecked == true;
        string platform = _activePlatform;
        string slug = _ruleSlug;

        // Missing controls fall back to the Build defaults, and Math.Max keeps at least one worker
        // and no negative delay or retry count.
        int workers = Math.Max(1, (int?)_threads?.Value ?? 32);
        double delay = Math.Max(0, _delay?.Value ?? 0.4);
        // Fragment checking is only passed for telegram, whatever the hidden box holds.
        bool frag = platform == "telegram" && _fragCheck?.IsChecked == true;
        int retries = Math.Max(0, (int?)_retries?.Value ?? 2);

        _ = Task.Run(async () =>
        {
            bool failed = false;
            try
            {
                // The checker calls onRow once per result from its own threads; PostResult moves
                // each one onto the UI thread.
                Action<CheckResult> onRow = row => PostResult(panels, row, autoScroll, token);

                // A platform key with no case here runs no checker, and the run finishes straight
                // away.
                switch (platform)
                {
                    case "telegram":
                        await TelegramChecker.CheckManyAsync(names, workers, delay, frag, retries, ctrl, onRow, token).ConfigureAwait(false);
                        break;
                    case "youtube":
                        await YtChecker.CheckManyAsync(names, workers, delay, retries, ctrl, onRow, token).ConfigureAwait(false);
                        break;
                    case "domain":
                        await DomainChecker.CheckManyAsync(names, workers, delay, retries, ctrl, onRow, token).ConfigureAwait(false);
                        break;
                    case "x":
                        await XChecker.CheckManyAsync(names, workers, delay, retries, ctrl, onRow, token).ConfigureAwait(false);
                        break;
                    case "instagram":
                        await IgChecker.CheckManyAsync(names, workers, delay, retries, ctrl, onRow, token).ConfigureAwait(false);
                        break;
                }

                // Auto-save runs only when the checker returns normally. Cancellation and errors
                // skip it. Results reach the panels through the UI queue, so the save first waits
                // behind the ones already posted.
                if (autoSave)
                {
                    // RunContinuationsAsynchronously keeps the code after the await from running
                    // inline inside the UI callback that calls SetResult.
                    var applied = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
                    Ui(applied.SetResult);
                    await applied.Task.ConfigureAwait(false);
                    // If 重新开始 cancelled the run during the wait, the save is skipped.
                    token.ThrowIfCancellationRequested();
                    await SaveResultsAsync(panels, platform, slug).ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                // Tells the finishing callback to keep the failure message instead of the final
                // count.
                failed = true;
                Ui(() => SetStatus("查询失败：" + ex.Message));
            }
            finally
            {
                // Runs on the UI thread whatever the outcome, unless a newer run has started since
                // 重新开始 stopped this one: clears _busy, sets the bar to 100 and shows the final
                // count, or leaves the failure message in place.
                Ui(() =>
                {
                    if (_control != ctrl) return;
                    _busy = false;
                    if (_progress != null) _progress.Value = 100;
                    if (!failed) SetStatus($"完成 {_done}/{_total}");
                });
            }
        }, token);
    }

    /// <summary>
    /// Stops and cancels any current run, then gathers every name from the pending list and all
    /// result columns back into pending, taking only the part before a tab in result lines;
    /// "coolname" in pending and in Free gives one line after the case-insensitive dedupe.
    /// </summary>
    private static void OnRestart()
    {
        if (_busy)
        {
            _control?.Stop();
            _cts?.Cancel();
        }

        var panels = CurrentPanels();
        var lines = panels.GetPendingLines().ToList();
        AppendPanelLines(panels.Free, lines);
        AppendPanelLines(panels.Frag, lines);
        AppendPanelLines(panels.Taken, lines);
        AppendPanelLines(panels.Fail, lines);
        lines = lines.Distinct(StringComparer.OrdinalIgnoreCase).ToList();

        panels.ClearAll();
        panels.SetPending(lines);

        // Cleared at once, so a new run can start without waiting for the cancelled task to
        // finish.
        _busy = false;
        SetStatus($"已重置为 {lines.Count} 条，可再次开始查询");
    }

    private static void OnOpenOutputDir()
    {
        try
        {
            string dir = QueryOutputDir();
            Directory.CreateDirectory(dir);
            // Explorer is started with the directory quoted, so paths containing spaces stay one
            // argument.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("explorer.exe", $"\"{dir}\"") { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            SetStatus("打开目录失败：" + ex.Message);
        }
    }

    /// <summary>
    /// Exports the current platform's panels with the last slug, whether or not a run is in
    /// progress; ConfigureAwait(true) lets the status update run on the UI thread.
    /// </summary>
    private static async void OnExport()
    {
        try
        {
            await SaveResultsAsync(CurrentPanels(), _activePlatform, _ruleSlug).ConfigureAwait(true);
            SetStatus("已导出到 query_output 目录");
        }
        catch (Exception ex)
        {
            SetStatus("导出失败：" + ex.Message);
        }
    }

    /// <summary>
    /// _done and _total are only changed inside Ui callbacks, so no locking is used. For example, 3
    /// of 8 done gives 37.5. The _total &gt; 0 check avoids dividing by zero, and Math.Min caps the
    /// value at 100. Results that arrive after 重新开始 stopped their run are dropped, since OnRestart
    /// has already gathered the names back into the pending list.
    /// </summary>
    private static void PostResult(ResultPanels panels, CheckResult row, bool autoScroll, CancellationToken token)
    {
        Ui(() =>
        {
            if (token.IsCancellationRequested) return;
            panels.ApplyResult(row.Name, row.Status, autoScroll);
            _done++;
            if (_progress != null && _total > 0)
                _progress.Value = Math.Min(100, 100.0 * _done / _total);
            SetStatus($"查询中 {_done}/{_total}");
        });
    }

    /// <summary>
    /// Writes one file per column into query_output/&lt;platform&gt;, named
    /// &lt;slug&gt;_&lt;column&gt;_&lt;stamp&gt;.txt; the stamp has second resolution, so two saves
    /// in the same second use the same names.
    /// </summary>
    private static async Task SaveResultsAsync(ResultPanels panels, string platform, string slug)
    {
        string root = QueryOutputDir();
        string dir = Path.Combine(root, platform);
        Directory.CreateDirectory(dir);
        string stamp = DateTime.Now.ToString("yyyyMMdd_HHmmss");

        await File.WriteAllTextAsync(Path.Combine(dir, $"{slug}_pending_{stamp}.txt"), panels.Preview.Text ?? "", Encoding.UTF8).ConfigureAwait(false);
        await File.WriteAllTextAsync(Path.Combine(dir, $"{slug}_free_{stamp}.txt"), panels.Free.Text ?? "", Encoding.UTF8).ConfigureAwait(false);
        // Only telegram panels have a Frag column, so only they produce a fragment file.
        if (panels.Frag != null)
            await File.WriteAllTextAsync(Path.Combine(dir, $"{slug}_fragment_{stamp}.txt"), panels.Frag.Text ?? "", Encoding.UTF8).ConfigureAwait(false);
        await File.WriteAllTextAsync(Path.Combine(dir, $"{slug}_taken_{stamp}.txt"), panels.Taken.Text ?? "", Encoding.UTF8).ConfigureAwait(false);
        await File.WriteAllTextAsync(Path.Combine(dir, $"{slug}_fail_{stamp}.txt"), panels.Fail.Text ?? "", Encoding.UTF8).ConfigureAwait(false);
    }

    /// <summary>
    /// The URL comes from the sponsor_url setting or its default. No-cache headers and a timestamp
    /// query ask for a fresh copy, and the request times out after 15 seconds. Whitespace-only
    /// replies keep the current text, and any error is swallowed.
    /// </summary>
    private static async Task FetchSponsorAsync()
    {
        try
        {
            string url = ResolveSponsorUrl();
            using var http = new HttpClient();
            http.Timeout = TimeSpan.FromSeconds(15);
            http.DefaultRequestHeaders.CacheControl = new CacheControlHeaderValue
            {
                NoCache = true,
                NoStore = true
            };
            // Appends the current Unix seconds as a query value, so each start requests a
            // different URL.
            string cacheBust = $"{url}?t={DateTimeOffset.UtcNow.ToUnixTimeSeconds()}";

            string text = await http.GetStringAsync(cacheBust).ConfigureAwait(false);
            if (!string.IsNullOrWhiteSpace(text))
                Ui(() => _sponsorAds?.SetText(text.Trim()));
        }
        catch { }
    }

    private static string ResolveSponsorUrl() => Probe.Setting("sponsor_url", "https://sponsor.example/sponsor.txt");

    /// <summary>
    /// Selected index 1 means Z→A; either way the comparison ignores case and a new list is
    /// returned.
    /// </summary>
    private static List<string> SortNames(List<string> names)
    {
        bool desc = _order?.SelectedIndex == 1;
        return desc
            ? names.OrderByDescending(x => x, StringComparer.OrdinalIgnoreCase).ToList()
            : names.OrderBy(x => x, StringComparer.OrdinalIgnoreCase).ToList();
    }

    /// <summary>
    /// Both directories sit under the application's base directory: output/ is the import dialog's
    /// start folder and query_output/ holds results.
    /// </summary>
    internal static string GenOutputDir() => Path.Combine(AppContext.BaseDirectory, "output");
    private static string QueryOutputDir() => Path.Combine(AppContext.BaseDirectory, "query_output");

    /// <summary>
    /// Splitting on CR and LF with empty entries removed treats CRLF as one break and drops blank
    /// lines. Lines starting with # are skipped, and the others are normalized and validated for
    /// the given platform. Distinct keeps the first of names that differ only in case, e.g. "abc"
    /// before "ABC".
    /// </summary>
    private static List<string> ParseImportLines(string platform, string text)
    {
        var names = new List<string>();
        foreach (var line in text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
        {
            var t = line.Trim();
            if (t.Length == 0 || t.StartsWith('#')) continue;
            t = NormalizeFor(platform, t);
            if (string.IsNullOrEmpty(t)) continue;
            if (ValidationErrorFor(platform, t) != null) continue;
            names.Add(t);
        }
        return names.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
    }

    /// <summary>
    /// Both helpers read _activePlatform at call time, so callers must run while the intended
    /// platform is active.
    /// </summary>
    private static string NormalizeCurrent(string s) => NormalizeFor(_activePlatform, s);
    private static string? ValidationErrorCurrent(string s) => ValidationErrorFor(_activePlatform, s);

    /// <summary>
    /// An unknown platform is only trimmed, and ValidationErrorFor returns null for it, so every
    /// non-empty line passes.
    /// </summary>
    private static string NormalizeFor(string platform, string s) => platform switch
    {
        "telegram" => TelegramRules.Normalize(s),
        "youtube" => YtRules.Normalize(s),
        "domain" => DomainRules.Normalize(s),
        "x" => XRules.Normalize(s),
        "instagram" => IgRules.Normalize(s),
        _ => s.Trim()
    };

    private static string? ValidationErrorFor(string platform, string s) => platform switch
    {
        "telegram" => TelegramRules.ValidationError(s),
        "youtube" => YtRules.ValidationError(s),
        "domain" => DomainRules.ValidationError(s),
        "x" => XRules.ValidationError(s),
        "instagram" => IgRules.ValidationError(s),
        _ => null
    };

    /// <summary>
    /// Each character the OS forbids in file names becomes '_', e.g. "a:b" gives "a_b" on Windows;
    /// an empty or whitespace-only stem becomes "list".
    /// </summary>
    internal static string SanitizeFileStem(string stem)
    {
        foreach (char c in Path.GetInvalidFileNameChars())
            stem = stem.Replace(c, '_');
        return string.IsNullOrWhiteSpace(stem) ? "list" : stem.Trim();
    }

    /// <summary>
    /// A null box, such as Frag on four-column platforms, adds nothing. Each line keeps only the
    /// text before its first tab, e.g. "coolname\tnote" gives "coolname".
    /// </summary>
    private static void AppendPanelLines(MultiLineTextBox? box, List<string> lines)
    {
        if (box == null) return;
        foreach (var line in (box.Text ?? "").Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            string name = line.Split('\t')[0].Trim();
            if (!string.IsNullOrEmpty(name)) lines.Add(name);
        }
    }

    /// <summary>
    /// With a dispatcher the action is queued and this returns at once; without one the action runs
    /// inline on the caller's thread.
    /// </summary>
    private static void Ui(Action action)
    {
        var dispatcher = Application.Current?.Dispatcher;
        if (dispatcher != null)
            dispatcher.BeginInvoke(action);
        else
            action();
    }

    /// <summary>
    /// Touches a control, so background code reaches it only through Ui.
    /// </summary>
    private static void SetStatus(string text)
    {
        if (_statusLabel != null) _statusLabel.Text = text;
    }

    /// <summary>
    /// Unknown platforms get an empty tip.
    /// </summary>
    private static string ImportTip(string platform) => platform switch
    {
        "telegram" => "导入 txt：每行一个用户名，不要带 @（例：coolname）",
        "youtube" => "导入 txt：每行一个频道名，不要带 @（正确：10086；错误：@10086）",
        "domain" => "导入 txt：每行一个完整域名，不要带 http://（例：example.com）",
        "x" => "导入 txt：每行一个 X 用户名，不要带 @（例：elonmusk；规则 4–15 位）",
        "instagram" => "导入 txt：每行一个 Instagram 用户名，不要带 @（例：natgeo）",
        _ => ""
    };

    /// <summary>
    /// Shown from Build until FetchSponsorAsync gets a non-blank reply.
    /// </summary>
    private static string SponsorDefault() =>
        "有钱大家赚群链接： https://t.me/example_group\n" +
        "对工具改进有需求的请到群里讨论，群里有更多免费工具";

    /// <summary>
    /// Returns the bold title and scrolling body for the help box; unknown platforms get a generic
    /// title and an empty body. These texts only describe the rules and play no part in validation.
    /// </summary>
    private static (string Title, string Body) HelpFor(string platform) => platform switch
    {
        "telegram" => ("Telegram 使用说明", "平台：Telegram 用户名\n\n" +
            "使用说明\n" +
            "  · 导入 txt：每行一个用户名，不要带 @\n" +
            "    例：coolname\n" +
            "  · 对应链接：https://t.me/coolname\n" +
            "  · 可勾选「查 Fragment」区分可购买号\n" +
            "  · 结果栏：待查询 / 未注册 / 可购买 / 已注册 / 查询失败\n" +
            "  · 导入默认打开生成目录 output/；查询结果在 query_output/\n\n" +
            "用户名规则\n" +
            "  · 长度：5–32\n" +
            "  · 字符：仅 a-z、0-9、下划线 _\n" +
            "  · 必须以字母开头（不能数字或 _ 开头）\n" +
            "  · 不能以下划线结尾\n" +
            "  · 大小写不敏感"),
        "youtube" => ("YouTube 使用说明", "平台：YouTube 频道 @handle\n\n" +
            "使用说明\n" +
            "  · 导入 txt：每行一个频道名，不要带 @\n" +
            "    正确：10086\n    错误：@10086\n" +
            "  · 对应链接：https://www.youtube.com/@10086\n" +
            "  · 结果栏：待查询 / 未注册 / 已注册 / 查询失败\n\n" +
            "用户名（handle）规则\n" +
            "  · 长度：默认 3–30；可数字开头\n" +
            "  · 分隔符：_ - .（不能开头或结尾）\n" +
            "  · 大小写不敏感"),
        "domain" => ("域名 使用说明", "平台：域名可用性\n\n" +
            "使用说明\n" +
            "  · 导入 txt：每行一个完整域名，不要带 http://\n" +
            "    例：example.com\n" +
            "  · 探测：DNS(NS) → WHOIS → RDAP 兜底\n" +
            "  · 结果栏：待查询 / 未注册 / 已注册 / 查询失败\n\n" +
            "域名规则\n" +
            "  · 必须含后缀（如 .com / .cn）\n" +
            "  · 支持中文等 IDN（转 punycode 再查）"),
        "x" => ("X (Twitter) 使用说明", "平台：X（Twitter）用户名\n\n" +
            "使用说明\n" +
            "  · 导入 txt：每行一个用户名，不要带 @\n" +
            "    例：elonmusk\n" +
            "  · 对应链接：https://x.com/elonmusk\n" +
            "  · 结果栏：待查询 / 未注册 / 已注册 / 查询失败\n\n" +
            "用户名规则\n" +
            "  · 长度：4–15\n" +
            "  · 字符：仅字母、数字、下划线 _\n" +
            "  · 含 twitter / admin 通常不可注册"),
        "instagram" => ("Instagram 使用说明", "平台：Instagram 用户名\n\n" +
            "使用说明\n" +
            "  · 导入 txt：每行一个用户名，不要带 @\n" +
            "    例：natgeo\n" +
            "  · 对应链接：https://www.instagram.com/natgeo/\n" +
            "  · 结果栏：待查询 / 未注册 / 已注册 / 查询失败\n\n" +
            "用户名规则\n" +
            "  · 长度：1–30\n" +
            "  · 字符：字母、数字、点 .、下划线 _\n" +
            "  · 不能以点结尾或连续 .."),
        _ => ("使用说明", "")
    };
}
