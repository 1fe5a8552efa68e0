/*
 * Feeds the view model's items into a hierarchical picker list control and keeps that control in
 * step with the view model while the view is active. On activation it wraps each source item,
 * binds the wrappers into a local collection that serves as the list's items source, and switches
 * between the list and a progress bar from the loading flag. It also pushes the search box text
 * into the view model. Every subscription is added to the activation's disposables, so it ends on
 * deactivation.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using DynamicData.Binding;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Extensions;
using LordaLin.Imms.Wpf.View.Dialogs.Wrappers;
using LordaLin.Imms.Wpf.Utilities;
using ReactiveUI;

namespace LordaLin.Imms.Wpf.View.Dialogs;

[ContentPresentation(WindowId = "DevicePickerDialog", ContentId = "DevicePickerList")]
public sealed partial class DevicePickerList : UserControlView<DevicePickerListViewModel>
{
    /// <summary>
    /// The same instance is kept for the control's lifetime, so the list's ItemsSource can point at
    /// it on every activation.
    /// </summary>
    private readonly IObservableCollection<ItemHierarchicalPickerListItem> items =
        new ObservableCollectionExtended<ItemHierarchicalPickerListItem>();


    public DevicePickerList()
    {
        InitializeComponent();
    }
    
    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);
        
        var vm = ViewModel;
        if (vm == null)
            return;

        // Change sets are moved onto the UI thread before Transform and Bind, because WPF reads
        // the bound collection there. Each source item is wrapped together with the current view
        // model.
        vm.Items.Connect()
            .ObserveOn(RxApp.MainThreadScheduler)
            .Transform(i => new ItemHierarchicalPickerListItem(ViewModel, i))
            .Bind(items)
            .Subscribe()
            .DisposeWith(disposables);

        ItemHierarchicalPickerList.ItemList.ItemsSource = items;

        ItemHierarchicalPickerList.ItemList.ConfigureInfiniteScroll(ViewModel);

        var viewmodel = ViewModel;
        if (viewmodel == null)
            return;

        // WhenAnyValue also emits the current IsLoading value on subscribe, so the initial
        // visibility is set right away.
        viewmodel.WhenAnyValue(vm => vm.IsLoading)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(SetLoadingProgressBarVisible)
            .DisposeWith(disposables);
        
        
        if (ViewModel == null)
            return;
        
        // Every TextChanged event reads the box's whole text and assigns it to SearchText.
        Observable.FromEventPattern(ItemHierarchicalPickerList.SearchTextBox, nameof(ItemHierarchicalPickerList.SearchTextBox.TextChanged))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Select(e => ((TextBox)ItemHierarchicalPickerList.SearchTextBox).Text)
            .Subscribe(text => ViewModel.SearchText = text)
            .DisposeWith(disposables);

        ItemHierarchicalPickerList.ClearSearchButton.Click += (sender, args) => ((TextBox)ItemHierarchicalPickerList.SearchTextBox).Clear();

        // The search bar is set once per activation and is not observed afterwards.
        ItemHierarchicalPickerList.SearchBar.Visibility = ViewModel is { ShowSearch: true } ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// When loading, the list is Hidden, so it keeps its layout space, and the bar is Visible. When
    /// not loading, the list is Visible and the bar is Collapsed.
    /// </summary>
    private void SetLoadingProgressBarVisible(bool isLoading)
    {
        ItemHierarchicalPickerList.ItemList.Visibility = isLoading ? Visibility.Hidden : Visibility.Visible;
        ItemHierarchicalPickerList.ProgressBar.Visibility = isLoading ? Visibility.Visible : Visibility.Collapsed;
    }
}
