/*
 * Modal device picker window; its behaviour comes from DevicePickerViewModel and the headless tool
 * window base class.
 */
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Controls;
using LordaLin.Imms.Wpf.Utilities;

namespace LordaLin.Imms.Wpf.View.Dialogs;

[WindowPresentation(WindowId = "DevicePickerDialog", Modal = true)]
public sealed partial class DevicePickerDialog : HeadlessToolWindowView<DevicePickerViewModel>
{
    public DevicePickerDialog() => InitializeComponent();
}
