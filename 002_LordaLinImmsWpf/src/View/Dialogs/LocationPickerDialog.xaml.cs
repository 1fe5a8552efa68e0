/*
 * Modal dialog window for picking a location, typed to LocationPickerViewModel, with window id
 * LocationPickerDialog.
 */
using System.Windows;
using LordaLin.Imms.Wpf.Controls;

using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;

namespace LordaLin.Imms.Wpf.View.Dialogs
{
    [WindowPresentation(WindowId = "LocationPickerDialog", Modal = true)]
    public partial class LocationPickerDialog : HeadlessToolWindowView<LocationPickerViewModel>
    {
        public LocationPickerDialog()
        {
            this.InitializeComponent();
        }
    }
}
