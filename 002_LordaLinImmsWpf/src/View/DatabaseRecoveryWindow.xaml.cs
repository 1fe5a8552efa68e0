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
    /// The corruption, error and recovery messages with the recovery, reset and close buttons,
    /// bound to the view model in XAML; placement comes from the headless tool window base.
    /// </summary>
    public DatabaseRecoveryWindow()
    {
        InitializeComponent();
    }
}
