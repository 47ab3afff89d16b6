/*
 * Runs under Avalonia's headless platform, registered through the assembly attribute and
 * HeadlessApp. Tests how ResultPanels keeps a pending list and moves each result into the Free,
 * Frag, Taken or Fail column by its status.
 */
using Avalonia;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Meltanex.MewUI.Ui;
using Velmetia.MewUI;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(Meltanex.MewUI.Tests.HeadlessApp))]

namespace Meltanex.MewUI.Tests;

public static class HeadlessApp
{
    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<AvaloniaHost>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
}

public class ResultPanelsTests
{
    [AvaloniaFact]
    public void Pending_list_drops_duplicates_blanks_and_comments()
    {
        var panels = ResultPanels.CreateFour("x");
        // JACK is dropped as a case-insensitive duplicate of jack.
        panels.SetPending(["jack", "JACK", "nasa"]);
        Assert.Equal(["jack", "nasa"], panels.GetPendingLines());

        // CRLF and LF breaks, blank lines and comment lines (even indented ones) are all ignored,
        // and entries are trimmed.
        panels.Preview.Text = "  one \r\n\r\n# note\n  # also\ntwo";
        Assert.Equal(["one", "two"], panels.GetPendingLines());
    }

    [AvaloniaFact]
    public void Results_move_out_of_pending_into_their_columns()
    {
        var tg = ResultPanels.CreateTelegram();
        // Frag1 is removed from pending by the lowercase result frag1, so matching ignores case.
        tg.SetPending(["free1", "Frag1", "taken1", "bad1", "left"]);
        tg.ApplyResult("free1", "free", true);
        tg.ApplyResult("frag1", "fragment", true);
        tg.ApplyResult("taken1", "taken", true);
        tg.ApplyResult("bad1", "error", true);

        Assert.Equal(["left"], tg.GetPendingLines());
        Assert.Equal("free1", tg.Free.Text!.Trim());
        Assert.Equal("frag1", tg.Frag!.Text!.Trim());
        Assert.Equal("taken1", tg.Taken.Text!.Trim());
        // Failed entries are written as the name, a tab, then the status.
        Assert.Equal("bad1\terror", tg.Fail.Text!.Trim());

        var four = ResultPanels.CreateFour("youtube");
        four.ApplyResult("listed", "fragment", false);
        // Status matching is case-sensitive: Free goes to Fail. Panels without a Frag column put
        // fragment into Taken.
        four.ApplyResult("odd", "Free", false);
        Assert.Null(four.Frag);
        Assert.Equal("listed", four.Taken.Text!.Trim());
        Assert.Equal("odd\tFree", four.Fail.Text!.Trim());

        tg.ClearAll();
        // ClearAll leaves the Frag column empty rather than null.
        Assert.Equal("", tg.Frag.Text);
        Assert.Empty(tg.GetPendingLines());
    }
}
