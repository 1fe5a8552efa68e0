/*
 * Shows device go-to items in a Telerik list box and turns each selection into a call to the view
 * model's ItemClickedCommand. The constructor sets up a selection handler that treats items with
 * the same Id as the same item. Each time the view model changes, the item template is chosen, the
 * view's own collection becomes the list's source, and the Items of the first non-null Model are
 * bound into that collection on the main thread.
 */
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using DynamicData.Binding;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using ReactiveUI;
using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.View;

public sealed partial class GoToView : UserControlView<BaseGoToViewModel>
{
    public static readonly DependencyProperty LoadingTextProperty =
        DependencyProperty.Register(nameof(LoadingText),
            typeof(string),
            typeof(GoToView),
            new PropertyMetadata(string.Empty));

    /// <summary>
    /// Read only in OnViewModelChanged, so it must be set before the view model is assigned to take
    /// effect.
    /// </summary>
    public bool SuppressSelectedStyling { get; set; }
    
    private readonly IObservableCollection<DeviceGoToItemModel> items = new ObservableCollectionExtended<DeviceGoToItemModel>();
    
    private readonly RadListBoxSelectionHandler<DeviceGoToItemModel> selectionHandler;

    public GoToView()
    {
        InitializeComponent();
        
        // Comparing by Id keeps the selection on an item whose object is replaced by a new one
        // with the same Id.
        selectionHandler = new RadListBoxSelectionHandler<DeviceGoToItemModel>(this.ItemList, (x, y) => x?.Id == y?.Id, false);
    }

    public string LoadingText
    {
        get => (string)GetValue(LoadingTextProperty);
        set => SetValue(LoadingTextProperty, value);
    }

    protected override void OnViewModelChanged(CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);

        this.ItemList.ItemTemplate = FindResource(this.SuppressSelectedStyling ? "GoToItemTemplateWithoutSelectedStyling" : "GoToItemTemplate") as DataTemplate;
        this.ItemList.ItemsSource = items;
        
        selectionHandler.SelectionChanged = model =>
        {
            this.ViewModel?.ItemClickedCommand.InvokeCommand(model);
        };

        // Take(1) binds only the first non-null Model; a later Model is bound only after the view
        // model changes again.
        this.ViewModel
            ?.WhenAnyValue(vm => vm.Model)
            .Where(model => model != null)
            .Take(1)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(model =>
            {
                model.Items.BindOnMainThread(this.items, disposables);
            }).DisposeWith(disposables);
    }
}
