using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;

namespace LordaLin.Imms.Wpf.View;

/// <summary>
/// Asks for the torque value by hand when a form task is completed without a wrench reading.
/// </summary>
[WindowPresentation(WindowId = nameof(BteManualTorqueEntryWindow), Modal = true)]
public sealed partial class BteManualTorqueEntryWindow : WindowView<BteManualTorqueEntryViewModel>
{
    public BteManualTorqueEntryWindow()
    {
        InitializeComponent();
    }
}
