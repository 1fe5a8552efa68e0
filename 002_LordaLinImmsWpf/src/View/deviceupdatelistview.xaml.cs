/*
 * List view for device updates: each update model becomes a new UpdateListItem that passes
 * attachment clicks to the shared handler.
 */
using System.Linq;
using System.Reactive;
using LordaLin.Imms.Models;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using LordaLin.Imms.Wpf.View.Utilities;
using ReactiveUI;

namespace LordaLin.Imms.Wpf.View;

public sealed partial class DeviceUpdateListView : BaseUpdateListView<DeviceUpdateListViewModel>
{
    public DeviceUpdateListView()
    {
        InitializeComponent();
    }

    protected override void UpdateList()
    {
        if (ViewModel?.Model == null) return;
        // Select is lazy, so the items are built when the list box enumerates the source.
        UpdateListBox.ItemsSource = ViewModel.Model.UpdateModels.Select(it => new UpdateListItem(
            it, ViewModel.FileManager, null, HandleAttachmentClicked,
            true, true));
    }
}
