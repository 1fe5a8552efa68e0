/*
 * Lists a device's connections and opens the details of a connected device when one is picked. The
 * list is filled from the first non-null model's Connections through the local connections
 * collection. A selection handler on the list compares items by Id and passes each pick to
 * ShowConnectedDeviceDetailsCommand.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Controls;
using DynamicData.Binding;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using ReactiveUI;
using Telerik.Windows.Input.Touch;

namespace LordaLin.Imms.Wpf.View;

public partial class DeviceDetailsConnectionsView : UserControlView<DeviceDetailsConnectionsViewModel>
{
    private readonly IObservableCollection<DeviceConnectionListModel> connections = new ObservableCollectionExtended<DeviceConnectionListModel>();
    private readonly RadListBoxSelectionHandler<DeviceConnectionListModel> selectionHandler;
    
    public DeviceDetailsConnectionsView()
    {
        InitializeComponent();
        
        // Created in the constructor because it only needs the list control; two items count as
        // equal when their Ids match, including when both are null.
        selectionHandler = new RadListBoxSelectionHandler<DeviceConnectionListModel>(ConnectionsList, (x, y) => x?.Id == y?.Id, false);
        
        // Sets fast swipe scrolling for touch input on the list.
        TouchManager.SetScrollViewerSwipeMode(ConnectionsList, ScrollViewerSwipeMode.Fast);

    }

    protected override void OnViewModelChanged(CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);
        
        SectionHeader.SetHeader(AppResources.AssemblyConnections);

        ConnectionsList.ItemsSource = connections;
        // Set again on every view model change; the callback reads ViewModel when it runs, so it
        // reaches the current one.
        selectionHandler.SelectionChanged = model => ViewModel?.ShowConnectedDeviceDetailsCommand.InvokeCommand(model.Id);

        if(ViewModel is not { } viewModel)
            return;

        // Take(1) binds only the first non-null model, so a later replacement of Model is not
        // followed; the binding ends with these disposables.
        viewModel.WhenAnyValue(vm => vm.Model)
            .Where(model => model != null)
            .Take(1)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(
                model => model!
                    .Connections
                    .BindOnMainThread(connections, disposables)).DisposeWith(disposables);
    }
}
