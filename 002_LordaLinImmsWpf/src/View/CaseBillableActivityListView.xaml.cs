/*
 * Lists billable activities in a Telerik list box. On each new view model, the header, the header
 * click and the add button are wired to it, and its Activities are mirrored on the main thread
 * into a local collection used as the list's items. Selecting an activity runs the view model's
 * update command with it.
 */
using DynamicData.Binding;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.View;

public partial class CaseBillableActivityListView : UserControlView<CaseBillableActivityListViewModel>
{
    readonly IObservableCollection<ActivityListModel> activities = new ObservableCollectionExtended<ActivityListModel>();
    readonly RadListBoxSelectionHandler<ActivityListModel> selectionHandler;

    public CaseBillableActivityListView()
    {
        InitializeComponent();

        // Items compare equal by Id, so two instances with the same Id count as one selection.
        selectionHandler = new RadListBoxSelectionHandler<ActivityListModel>(ActivitiesListBox, (x, y) => x?.Id == y?.Id, true);
    }

    protected override void OnViewModelChanged(System.Reactive.Disposables.CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);

        SectionHeader.SetHeader(AppResources.BillableActivities);
        SectionHeader.ClickCommand = ViewModel?.ShowSortPickerCommand;
        AddActionView.ActionCommand = ViewModel?.AddNewActivityCommand;
        AddActionView.ActionText = AppResources.AddBillableActivity;

        selectionHandler.SelectionChanged = SelectionChanged;

        ViewModel?.Activities.BindOnMainThread(activities, disposables);
        ActivitiesListBox.ItemsSource = activities;
    }

    void SelectionChanged(ActivityListModel model) => ViewModel?.UpdateActivityCommand.InvokeCommand(model);
}
