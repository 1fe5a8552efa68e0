/*
 * Modal headless tool window for ItemSortViewModel, registered under the ItemSortDialog id;
 * construction only loads the XAML.
 */
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Controls;
using LordaLin.Imms.Wpf.Utilities;

namespace LordaLin.Imms.Wpf.View.Dialogs;

[WindowPresentation(WindowId = "ItemSortDialog", Modal = true)]
public partial class ItemSortDialog : HeadlessToolWindowView<ItemSortViewModel>
{
    public ItemSortDialog()
    {
        InitializeComponent();
    }
}
