/*
 * Shows the view model's problem-cause items in a hierarchical picker. On activation it mirrors
 * vm.Items into a local collection of wrapper items on the UI thread and gives that collection to
 * the picker's inner item list.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using LordaLin.Imms.Wpf.View.Dialogs.Wrappers;
using ReactiveUI;

namespace LordaLin.Imms.Wpf.View.Dialogs;

[ContentPresentation(WindowId = nameof(ProblemCausePickerDialog), ContentId = nameof(ProblemCausePickerList))]
public partial class ProblemCausePickerList : UserControlView<ProblemCausePickerListViewModel>
{
    /// <summary>
    /// Filled only by the Bind in OnActivated; the picker's item list reads from it.
    /// </summary>
    private readonly IObservableCollection<ItemHierarchicalPickerListItem> items =
        new ObservableCollectionExtended<ItemHierarchicalPickerListItem>();

    public ProblemCausePickerList()
    {
        InitializeComponent();
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);

        if (ViewModel is not { } vm)
        {
            return;
        }

        // Each change set moves to the UI thread before it is wrapped, and the subscription ends
        // when the passed disposables are disposed.
        vm.Items
            .Connect()
            .ObserveOn(RxApp.MainThreadScheduler)
            .Transform(i => new ItemHierarchicalPickerListItem(ViewModel, i))
            .Bind(items)
            .Subscribe()
            .DisposeWith(disposables);

        ItemHierarchicalPickerList.ItemList.ItemsSource = items;
    }
}
