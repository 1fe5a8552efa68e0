/*
 * Lists quick-filter states. On each view-model change it streams the view model's Items on the
 * main thread, wraps each item in a DrawingQuickFilterStateListItem and binds the rows into the
 * collection used by StateList. A row is chosen either by list selection in OnItemSelect or by the
 * row's own ItemSelectCommand, and both routes pass the row's QuickFilterStateModel to the view
 * model's SelectItemCommand.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using static LordaLin.Imms.Models.DrawingModel;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using ReactiveUI;
using UserControl = System.Windows.Controls.UserControl;
using DataObject = LordaLin.Imms.Data.DataObject;
using DynamicData;
using DynamicData.Alias;
using DynamicData.Binding;
using LordaLin.Imms.Wpf.Utilities;

namespace LordaLin.Imms.Wpf.View;

[ContentPresentation(ContentId = "DrawingQuickFilterWindow.QuickFilterListContent")]
public partial class DrawingQuickFilterStateListView : UserControlView<DrawingQuickFilterStateListViewModel>
{
    private readonly IObservableCollection<DrawingQuickFilterStateListItem> quickFilterStates
        = new ObservableCollectionExtended<DrawingQuickFilterStateListItem>();
    
    public DrawingQuickFilterStateListView()
    {
        InitializeComponent();
    }

    protected override void OnViewModelChanged(CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);
        
        // Each row captures the current ViewModel; Bind's threshold of 25 makes DynamicData apply
        // larger change sets as a single reset instead of per-item notifications.
        ViewModel?.Items
            .Connect()
            .ObserveOn(RxApp.MainThreadScheduler)
            .Transform(it => new DrawingQuickFilterStateListItem(it, ViewModel))
            .Bind(quickFilterStates, 25)
            .Subscribe()
            .DisposeWith(disposables);
        
        // The same collection instance is reassigned on every view-model change, so the list
        // always shows the latest binding.
        StateList.ItemsSource = quickFilterStates;
    }

    private void OnItemSelect(object sender, SelectionChangedEventArgs e)
    {
        // Only the model of the first added row is forwarded; if there is none, the command receives
        // null.
        var states = e.AddedItems.OfType<DrawingQuickFilterStateListItem>().FirstOrDefault()?.Model;
        ViewModel?.SelectItemCommand.InvokeCommand(states);
    }
}

/// <summary>
/// A row wrapper that pairs a model with the view model, so a command inside the row template can
/// select it without going through list selection.
/// </summary>
internal class DrawingQuickFilterStateListItem : DataObject, IDisposable
{
    private readonly DrawingQuickFilterStateListViewModel viewModel;
    private readonly CompositeDisposable disposables;

    public ReactiveCommand<Unit, Unit> ItemSelectCommand { get; }
    public QuickFilterStateModel Model { get; }

    public DrawingQuickFilterStateListItem(
        QuickFilterStateModel model,
        DrawingQuickFilterStateListViewModel viewModel
    )
    {
        Model = model;
        this.viewModel = viewModel;
        disposables = new CompositeDisposable();
        // It is created with no can-execute condition, so the row's command is not gated on any
        // state.
        ItemSelectCommand = ReactiveCommand.Create(OnItemClick);
    }

    public void Dispose()
    {
        disposables?.Dispose();
    }

    private void OnItemClick()
    {
        // This forwards the same Model that OnItemSelect would send, so both selection routes
        // reach the view model alike.
        viewModel.SelectItemCommand.InvokeCommand(Model);
    }
}
