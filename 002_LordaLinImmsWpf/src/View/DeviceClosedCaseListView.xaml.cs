/*
 * Shows a device's closed cases in one list under a section header. The list's ItemsSource is a
 * single collection owned by the view. Each time the view model's Model changes, the old
 * DynamicData binding from Model.Cases into that collection is dropped and a new one is attached.
 * Selecting a case calls HandleCaseClicked on the view model.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Controls;
using DynamicData;
using DynamicData.Binding;
using LordaLin.Imms.Models;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using LordaLin.Imms.Wpf.View.Layouts;
using ReactiveUI;
using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.View;

public partial class DeviceClosedCaseListView : UserControlView<DeviceClosedCaseListViewModel>
{
    /// <summary>
    /// The list always shows this collection; only the feed into it changes when the model changes.
    /// </summary>
    private readonly IObservableCollection<DeviceCaseListModel> cases = new ObservableCollectionExtended<DeviceCaseListModel>();
    public DeviceClosedCaseListView()
    {
        InitializeComponent();
    }

    protected override void OnViewModelChanged(CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);
        if (ViewModel == null)
        {
            return;
        }
        
        CaseList.ItemsSource = cases;
        
        // A SerialDisposable holds at most one live model binding. Assigning a new one disposes
        // the one before it.
        SerialDisposable modelBinding = new SerialDisposable().DisposeWith(disposables);
        ViewModel?
            .WhenAnyValue(viewModel => viewModel.SectionHeader)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(UpdateSectionHeader)
            .DisposeWith(disposables);

        ViewModel?
            .WhenAnyValue(viewModel => viewModel.Model)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(model => UpdateCases(model, modelBinding))
            .DisposeWith(disposables);
    }
    
    private void DeviceCaseListOnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        var firstItem = e.AddedItems.OfType<DeviceCaseListModel>().FirstOrDefault();
        if (firstItem != null)
        {
            ViewModel?.HandleCaseClicked(firstItem);
        }
    }

    private void UpdateSectionHeader(string header)
    {
        SectionHeader.SetHeader(header);
    }

    private void UpdateCases(DeviceClosedCaseListModel? model, SerialDisposable modelBinding)
    {
        // The old binding is dropped before clearing, so changes from the previous source can't
        // reach the collection afterwards. A null model leaves the list empty.
        modelBinding.Disposable = Disposable.Empty;
        cases.Clear();
        
        if (model == null)
        {
            return;
        }

        // Connect first sends the current items and then later changes. Bind applies them to the
        // collection on the UI thread, and Subscribe starts the flow.
        modelBinding.Disposable = model.Cases
            .Connect()
            .ObserveOn(RxApp.MainThreadScheduler)
            .Bind(cases)
            .Subscribe();
    }
}
