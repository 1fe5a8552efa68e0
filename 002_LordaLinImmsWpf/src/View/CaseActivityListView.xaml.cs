/*
 * Lists activities in a Telerik list box. When a view model arrives, the header, its click and the
 * add button are wired to that view model, and its Activities are mirrored on the main thread into
 * a local collection used as the list's items. Selecting an activity runs the view model's update
 * command with it.
 */
using DynamicData.Binding;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.View;

public partial class CaseActivityListView : UserControlView<CaseActivityListViewModel>
{
    readonly IObservableCollection<ActivityListModel> activities = new ObservableCollectionExtended<ActivityListModel>();
    readonly RadListBoxSelectionHandler<ActivityListModel> selectionHandler;

    public CaseActivityListView()
    {
        InitializeComponent();

        // Items compare equal by Id, so two instances with the same Id count as one selection.
        selectionHandler = new RadListBoxSelectionHandler<ActivityListModel>(ActivitiesListBox, (x, y) => x?.Id == y?.Id, true);
    }

    protected override void OnViewModelChanged(System.Reactive.Disposables.CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);

        SectionHeader.SetHeader(AppResources.Activities);
        SectionHeader.ClickCommand = ViewModel?.ShowSortPickerCommand;
        AddActionView.ActionCommand = ViewModel?.AddNewActivityCommand;
        AddActionView.ActionText = AppResources.AddActivity;

        selectionHandler.SelectionChanged = SelectionChanged;

        ViewModel?.Activities.BindOnMainThread(activities, disposables);
        ActivitiesListBox.ItemsSource = activities;
    }

    void SelectionChanged(ActivityListModel model) => ViewModel?.UpdateActivityCommand.InvokeCommand(model);
}
