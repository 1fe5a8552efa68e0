/*
 * Lists billable activities in a list box fed from a local collection that mirrors
 * ViewModel.Activities on the main thread. The section header opens the sort picker and the add
 * action creates a new activity. Picking an item runs UpdateActivityCommand with that item.
 */
using DynamicData.Binding;
using ReactiveUI;
using System.Collections;
using System.Reactive.Disposables;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;

namespace LordaLin.Imms.Wpf.View;

public partial class WorkTicketBillableActivityListView
{
    /// <summary>
    /// The list box reads this collection, never the ViewModel's list directly, so changes to it
    /// are applied on the UI thread.
    /// </summary>
    private readonly IObservableCollection<ActivityListModel> activities = new ObservableCollectionExtended<ActivityListModel>();
    private readonly RadListBoxSelectionHandler<ActivityListModel> selectionHandler;

    public WorkTicketBillableActivityListView()
    {
        InitializeComponent();
        // Items are matched by Id, so an item replaced by a copy with the same Id counts as the
        // same selection.
        selectionHandler = new RadListBoxSelectionHandler<ActivityListModel>(ActivitiesListBox, (x, y) => x?.Id == y?.Id, true);
    }

    protected override void OnViewModelChanged(CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);
        SectionHeader.SetHeader(AppResources.BillableActivities);
        // These are set before the null check, so a null ViewModel clears both commands.
        SectionHeader.ClickCommand = ViewModel?.ShowSortPickerCommand;
        AddActionView.ActionCommand = ViewModel?.AddNewActivityCommand;
        AddActionView.ActionText = AppResources.AddBillableActivity;
        selectionHandler.SelectionChanged = OnActivitySelected;

        if (ViewModel is null)
        {
            return;
        }

        // The sync lasts until the disposables are disposed, which happens on the next ViewModel
        // change.
        ViewModel.Activities.BindOnMainThread(activities, disposables);
        ActivitiesListBox.ItemsSource = (IEnumerable)activities;
    }

    private void OnActivitySelected(ActivityListModel model)
    {
        if (ViewModel is null)
        {
            return;
        }

        ViewModel.UpdateActivityCommand.InvokeCommand(model);
    }
}
