/*
 * Lists the entities a bulk action applies to. The view model's Models are mirrored into a local
 * observable collection on the main thread, and the list box shows that collection.
 */
using System.Reactive.Disposables;
using DynamicData.Binding;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;

namespace LordaLin.Imms.Wpf.View;

[ContentPresentation(ContentId = "BulkActionEntityWindow.BulkActionEntityContent")]
public partial class BulkActionEntityListView : UserControlView<BulkActionEntityListViewModel>
{
    private readonly IObservableCollection<BaseBulkActionModel.EntityModel> items = new ObservableCollectionExtended<BaseBulkActionModel.EntityModel>();
    
    public BulkActionEntityListView()
    {
        InitializeComponent();
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);

        // Binding happens only when a view model exists. Either way the list box gets the
        // collection, which stays empty without one.
        ViewModel?.Models.BindOnMainThread(items, disposables);
        EntityListBox.ItemsSource = items;
    }
}
