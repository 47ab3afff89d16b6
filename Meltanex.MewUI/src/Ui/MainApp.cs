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
        Window w = null;

        var window = new Window()
            .Ref(out w)
            .Title("有钱大家赚工具  v1.3.0")
            .Resizable(windowWidth: 1280, windowHeight: 820)
            .Padding(10)
            .Content(new TabControl()
                .Tab("字典生成",  GenPage.Build(w))
                .Tab("靓号查询",  QueryPage.Build(w)));

        var ico = AppIcon.TryLoad();
        if (ico is not null) window.Icon(ico);

        return w;
    }
}
