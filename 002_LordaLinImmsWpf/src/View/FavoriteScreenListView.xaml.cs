/*
 * Lists favorite screens in a RadListBox and switches between a browse mode and an edit mode. In
 * browse mode, the selection handler passes a picked screen to the view model's SelectItem. In
 * edit mode, the item style becomes draggable and the edit panel appears. The selection handler is
 * also detached, so buttons can rename, move or delete the selected screen through view-model
 * commands. Leaving edit mode clears the selection. All bindings are made when the view model is
 * assigned.
 */
using System;
using LordaLin.Imms.Models;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using ReactiveMarbles.ObservableEvents;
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
        // A null first item never matches; otherwise items are compared through IsEqual.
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
                // The edit button shows only when screens exist and editing is not already on.
                // With HasScreens true and IsInEditMode false, it is visible; either condition
                // failing collapses it.
                EditButton.Visibility = it.Item1 && !it.Item2 ? Visibility.Visible : Visibility.Collapsed;
            })
            .DisposeWith(disposables);

        // The first emission applies the style and handler for the initial mode.
        ViewModel?.WhenAnyValue(vm => vm.IsInEditMode).ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(UpdateListBoxSettings)
            .DisposeWith(disposables);

        // The list reads the view model's collection directly, or nothing when there is no view
        // model.
        ListBox.ItemsSource = ViewModel?.FavoriteScreens;

        this.BindCommand(ViewModel, vm => vm.EditCommand, v => v.EditButton).DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.SaveChangesCommand, v => v.SaveButton).DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.CancelCommand, v => v.CancelButton).DisposeWith(disposables);

        // The edit actions work on the selected screen; the selection handler is detached in edit
        // mode, so selecting a row there opens nothing.
        RenameButton.Events().Click
            .Where(_ => ListBox.SelectedItem is BaseScreenParameter && !string.IsNullOrWhiteSpace(NameTextBox.Text))
            .Select(_ => ((BaseScreenParameter)ListBox.SelectedItem, NameTextBox.Text.Trim()))
            .InvokeCommand(ViewModel, vm => vm.RenameScreenCommand)
            .DisposeWith(disposables);
        // Moving up needs a selection below the top row. Index 3 sends (3, 2); index 0 or -1 is
        // ignored.
        MoveUpButton.Events().Click
            .Where(_ => ListBox.SelectedIndex > 0)
            .Select(_ => (ListBox.SelectedIndex, ListBox.SelectedIndex - 1))
            .InvokeCommand(ViewModel, vm => vm.MoveItemCommand)
            .DisposeWith(disposables);
        // Moving down needs a selection above the last row. With 5 items, index 2 sends (2, 3),
        // while index 4 or -1 is ignored.
        MoveDownButton.Events().Click
            .Where(_ => ListBox.SelectedIndex >= 0 && ListBox.SelectedIndex < ListBox.Items.Count - 1)
            .Select(_ => (ListBox.SelectedIndex, ListBox.SelectedIndex + 1))
            .InvokeCommand(ViewModel, vm => vm.MoveItemCommand)
            .DisposeWith(disposables);
        // Clicks with no selected screen are dropped before the command runs.
        DeleteButton.Events().Click
            .Select(_ => ListBox.SelectedItem as BaseScreenParameter)
            .WhereNotNull()
            .InvokeCommand(ViewModel, vm => vm.DeleteItemCommand)
            .DisposeWith(disposables);

        // Leaving edit mode sets SelectedIndex to -1. Because the first emission is also
        // non-editing, the selection is cleared at the start too.
        ViewModel?.WhenAnyValue(vm => vm.IsInEditMode).Where(isInEditMode => !isInEditMode).ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => { ListBox.SelectedIndex = -1; })
            .DisposeWith(disposables);
    }

    private void UpdateListBoxSettings(bool isInEditMode)
    {
        // The style is looked up by resource key; "as Style" yields null if the key holds no
        // Style.
        ListBox.ItemContainerStyle = (isInEditMode ? Resources["DraggableRadListBoxItem"] : Resources["SelectionOnlyEffectsRadListBoxItemWithSeparator"]) as Style;
        EditPanel.Visibility = isInEditMode ? Visibility.Visible : Visibility.Collapsed;
        // A null callback detaches selection, so picking a row while editing only marks the target
        // for the edit buttons.
        selectionHandler.SelectionChanged = isInEditMode ? null : OnItemSelect;
    }

    private void OnItemSelect(BaseScreenParameter? screenParameter)
    {
        // A null selection, such as after the list is cleared, opens nothing.
        if (screenParameter == null)
            return;

        ViewModel?.SelectItem(screenParameter);
    }
}
