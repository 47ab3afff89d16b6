using Meltanex.MewUI.Ui;
using Velmetia.MewUI;

namespace Meltanex.MewUI;

internal static class Program
{
    /// <summary>
    /// COM-based dialogs such as the file picker need the UI thread in a single-threaded apartment.
    /// </summary>
    [STAThread]
    private static void Main() => Application.Run(MainApp.Create);
}
