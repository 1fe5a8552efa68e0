using LordaLin.Imms.ViewModels;
using System.Windows.Controls;
using System.Windows.Markup;

namespace LordaLin.Imms.Wpf.View;

public sealed partial class ExportCsvSettingsView : UserControlView<ExportCsvSettingsViewModel>, IComponentConnector
{
    /// <summary>
    /// Has no bindings of its own; the view exists so the CSV tab shows its view model in the
    /// shared tab layout.
    /// </summary>
    public ExportCsvSettingsView()
    {
        InitializeComponent();
    }
}
