/*
 * Lists recent screens. The view model's RecentScreens are mirrored on the main thread into a
 * local collection shown by RecentScreenListBox, and ClearAllButton runs ClearAllCommand. A
 * selection change passes the newly selected item to SelectItem.
 */
using System.Linq;
using System.Reactive.Disposables;
using System.Windows.Controls;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using ReactiveUI;

namespace LordaLin.Imms.Wpf.View;

[ContentPresentation(ContentId = "ScreensWindow.ScreenListContent")]
public partial class RecentScreenListView : UserControlView<RecentScreenListViewModel>
{
    public RecentScreenListView()
    {
        InitializeComponent();
    }

    protected override void OnViewModelChanged(CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);

        ViewModel?.RecentScreens.BindOnMainThread(recentScreenModels, disposables);
        RecentScreenListBox.ItemsSource = recentScreenModels;

        // The command binding is made only when a view model is present, and it is released with
        // this view model's disposables.
        if (ViewModel is { } viewModel)
        {
            this.BindCommand(viewModel, vm => vm.ClearAllCommand, v => v.ClearAllButton).DisposeWith(disposables);
        }
    }

    private void RecentScreenListBox_SelectionChanged(object sender, SelectionChangedEventArgs e) => OnItemSelect(e);

    internal void OnItemSelect(SelectionChangedEventArgs e)
    {
        // Only the first added item that is a BaseScreenParameter is used; a deselection, with
        // nothing added, does nothing.
        var selectedItem = e.AddedItems.OfType<BaseScreenParameter>().FirstOrDefault();
        if (selectedItem is not null)
        {
            ViewModel?.SelectItem(selectedItem);
        }
    }

    private readonly DynamicData.Binding.IObservableCollection<RecentScreenModel> recentScreenModels =
        new DynamicData.Binding.ObservableCollectionExtended<RecentScreenModel>();
}
