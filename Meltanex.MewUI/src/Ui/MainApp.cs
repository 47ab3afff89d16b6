using Velmetia.MewUI;
using Velmetia.MewUI.Controls;

namespace Meltanex.MewUI.Ui;

/// <summary>
/// Composition root for the MewUI shell:
/// window + icon + TabControl with the two shipping tools.
/// </summary>
internal static class MainApp
{
    public static Window Create()
    {
        Window w = null!;

        new Window()
            .Ref(out w)
            .Title($"{AppInfo.AppName}  v{AppInfo.AppVersion}")
            .Resizable(windowWidth: 1280, windowHeight: 820)
            .Padding(10)
            .Content(new TabControl()
                .Tab("字典生成",  GenPage.Build(w))
                .Tab("靓号查询",  QueryPage.Build(w)));

        var ico = AppIcon.TryLoad();
        if (ico is not null) w.Icon(ico);

        return w;
    }
}
