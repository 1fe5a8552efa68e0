using System;
using LordaLin.Imms.Models;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.View;

[ContentPresentation(ContentId = "ScreensWindow.ScreenListContent")]
public partial class FavoriteScreenListView :
    UserControlView<FavoriteScreenListViewModel>,
    IComponentConnector
{
    private readonly RadListBoxSelectionHandler<BaseScreenParameter> selectionHandler;

    public FavoriteScreenListView()
    {
        InitializeComponent();
        // Items count as equal through IsEqual, so the selection survives list refreshes that
        // replace item instances.
        selectionHandler = new RadListBoxSelectionHandler<BaseScreenParameter>(ListBox, (x, y) => x != null && x.IsEqual(y, true, false), false);
    }

    protected override void OnViewModelChanged(CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);

        ViewModel?
            .WhenAnyValue(vm => vm.HasScreens, vm => vm.IsInEditMode)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(it =>
            {
                // Edit is offered only when there are screens and editing has not started already.
                EditButton.Visibility = it.Item1 && !it.Item2 ? Visibility.Visible : Visibility.Collapsed;
            })
            .DisposeWith(disposables);

        ViewModel?.WhenAnyValue(vm => vm.IsInEditMode).ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(UpdateListBoxSettings)
            .DisposeWith(disposables);

        // Leaving edit mode clears the selection, so the next tap on a row counts as a selection
        // again.
        ViewModel?.WhenAnyValue(vm => vm.IsInEditMode).Where(isInEditMode => !isInEditMode).ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => { ListBox.SelectedIndex = -1; })
            .DisposeWith(disposables);
    }

    private void UpdateListBoxSettings(bool isInEditMode)
    {
        // Edit mode swaps to the draggable item style and detaches the select handler so that
        // dragging to reorder does not open a screen.
        ListBox.ItemContainerStyle = (isInEditMode ? Resources["DraggableRadListBoxItem"] : Resources["SelectionOnlyEffectsRadListBoxItemWithSeparator"]) as Style;
        selectionHandler.SelectionChanged = isInEditMode ? null : OnItemSelect;
    }

    /// <summary>
    /// A null parameter, as when the selection is cleared, opens nothing.
    /// </summary>
    private void OnItemSelect(BaseScreenParameter? screenParameter)
    {
        if (screenParameter == null)
            return;

        ViewModel?.SelectItem(screenParameter);
    }
}
