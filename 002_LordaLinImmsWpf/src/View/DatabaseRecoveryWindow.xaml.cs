using System.Reactive.Disposables;
using LordaLin.Imms.Client;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Controls;
using LordaLin.Imms.Wpf.Utilities;

namespace LordaLin.Imms.Wpf.View;

/// <summary>
/// Interaction logic for DatabaseRecoveryWindow.xaml
/// </summary>
[WindowPresentation(WindowId = "DatabaseRecoveryWindow", Modal = true)]
public sealed partial class DatabaseRecoveryWindow : HeadlessToolWindowView<DatabaseRecoveryViewModel>
{
    /// <summary>
    /// This window declares no UI of its own; its behaviour comes from the headless tool window
    /// base and its view model.
    /// </summary>
    public DatabaseRecoveryWindow()
    {
        InitializeComponent();
    }
}
