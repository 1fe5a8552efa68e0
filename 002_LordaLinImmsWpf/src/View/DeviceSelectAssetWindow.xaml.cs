/*
 * A modal window registered as DeviceSelectAssetWindow, which is the window the select-asset form
 * view targets. Apart from loading its XAML, all of its behaviour comes from BaseFormWindow.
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
        WindowId = "DeviceSelectAssetWindow",
        Modal = true)]
    public partial class DeviceSelectAssetWindow : BaseFormWindow<DeviceSelectAssetViewModel>
    {
        public DeviceSelectAssetWindow()
        {
            InitializeComponent();
        }
    }
}
