/*
 * Modal export window bound to an ExportViewModel, whose layout comes from the XAML loaded in its
 * constructor.
 */
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace LordaLin.Imms.Wpf.View;

[WindowPresentation(WindowId = "ExportWindow", Modal = true)]
public partial class ExportWindow : WindowView<ExportViewModel>, IComponentConnector
{
    public ExportWindow()
    {
        InitializeComponent();
    }
}
