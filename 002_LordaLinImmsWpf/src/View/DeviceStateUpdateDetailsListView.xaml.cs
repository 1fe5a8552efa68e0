/*
 * The content view for DeviceStateUpdateDetailsWindow, typed to its list view model. Its code adds
 * nothing beyond loading the XAML.
 */
namespace LordaLin.Imms.Wpf.View
{
    using System.Reactive.Disposables;
    using System.Windows.Controls;
    using Models;
    using LordaLin.Imms.Wpf.Utilities;
    using ReactiveUI;
    using ViewModels;
    using Utilities;

    [ContentPresentation(
        ContentId = "DeviceStateUpdateDetailsWindow.DeviceStateUpdateDetailsContent")]
    public partial class DeviceStateUpdateDetailsListView : UserControlView<DeviceStateUpdateDetailsListViewModel>
    {
        public DeviceStateUpdateDetailsListView()
        {
            InitializeComponent();
        }
    }
}
