/*
 * Modal headless tool window registered under the ItemPickerWindow id, the same window id that
 * ItemPickerList names in its content registration.
 */
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Controls;
using LordaLin.Imms.Wpf.Utilities;

namespace LordaLin.Imms.Wpf.View.Dialogs;

[WindowPresentation(WindowId = "ItemPickerWindow", Modal = true)]
public partial class ItemPickerDialog : HeadlessToolWindowView<ItemPickerViewModel>
{
    public ItemPickerDialog()
    {
        InitializeComponent();
    }
}
