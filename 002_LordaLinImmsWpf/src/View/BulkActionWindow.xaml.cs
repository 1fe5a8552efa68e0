/*
 * Hosts bulk-action content in a modal window owned by the main window. On disposal it detaches
 * the hosted content from its presenter, disposes that content if it is disposable, and then
 * disposes itself.
 */
using System;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using System.Windows;
using System.Windows.Controls;

namespace LordaLin.Imms.Wpf.View;

/// <summary>
/// Interaction logic for BulkActionWindow.xaml
/// </summary>
[WindowPresentation(WindowId = "BulkActionWindow.BulkActionContent", Modal = true, OwnerId = "MainWindow")]
public sealed partial class BulkActionWindow : WindowView<BulkActionViewModel>
{
    public BulkActionWindow()
    {
        InitializeComponent();
    }

    public override void Dispose()
    {
        object content = BulkActionContent.Content;
        BulkActionContent.Content = null;

        (content as IDisposable)?.Dispose();

        base.Dispose();
    }
}
