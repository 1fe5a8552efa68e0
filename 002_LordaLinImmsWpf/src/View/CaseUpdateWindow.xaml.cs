/*
 * Modal form window for CaseUpdateViewModel, owned by the main window, with its behaviour coming
 * from BaseFormWindow.
 */
using System.Windows;
using Telerik.Windows.Controls;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;

namespace LordaLin.Imms.Wpf.View;

[WindowPresentation(WindowId="CaseUpdateWindow", Modal=true, OwnerId = "MainWindow")]
public sealed partial class CaseUpdateWindow : BaseFormWindow<CaseUpdateViewModel> {
    public CaseUpdateWindow() {
        this.InitializeComponent();
    }
}
