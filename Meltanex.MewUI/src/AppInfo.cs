namespace Meltanex.MewUI;

/// <summary>Version and naming for the MewUI desktop app.</summary>
public static class AppInfo
{
    public const string AppName = "有钱大家赚工具";

    public const string AppVersion = "1.3.0";

    /// <summary>Shipped EXE base name (no extension) for release builds.</summary>
    public const string ExeBaseName = "yqdjz";

    public static string ExeFilename() => ExeBaseName + ".exe";
}
