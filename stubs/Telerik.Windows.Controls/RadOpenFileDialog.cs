// Stand-in for Telerik's RadOpenFileDialog: picks files through the WPF (Win32) open-file dialog.
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls.FileDialogs;

namespace Telerik.Windows.Controls;

public class RadOpenFileDialog
{
    public ContentControl? Owner { get; set; }

    public string? Filter { get; set; }

    public string? InitialDirectory { get; set; }

    public bool Multiselect { get; set; }

    /// <summary>
    /// Ignored here, since the Win32 dialog has no layouts, while Telerik's own dialog opens in
    /// this layout.
    /// </summary>
    public LayoutType InitialSelectedLayout { get; set; }

    public bool? DialogResult { get; private set; }

    public string FileName { get; private set; } = "";

    public IEnumerable<string> FileNames { get; private set; } = Array.Empty<string>();

    public bool? ShowDialog()
    {
        var dialog = new Microsoft.Win32.OpenFileDialog
        {
            Filter = Filter ?? "",
            InitialDirectory = InitialDirectory ?? "",
            Multiselect = Multiselect,
        };
        var owner = Owner as Window ?? (Owner != null ? Window.GetWindow(Owner) : null);
        DialogResult = owner != null ? dialog.ShowDialog(owner) : dialog.ShowDialog();
        if (DialogResult == true)
        {
            FileName = dialog.FileName;
            FileNames = dialog.FileNames;
        }
        return DialogResult;
    }
}
