/*
 * Exercises DictCatalog and GenPage against a temporary root that Dispose deletes recursively.
 * xUnit builds a new class instance for each test, so every test starts with its own empty
 * directory. With no files on disk, pools come from built-in seeds. Word files written into the
 * catalog's data directory replace those seeds for any catalog created afterwards. Custom slots
 * are saved to disk and read back, and GenPage expands tag rules into every combination, writing
 * them under the application's output folder.
 */
using Meltanex.MewUI.Ui;
using Xunit;

namespace Meltanex.MewUI.Tests;

public sealed class DictTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("dict").FullName;

    public void Dispose() => Directory.Delete(_root, true);

    /// <summary>
    /// CallerFilePath fills in this source file's compile-time path, so the result is the
    /// repository's Meltanex.MewUI/data folder. This only resolves while the source tree exists at
    /// that path.
    /// </summary>
    private static string ShippedData([System.Runtime.CompilerServices.CallerFilePath] string here = "")
        => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(here)!, "../../Meltanex.MewUI/data"));

    [Fact]
    public void Pools_fall_back_to_seeds_files_replace_them_and_unknown_tags_throw()
    {
        var catalog = new DictCatalog(_root);
        Assert.Equal(Path.Combine(_root, "data"), catalog.DataDir);
        // No data files exist yet, so this count comes from the seed pool.
        Assert.Equal(23, catalog.GetPool("声母").Count);
        Assert.DoesNotContain("v", catalog.GetPool("字母"));
        // A blank tag yields an empty pool rather than throwing, unlike the unknown tag checked
        // below.
        Assert.Empty(catalog.GetPool(" "));
        Assert.Empty(catalog.GetPool("汉字拼音"));
        Assert.Contains("libai", catalog.GetPool("名人拼音"));
        Assert.Contains("李白", catalog.GetPool("名人"));
        Assert.Throws<ArgumentException>(() => catalog.GetPool("nosuchtag"));

        Directory.CreateDirectory(catalog.DataDir);
        // Only shanghai and beijing survive: the comment line, the one-letter x and the hyphenated
        // new-york are dropped, and case is folded.
        File.WriteAllText(Path.Combine(catalog.DataDir, "cities.txt"), "# c\nShanghai\nx\nnew-york\nbeijing\n");
        // Each line holds a word, a tab and tone-numbered pinyin. The second line has no pinyin
        // and is left out of both pools.
        File.WriteAllText(Path.Combine(catalog.DataDir, "chengyu.txt"), "一心一意\tyi1 xin1 yi1 yi4\n无拼音\n");
        var fresh = new DictCatalog(_root);
        Assert.Equal(["shanghai", "beijing"], fresh.GetPool("城市"));
        Assert.Equal(["一心一意"], fresh.GetPool("成语"));
        // The pinyin pool drops tone digits and spaces, so "yi1 xin1 yi1 yi4" becomes yixinyiyi.
        Assert.Equal(["yixinyiyi"], fresh.GetPool("成语拼音"));
    }

    [Fact]
    public void Custom_slot_saves_and_reads_back_with_its_label()
    {
        var catalog = new DictCatalog(_root);
        Assert.Empty(catalog.GetPool("自定义2"));
        Assert.Equal("自定义2", catalog.CustomButtonLabel(2));

        // Of six lines, three are kept: the blank line, the comment and the case-folded duplicate
        // of Foo are discarded. The 13-character label is cut to its first 12.
        int kept = catalog.SaveUserDict(2, ["Foo", "", "# note", "foo", "@Bar", "baz"], "一二三四五六七八九十壹贰叁");

        Assert.Equal(3, kept);
        Assert.Equal("一二三四五六七八九十壹贰", catalog.CustomButtonLabel(2));
        // Raw lines keep their original case and the @ prefix, while the pool below is lowercased
        // with @ removed.
        Assert.Equal(["Foo", "@Bar", "baz"], catalog.ReadCustomDictRawLines(2));
        Assert.Equal(["foo", "bar", "baz"], catalog.GetPool("自定义2"));
        // A new catalog reads the saved slot from disk, and the alternate tag reaches the same
        // slot.
        Assert.Equal(["foo", "bar", "baz"], new DictCatalog(_root).GetPool("我的字典2"));
        Assert.Throws<ArgumentOutOfRangeException>(() => catalog.SaveUserDict(7, ["a"], "x"));
    }

    [Fact]
    public void GenPage_expands_every_combination_and_writes_the_rule_file()
    {
        var catalog = new DictCatalog(_root);
        var (path, names) = GenPage.Generate(catalog, "{声母}{韵母}");

        Assert.Equal(Path.Combine(AppContext.BaseDirectory, "output", "{声母}{韵母}.txt"), path);
        Assert.Equal(catalog.GetPool("声母").Count * catalog.GetPool("韵母").Count, names.Count);
        Assert.Equal(names, File.ReadAllLines(path));
        // The first tag varies slowest: b stays fixed while the second tag's entries change.
        Assert.Equal(["ba", "bo"], names.Take(2));

        catalog.SaveUserDict(1, ["X1", "x1", "y2"], "靓号");
        var custom = GenPage.Expand(catalog, "@{自定义1}.{数字}");
        // Two distinct slot entries (X1 and x1 fold together) times ten 数字 entries gives 20. The
        // leading @ in the rule is not copied into the names.
        Assert.Equal(20, custom.Count);
        Assert.Equal(["x1.0", "y2.9"], [custom[0], custom[^1]]);
        // Leading whitespace is trimmed and an unmatched brace is kept as literal text.
        Assert.Equal(["x1-{", "y2-{"], GenPage.Expand(catalog, " {自定义1}-{"));
        Assert.Equal(["ai", "an"], GenPage.Expand(new DictCatalog(ShippedData()), "{汉字拼音}").Take(2));
    }

    [Theory]
    [InlineData("  ")]
    [InlineData("a{nosuchtag}")]
    public void GenPage_refuses_an_empty_rule_or_an_unknown_tag_and_writes_nothing(string rule)
    {
        // Predicts where Generate would write, so the test can confirm that a refused rule leaves
        // no file.
        var output = Path.Combine(AppContext.BaseDirectory, "output", QueryPage.SanitizeFileStem(rule.Trim()) + ".txt");
        Assert.Throws<ArgumentException>(() => GenPage.Generate(new DictCatalog(_root), rule));
        Assert.False(File.Exists(output));
    }
}
