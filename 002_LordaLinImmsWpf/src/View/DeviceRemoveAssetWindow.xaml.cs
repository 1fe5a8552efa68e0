/*
 * A modal window registered as DeviceRemoveAssetWindow, the same id that the remove-asset form
 * view names for its content. Beyond loading its XAML, it takes all behaviour from BaseFormWindow.
 */
namespace LordaLin.Imms.Wpf.View
{
    using System.Reactive.Disposables;
    using System.Windows;
    using System.Windows.Controls;
    using Models;
    using LordaLin.Imms.Wpf.Utilities;
    using ReactiveUI;
    using ViewModels;
    using Utilities;

    [WindowPresentation(
        WindowId = "DeviceRemoveAssetWindow",
        Modal = true)]
    public partial class DeviceRemoveAssetWindow : BaseFormWindow<DeviceRemoveAssetViewModel>
    {
        public DeviceRemoveAssetWindow()
        {
            InitializeComponent();
        }
    }
}
