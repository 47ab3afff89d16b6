/*
 * Loads the app icon by trying an exact manifest resource name, then any resource whose name ends
 * in app.ico, then two files under the app's base directory. Exceptions while reading resources
 * are swallowed so the file lookup still runs, and null means nothing was found.
 */
using System.Reflection;
using Velmetia.MewUI;

namespace Meltanex.MewUI;

internal static class AppIcon
{
    private const string ResourceName = "Meltanex.MewUI.assets.app.ico";

    /// <summary>
    /// Embedded app icon for bundled builds; disk copy for dev runs (next to exe or in <c>assets/</c> beside it).
    /// </summary>
    public static IconSource? TryLoad()
    {
        try
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            using Stream? rs = asm.GetManifestResourceStream(ResourceName);
            if (rs is not null)
            {
                using var ms = new MemoryStream();
                rs.CopyTo(ms);
                return IconSource.FromBytes(ms.ToArray());
            }

            // This fallback covers an icon embedded under a different prefix. The first
            // case-insensitive match in resource-name order wins.
            string? alt = asm.GetManifestResourceNames()
                .FirstOrDefault(n => n.EndsWith("app.ico", StringComparison.OrdinalIgnoreCase));
            if (alt is not null)
            {
                using Stream? s = asm.GetManifestResourceStream(alt);
                if (s is not null)
                {
                    using var ms = new MemoryStream();
                    s.CopyTo(ms);
                    return IconSource.FromBytes(ms.ToArray());
                }
            }
        }
        catch
        {
        }

        // The assets subfolder comes first, so it wins when both files exist.
        string[] candidates =
        [
            Path.Combine(AppContext.BaseDirectory, "assets", "app.ico"),
            Path.Combine(AppContext.BaseDirectory, "app.ico"),
        ];
        foreach (string p in candidates)
        {
            if (File.Exists(p))
            {
                return IconSource.FromFile(p);
            }
        }

        return null;
    }
}
