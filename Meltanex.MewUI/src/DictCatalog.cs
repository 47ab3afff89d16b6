/*
 * Maps a tag name to a list of string fragments, drawn from text files in a resolved data
 * directory or, when a file is missing or yields nothing, from built-in seed arrays. The
 * constructor fixes the data directory once, and every loader reads paths under it. GetPool
 * dispatches each tag to a lazy loader, and each loader caches its result per catalog instance in
 * one concurrent dictionary. Six numbered custom slots have their own file format, a JSON label
 * file, and an explicit save-and-invalidate path, so edits show up on the next GetPool call.
 */
using System.Collections.Concurrent;
using System.Text.Json;

namespace Meltanex.MewUI;

/// <summary>内置词典目录。</summary>
public sealed class DictCatalog
{
    private readonly string _root;
    private readonly string _dataDir;
    /// <summary>
    /// Shared per-instance cache. Keys are a file stem for plain and geo lists, stem plus ":han",
    /// ":py" or ":lines" for the other loaders, "merge:" plus the joined tags, and "custom:N" for
    /// user slots. Entries stay until the catalog is discarded, except custom keys, which
    /// InvalidateCustomCache removes.
    /// </summary>
    private readonly ConcurrentDictionary<string, IReadOnlyList<string>> _cache = new(StringComparer.Ordinal);

    /// <summary>
    /// Custom slots are numbered 1 through this value inclusive. SaveUserDict, IsCustomTag and
    /// InvalidateCustomCache all rely on this range.
    /// </summary>
    public const int CustomSlotCount = 6;
    public const string CustomMetaName = "custom_meta.json";

    public DictCatalog(string? root = null)
    {
        // A null, empty or whitespace root falls back to the directory shipped next to the
        // executable; any other value is resolved under the given path.
        _dataDir = string.IsNullOrWhiteSpace(root) ? ResolveDataRoot() : ResolveDataDirUnder(root);
        // When the data directory has no parent, such as a filesystem root, ProjectRoot equals
        // DataDir.
        _root = Directory.GetParent(_dataDir)?.FullName ?? _dataDir;
    }

    /// <summary>数据目录的上一级目录。</summary>
    public string ProjectRoot => _root;

    public string DataDir => _dataDir;

    /// <summary>解析随程序发行的 <c>data</c> 目录。</summary>
    public static string ResolveDataRoot()
    {
        // Probes, in order, data and Data beside the executable, then the same two names three
        // levels up. The first one that exists wins.
        var baseDir = AppContext.BaseDirectory;
        var candidates = new[]
        {
            Path.Combine(baseDir, "data"),
            Path.Combine(baseDir, "Data"),
            Path.GetFullPath(Path.Combine(baseDir, "..", "..", "..", "data")),
            Path.GetFullPath(Path.Combine(baseDir, "..", "..", "..", "Data")),
        };
        foreach (var c in candidates)
        {
            if (Directory.Exists(c))
                return Path.GetFullPath(c);
        }

        // When no candidate exists, the path beside the executable is returned anyway. Later loads
        // then find no files and fall back to the seed arrays.
        return Path.GetFullPath(candidates[0]);
    }

    private static string ResolveDataDirUnder(string root)
    {
        var full = Path.GetFullPath(root);
        // The given path is treated as the data directory itself when it is named data (in any
        // letter case), or holds english_words.txt or a dicts folder.
        if (Directory.Exists(full))
        {
            var name = Path.GetFileName(full);
            if (string.Equals(name, "data", StringComparison.OrdinalIgnoreCase) ||
                File.Exists(Path.Combine(full, "english_words.txt")) ||
                Directory.Exists(Path.Combine(full, "dicts")))
            {
                return full;
            }
        }

        // Otherwise a data or Data child is looked for. For example, root /app with /app/data
        // present resolves to /app/data.
        foreach (var name in new[] { "data", "Data" })
        {
            var d = Path.Combine(full, name);
            if (Directory.Exists(d))
                return d;
        }

        // If neither child exists, the returned path may not exist either; no directory is created
        // here.
        return Path.Combine(full, "data");
    }

    public static readonly string[] Shengmu =
        ["b", "p", "m", "f", "d", "t", "n", "l", "g", "k", "h", "j", "q", "x", "zh", "ch", "sh", "r", "z", "c", "s", "y", "w"];

    public static readonly string[] Yunmu =
        ["a", "o", "e", "i", "u", "v", "ai", "ei", "ui", "ao", "ou", "iu", "ie", "ve", "er", "an", "en", "in", "un", "vn", "ang", "eng", "ing", "ong", "ia", "iao", "ian", "iang", "iong", "ua", "uo", "uai", "uan", "uang", "ue"];

    /// <summary>
    /// Holds every lowercase letter except v, so 25 entries. LettersAz below holds all 26.
    /// </summary>
    public static readonly string[] Letters = "abcdefghijklmnopqrstuwxyz".Select(c => c.ToString()).ToArray();
    public static readonly string[] LettersAz = "abcdefghijklmnopqrstuvwxyz".Select(c => c.ToString()).ToArray();
    public static readonly string[] Digits = "0123456789".Select(c => c.ToString()).ToArray();

    public static readonly string[] Nouns =
    [
        "sky", "sea", "sun", "moon", "star", "cloud", "wind", "fire", "ice", "light",
        "king", "queen", "hero", "angel", "dragon", "tiger", "wolf", "eagle", "fox", "cat",
        "dog", "bird", "fish", "bear", "lion", "horse", "deer", "duck", "swan", "shark",
        "dream", "heart", "soul", "world", "city", "home", "love", "hope", "luck", "gold",
        "silver", "stone", "river", "ocean", "forest", "garden", "castle", "tower", "bridge", "road",
        "music", "dance", "story", "magic", "power", "force", "shadow", "spirit", "legend", "myth",
        "apple", "orange", "lemon", "cherry", "peach", "berry", "mango", "grape", "melon", "banana",
    ];

    public static readonly string[] Verbs =
    [
        "run", "fly", "jump", "walk", "sing", "play", "love", "hope", "dream", "shine",
        "win", "fight", "build", "create", "seek", "find", "make", "grow", "rise", "fall",
        "open", "close", "start", "stop", "move", "push", "pull", "catch", "throw", "hold",
        "look", "watch", "listen", "speak", "write", "read", "learn", "teach", "think", "know",
    ];

    public static readonly string[] Adjectives =
    [
        "cool", "hot", "fast", "slow", "big", "small", "red", "blue", "dark", "bright",
        "lucky", "happy", "crazy", "brave", "smart", "pretty", "super", "mega", "ultra", "top",
        "wild", "calm", "soft", "hard", "rich", "poor", "free", "true", "real", "pure",
        "fresh", "sweet", "sharp", "clear", "quiet", "loud", "strong", "weak", "young", "old",
    ];

    /// <summary>
    /// Always appended after english_words.txt by LoadEnglishWords, so these words are present even
    /// when the file exists.
    /// </summary>
    private static readonly string[] EnglishSeed =
    [
        "vip", "svip", "boss", "baby", "love", "cool", "king", "queen", "god", "best",
        "top", "pro", "max", "plus", "telegram", "channel", "group", "bot", "admin", "crypto",
        "bitcoin", "btc", "eth", "token", "coin", "gamer", "hacker", "dragon", "angel", "hero",
    ];

    private static readonly string[] CitiesSeed =
    [
        "beijing", "shanghai", "tianjin", "chongqing", "guangzhou", "shenzhen",
        "hangzhou", "nanjing", "chengdu", "wuhan", "xian", "zhengzhou",
    ];

    private static readonly string[] CityAbbrSeed =
        ["bj", "sh", "tj", "cq", "gz", "sz", "hz", "nj", "cd", "wh", "xa", "zz"];

    private static readonly string[] ProvinceAbbrSeed =
    [
        "bj", "sh", "tj", "cq", "he", "sx", "nm", "ln", "jl", "hl", "js", "zj", "ah", "fj", "jx", "sd",
        "ha", "hb", "hn", "gd", "gx", "hi", "sc", "gz", "yn", "xz", "sn", "gs", "qh", "nx", "xj",
        "tw", "hk", "mo",
    ];

    private static readonly string[] CountriesSeed =
    [
        "china", "usa", "japan", "korea", "france", "germany", "italy", "spain", "canada",
        "australia", "brazil", "india", "russia", "england", "singapore",
    ];

    private static readonly string[] CountryAbbrSeed =
        ["cn", "us", "jp", "kr", "fr", "de", "it", "es", "ca", "au", "br", "in", "ru", "uk", "sg", "th", "vn", "my", "id", "ph", "mx", "tr", "hk", "tw", "mo"];

    private static readonly (string zh, string py)[] ChengyuSeed =
    [
        ("一心一意", "yixinyiyi"), ("马到成功", "madaochenggong"), ("开门见山", "kaimenjianshan"), ("一见钟情", "yijianzhongqing"),
    ];

    /// <summary>
    /// Built once per process and shared across instances, unlike the per-instance cache.
    /// </summary>
    private static IReadOnlyList<string>? _shuangpinCache;
    private static readonly object ShuangpinLock = new();

    /// <summary>
    /// Concatenates every initial with every final, then appends each final on its own. No initial
    /// is a prefix of another plus a final starting with h, and finals never begin with a
    /// consonant, so all 23×35 + 35 = 840 entries are distinct. The result is ordered by initial,
    /// with bare finals last.
    /// </summary>
    public static IReadOnlyList<string> BuildShuangpin()
    {
        // Fast path without locking. The second check inside the lock keeps two threads that raced
        // past this check from building the list twice.
        if (_shuangpinCache is not null)
            return _shuangpinCache;
        lock (ShuangpinLock)
        {
            if (_shuangpinCache is not null)
                return _shuangpinCache;

            var seen = new HashSet<string>(StringComparer.Ordinal);
            var outList = new List<string>();
            foreach (var s in Shengmu)
            {
                foreach (var y in Yunmu)
                {
                    var sp = (s + y).ToLowerInvariant();
                    if (!string.IsNullOrEmpty(sp) && seen.Add(sp))
                        outList.Add(sp);
                }
            }
            foreach (var y in Yunmu)
            {
                var sp = y.ToLowerInvariant();
                if (!string.IsNullOrEmpty(sp) && seen.Add(sp))
                    outList.Add(sp);
            }

            _shuangpinCache = outList;
            return _shuangpinCache;
        }
    }

    public IReadOnlyList<string> GetPool(string tagName)
    {
        // A null tag is treated as empty, and empty or whitespace tags yield an empty list rather
        // than an exception.
        var name = (tagName ?? "").Trim();
        if (name.Length == 0)
            return [];

        // Tag matching is exact and case-sensitive after trimming. Fixed arrays are returned
        // directly; file-backed tags go through the cache. The numbers passed to LazyGeo are
        // maximum token lengths.
        return name switch
        {
            "声母" => Shengmu,
            "韵母" => Yunmu,
            "字母" => Letters,
            "全字母" => LettersAz,
            "数字" => Digits,
            "名词" => Nouns,
            "动词" => Verbs,
            "形容词" => Adjectives,
            "双拼" => BuildShuangpin(),
            "单词" or "常见单词" => Lazy("english_words", LoadEnglishWords),
            "城市" => LazyGeo("cities", CitiesSeed, 24),
            "城市简写" => LazyGeo("city_abbr", CityAbbrSeed, 8),
            "省份简写" => LazyGeo("province_abbr", ProvinceAbbrSeed, 4),
            "国家" => LazyGeo("countries", CountriesSeed, 24),
            "国家简写" => LazyGeo("country_abbr", CountryAbbrSeed, 3),
            "成语" => LazyPairHan("chengyu", ChengyuSeed),
            "成语拼音" => LazyPairPy("chengyu", ChengyuSeed),
            "百家姓" => LazyPairHan("baijiaxing", BaijiaxingSeed),
            "百家姓拼音" => LazyPairPy("baijiaxing", BaijiaxingSeed),
            "三字经" => LazyPairHan("sanzijing", SanzijingSeed),
            "三字经拼音" => LazyPairPy("sanzijing", SanzijingSeed),
            "全汉字" => LazyLines("quanhanzi", QuanhanziSeed),
            "汉字拼音" or "全汉字拼音" => LazyLines("quanhanzi_pinyin", null),
            "简体字" => LazyLines("jianzi", JianziSeed),
            "繁体字" => LazyLines("fanzi", FanziSeed),
            "网红词" => LazyPairHan("wanghong", WanghongSeed),
            "网红词拼音" => LazyPairPy("wanghong", WanghongSeed),
            "历史人物" => LazyPairHan("lishi_renwu", LishiSeed),
            "历史人物拼音" => LazyPairPy("lishi_renwu", LishiSeed),
            "明星" => LazyPairHan("mingxing", MingxingSeed),
            "明星拼音" => LazyPairPy("mingxing", MingxingSeed),
            "网红" => LazyPairHan("wanghong_renwu", WanghongRenwuSeed),
            "网红拼音" => LazyPairPy("wanghong_renwu", WanghongRenwuSeed),
            "神话人物" => LazyPairHan("shenhua_renwu", ShenhuaSeed),
            "神话人物拼音" => LazyPairPy("shenhua_renwu", ShenhuaSeed),
            "虚构人物" => LazyPairHan("xugou_renwu", XugouSeed),
            "虚构人物拼音" => LazyPairPy("xugou_renwu", XugouSeed),
            "品牌" => LazyPairHan("pinpai", PinpaiSeed),
            "品牌拼音" => LazyPairPy("pinpai", PinpaiSeed),
            "英文品牌" => Lazy("pinpai_en", () =>
            {
                // The file is filtered like english_words.txt: lowercase a–z only, 2 to 16
                // letters.
                var fromFile = LoadWordFile("pinpai_en.txt");
                if (fromFile.Count > 0)
                    return fromFile;
                return ["apple", "samsung", "huawei", "nike", "tesla", "google"];
            }),
            "名人" => MergePools("历史人物", "明星", "网红", "神话人物", "虚构人物"),
            "名人拼音" => MergePools("历史人物拼音", "明星拼音", "网红拼音", "神话人物拼音", "虚构人物拼音"),
            _ when IsCustomTag(name, out var ci) => LoadCustomDict(ci),
            _ => throw new ArgumentException($"未知标签: {{{name}}}"),
        };
    }

    /// <summary>
    /// Slot files live in a dicts subfolder of the data directory, named dict1.txt to dict6.txt.
    /// </summary>
    public string CustomDictPath(int index) =>
        Path.Combine(_dataDir, "dicts", $"dict{index}.txt");

    public string CustomMetaPath() =>
        Path.Combine(_dataDir, "dicts", CustomMetaName);

    /// <summary>
    /// Returns a map from slot number as a string to its properties. A missing file, unreadable
    /// JSON, a JSON null or any read error all yield an empty map.
    /// </summary>
    public Dictionary<string, Dictionary<string, string>> LoadCustomMeta()
    {
        var path = CustomMetaPath();
        if (!File.Exists(path))
            return new Dictionary<string, Dictionary<string, string>>();
        try
        {
            var json = File.ReadAllText(path);
            return JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(json)
                   ?? new Dictionary<string, Dictionary<string, string>>();
        }
        catch
        {
            return new Dictionary<string, Dictionary<string, string>>();
        }
    }

    /// <summary>
    /// Reads the meta file on every call. A blank or missing label falls back to 自定义N, and longer
    /// labels are cut to their first 12 chars.
    /// </summary>
    public string CustomButtonLabel(int index)
    {
        var meta = LoadCustomMeta();
        if (meta.TryGetValue(index.ToString(), out var row) && row.TryGetValue("label", out var lab))
        {
            lab = (lab ?? "").Trim();
            if (lab.Length > 0)
                return lab.Length <= 12 ? lab : lab[..12];
        }
        return $"自定义{index}";
    }

    /// <summary>
    /// Returns trimmed non-empty, non-# lines exactly as stored, without tab splitting,
    /// normalisation, deduplication or caching. This differs from LoadCustomDict, which does all of
    /// those.
    /// </summary>
    public List<string> ReadCustomDictRawLines(int index)
    {
        var path = CustomDictPath(index);
        if (!File.Exists(path))
            return [];
        var outList = new List<string>();
        foreach (var line in File.ReadLines(path))
        {
            var s = line.Trim();
            if (s.Length == 0 || s.StartsWith('#'))
                continue;
            outList.Add(s);
        }
        return outList;
    }

    public int SaveUserDict(int index, IEnumerable<string> lines, string label)
    {
        // Only slots 1 to CustomSlotCount are writable; other indices throw before anything
        // touches disk.
        if (index is < 1 or > CustomSlotCount)
            throw new ArgumentOutOfRangeException(nameof(index));
        var path = CustomDictPath(index);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        var list = new List<string>();
        var seen = new HashSet<string>(StringComparer.Ordinal);
        foreach (var raw in lines)
        {
            var s = (raw ?? "").Trim();
            if (s.Length == 0 || s.StartsWith('#'))
                continue;
            // Duplicates are detected by normalised form, but the trimmed original text is what
            // gets written. For example, two lines that normalise alike keep only the first.
            var n = NameRules.Normalize(s);
            if (n.Length == 0 || !seen.Add(n))
                continue;
            list.Add(s);
        }
        var title = (label ?? "").Trim();
        if (title.Length == 0)
            title = $"自定义{index}";
        // The same 12-char limit as CustomButtonLabel, so the stored label and the displayed label
        // match.
        if (title.Length > 12)
            title = title[..12];
        // The header starts with #, so every reader in this class skips it when loading.
        var head = "# " + title + "：每行一个片段（生成时会规范化）\n";
        // An empty list writes only the header; otherwise the lines are joined with \n and a
        // trailing newline is added.
        var body = string.Join("\n", list) + (list.Count > 0 ? "\n" : "");
        File.WriteAllText(path, head + body, new System.Text.UTF8Encoding(false));
        // Other slots' labels are kept by read-modify-write. If the existing meta cannot be
        // parsed, LoadCustomMeta gives an empty map, so the rewritten file then holds only this
        // slot.
        var meta = LoadCustomMeta();
        meta[index.ToString()] = new Dictionary<string, string> { ["label"] = title };
        var metaPath = CustomMetaPath();
        Directory.CreateDirectory(Path.GetDirectoryName(metaPath)!);
        var opt = new JsonSerializerOptions { WriteIndented = true };
        File.WriteAllText(metaPath, JsonSerializer.Serialize(meta, opt) + "\n", new System.Text.UTF8Encoding(false));
        // Without this, GetPool would keep returning the list cached before the save.
        InvalidateCustomCache(index);
        return list.Count;
    }

    /// <summary>
    /// Null clears every slot; a given index clears only that slot's key. Merge and file-backed
    /// entries are untouched.
    /// </summary>
    public void InvalidateCustomCache(int? index = null)
    {
        if (index is { } i)
        {
            _cache.TryRemove($"custom:{i}", out _);
        }
        else
        {
            for (var k = 1; k <= CustomSlotCount; k++)
                _cache.TryRemove($"custom:{k}", out _);
        }
    }

    /// <summary>
    /// Loaded through GetOrAdd, so a slot file is read once until invalidated. A missing file
    /// caches an empty array, which also hides a file created later until InvalidateCustomCache
    /// runs.
    /// </summary>
    public IReadOnlyList<string> LoadCustomDict(int index)
    {
        var key = $"custom:{index}";
        return _cache.GetOrAdd(key, _ =>
        {
            var path = CustomDictPath(index);
            if (!File.Exists(path))
                return Array.Empty<string>();
            var outList = new List<string>();
            var seen = new HashSet<string>(StringComparer.Ordinal);
            foreach (var line in File.ReadLines(path))
            {
                var raw = line.Trim();
                if (raw.Length == 0 || raw.StartsWith('#'))
                    continue;
                // For tab-separated lines the text after the first tab is used, the opposite of
                // LoadLines, which keeps the text before it.
                if (raw.Contains('\t'))
                {
                    var parts = raw.Split('\t', 2);
                    raw = parts[^1].Trim();
                }
                if (raw.Length == 0)
                    continue;
                var n = NameRules.Normalize(raw);
                if (n.Length == 0 || !seen.Add(n))
                    continue;
                // The normalised form is stored, so the pool holds NameRules output rather than
                // the file text.
                outList.Add(n);
            }
            return outList;
        });
    }

    private static bool IsCustomTag(string name, out int index)
    {
        index = 0;
        // The suffix after the prefix must parse as an integer within 1–6.
        if (name.StartsWith("自定义", StringComparison.Ordinal) &&
            int.TryParse(name.AsSpan("自定义".Length), out index) &&
            index is >= 1 and <= CustomSlotCount)
            return true;
        if (name.StartsWith("我的字典", StringComparison.Ordinal) &&
            int.TryParse(name.AsSpan("我的字典".Length), out index) &&
            index is >= 1 and <= CustomSlotCount)
            return true;
        return false;
    }

    private IReadOnlyList<string> MergePools(params string[] tags)
    {
        // The key includes the tag list, so different merges are cached separately. Each member
        // pool is also cached under its own key through GetPool.
        var key = "merge:" + string.Join("|", tags);
        // GetOrAdd may run this factory more than once under contention, but only one result is
        // kept.
        return _cache.GetOrAdd(key, _ =>
        {
            var seen = new HashSet<string>(StringComparer.Ordinal);
            var outList = new List<string>();
            foreach (var tag in tags)
            {
                foreach (var item in GetPool(tag))
                {
                    if (seen.Add(item))
                        outList.Add(item);
                }
            }
            return outList;
        });
    }

    /// <summary>
    /// All file-backed pools go through here, so each key's file is read at most once per instance,
    /// ignoring races.
    /// </summary>
    private IReadOnlyList<string> Lazy(string key, Func<IReadOnlyList<string>> loader)
        => _cache.GetOrAdd(key, _ => loader());

    private IReadOnlyList<string> LazyGeo(string fileStem, string[] seed, int maxLen)
    {
        return Lazy(fileStem, () =>
        {
            var fromFile = LoadGeoTokens(fileStem + ".txt", maxLen);
            // The file replaces the seed entirely when it yields at least one token; the two are
            // never mixed.
            return fromFile.Count > 0 ? fromFile : seed;
        });
    }

    /// <summary>
    /// Returns the Han column. File entries are already unique by Han text, while seed entries are
    /// used as written.
    /// </summary>
    private IReadOnlyList<string> LazyPairHan(string fileStem, (string zh, string py)[] seed)
    {
        return Lazy(fileStem + ":han", () =>
        {
            var pairs = LoadPairs(fileStem + ".txt");
            if (pairs.Count > 0)
                return pairs.Select(p => p.zh).ToList();
            return seed.Select(p => p.zh).ToList();
        });
    }

    private IReadOnlyList<string> LazyPairPy(string fileStem, (string zh, string py)[] seed)
    {
        // Cached under a separate key from the Han list, so the same file is parsed again for this
        // view.
        return Lazy(fileStem + ":py", () =>
        {
            var pairs = LoadPairs(fileStem + ".txt");
            var src = pairs.Count > 0 ? pairs : seed.ToList();
            var outPy = new List<string>();
            var seen = new HashSet<string>(StringComparer.Ordinal);
            foreach (var (_, py) in src)
            {
                // Pinyin is deduplicated on its own, so two Han entries sharing a spelling
                // collapse. This list can be shorter than the Han list.
                if (!string.IsNullOrEmpty(py) && seen.Add(py))
                    outPy.Add(py);
            }
            return outPy;
        });
    }

    private IReadOnlyList<string> LazyLines(string fileStem, string[]? seed)
    {
        return Lazy(fileStem + ":lines", () =>
        {
            var lines = LoadLines(fileStem + ".txt");
            if (lines.Count > 0)
                return lines;
            // A null seed, as for quanhanzi_pinyin, gives an empty pool when the file is absent or
            // yields no lines.
            return seed ?? [];
        });
    }

    private IReadOnlyList<string> LoadEnglishWords()
    {
        var fromFile = LoadWordFile("english_words.txt");
        var seen = new HashSet<string>(StringComparer.Ordinal);
        var outList = new List<string>();
        // File words come first, then the seeds. Duplicates across sources are dropped, so love,
        // found in three seed arrays, appears once.
        foreach (var w in fromFile.Concat(EnglishSeed).Concat(Nouns).Concat(Verbs).Concat(Adjectives))
        {
            if (seen.Add(w))
                outList.Add(w);
        }
        return outList;
    }

    private List<string> LoadWordFile(string fileName)
    {
        var path = Path.Combine(_dataDir, fileName);
        var outList = new List<string>();
        if (!File.Exists(path))
            return outList;
        var seen = new HashSet<string>(StringComparer.Ordinal);
        foreach (var raw in File.ReadLines(path))
        {
            // Lowercasing runs before the letter check, so Apple is kept as apple while lines with
            // spaces, digits or hyphens are dropped.
            var w = raw.Trim().ToLowerInvariant();
            if (w.Length == 0 || w.StartsWith('#'))
                continue;
            if (!System.Text.RegularExpressions.Regex.IsMatch(w, "^[a-z]+$"))
                continue;
            // Words shorter than 2 or longer than 16 letters are skipped.
            if (w.Length < 2 || w.Length > 16)
                continue;
            if (seen.Add(w))
                outList.Add(w);
        }
        return outList;
    }

    private List<string> LoadGeoTokens(string fileName, int maxLen)
    {
        var path = Path.Combine(_dataDir, fileName);
        var outList = new List<string>();
        if (!File.Exists(path))
            return outList;
        var seen = new HashSet<string>(StringComparer.Ordinal);
        foreach (var raw in File.ReadLines(path))
        {
            var t = raw.Trim().ToLowerInvariant();
            if (t.Length == 0 || t.StartsWith('#'))
                continue;
            if (!System.Text.RegularExpressions.Regex.IsMatch(t, "^[a-z]+$"))
                continue;
            // The same filter as LoadWordFile, but the upper length limit comes from the caller;
            // for example, maxLen 3 keeps cn and drops chn.
            if (t.Length < 2 || t.Length > maxLen)
                continue;
            if (seen.Add(t))
                outList.Add(t);
        }
        return outList;
    }

    private List<string> LoadLines(string fileName)
    {
        var path = Path.Combine(_dataDir, fileName);
        var outList = new List<string>();
        if (!File.Exists(path))
            return outList;
        var seen = new HashSet<string>(StringComparer.Ordinal);
        foreach (var raw in File.ReadLines(path))
        {
            var line = raw.Trim();
            if (line.Length == 0 || line.StartsWith('#'))
                continue;
            // Only the text before the first tab is kept, so a line of Han, tab and pinyin yields
            // just the Han part.
            if (line.Contains('\t'))
                line = line.Split('\t', 2)[0].Trim();
            if (line.Length == 0)
                continue;
            if (seen.Add(line))
                outList.Add(line);
        }
        return outList;
    }

    private List<(string zh, string py)> LoadPairs(string fileName)
    {
        var path = Path.Combine(_dataDir, fileName);
        var outList = new List<(string zh, string py)>();
        if (!File.Exists(path))
            return outList;
        var seen = new HashSet<string>(StringComparer.Ordinal);
        foreach (var raw in File.ReadLines(path))
        {
            var line = raw.Trim();
            // Lines without a tab are ignored, since each entry needs both columns.
            if (line.Length == 0 || line.StartsWith('#') || !line.Contains('\t'))
                continue;
            var parts = line.Split('\t', 2);
            var zh = parts[0].Trim();
            // Pinyin is lowercased and then stripped of every char outside a–z, so Zhong Guo
            // becomes zhongguo.
            var py = System.Text.RegularExpressions.Regex.Replace(parts[1].Trim().ToLowerInvariant(), "[^a-z]", "");
            // Entries are unique by Han text; a later line repeating an earlier Han entry is
            // dropped even if its pinyin differs.
            if (zh.Length == 0 || py.Length == 0 || !seen.Add(zh))
                continue;
            outList.Add((zh, py));
        }
        return outList;
    }

    private static readonly (string zh, string py)[] BaijiaxingSeed =
    [
        ("赵", "zhao"), ("钱", "qian"), ("孙", "sun"), ("李", "li"),
        ("周", "zhou"), ("吴", "wu"), ("郑", "zheng"), ("王", "wang"),
    ];

    private static readonly (string zh, string py)[] SanzijingSeed =
    [
        ("人之初", "renzhichu"), ("性本善", "xingbenshan"), ("性相近", "xingxiangjin"), ("习相远", "xixiangyuan"),
    ];

    private static readonly (string zh, string py)[] WanghongSeed =
    [
        ("绝绝子", "juejuezi"), ("破防", "pofang"), ("内卷", "neijuan"), ("躺平", "tangping"),
        ("打工人", "dagongren"), ("真香", "zhenxiang"), ("拿捏", "nanie"),
    ];

    private static readonly (string zh, string py)[] LishiSeed =
    [
        ("秦始皇", "qinshihuang"), ("李白", "libai"), ("岳飞", "yuefei"),
    ];

    private static readonly (string zh, string py)[] MingxingSeed =
    [
        ("成龙", "chenglong"), ("周杰伦", "zhoujielun"), ("姚明", "yaoming"),
    ];

    private static readonly (string zh, string py)[] WanghongRenwuSeed =
    [
        ("李佳琦", "lijiaqi"), ("薇娅", "weiya"), ("董宇辉", "dongyuhui"),
    ];

    private static readonly (string zh, string py)[] ShenhuaSeed =
    [
        ("盘古", "pangu"), ("女娲", "nvwa"), ("孙悟空", "sunwukong"),
    ];

    private static readonly (string zh, string py)[] XugouSeed =
    [
        ("贾宝玉", "jiabaoyu"), ("哈利波特", "halibote"), ("路飞", "lufei"),
    ];

    private static readonly (string zh, string py)[] PinpaiSeed =
    [
        ("华为", "huawei"), ("小米", "xiaomi"), ("苹果", "pingguo"), ("腾讯", "tengxun"), ("阿里巴巴", "alibaba"),
    ];

    /// <summary>
    /// Each string is split into single-character entries, 16 each. The traditional set differs
    /// from the simplified one at matching positions.
    /// </summary>
    private static readonly string[] JianziSeed = "的一是不了在人有我他这中大来上国".Select(c => c.ToString()).ToArray();
    private static readonly string[] FanziSeed = "的一是不了在人有我他這中大來上國".Select(c => c.ToString()).ToArray();
    /// <summary>
    /// Refers to the same array instance as JianziSeed, so both pools share those entries when
    /// their files are absent.
    /// </summary>
    private static readonly string[] QuanhanziSeed = JianziSeed;
}
