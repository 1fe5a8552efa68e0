/*
 * Code-behind for an activity list. Whenever the view model changes, it sets up the section
 * header, the add-activity action and the selection callback. It then binds the view model's
 * Activities into a local collection shown in ActivitiesListBox, with the binding tied to the
 * supplied CompositeDisposable.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Wpf.Utilities;
using ReactiveUI;
using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.View;

/// <summary>
/// Displays a list of activities with an option to add a new insert and allows user to sort the view by different parameters
/// </summary>
public partial class WorkTicketActivityListView
{
    private readonly IObservableCollection<ActivityListModel> activities = new ObservableCollectionExtended<ActivityListModel>();
    private readonly RadListBoxSelectionHandler<ActivityListModel> selectionHandler;

    /// <summary>
    /// Constructor
    /// </summary>
    public WorkTicketActivityListView()
    {
        InitializeComponent();
        // Activities are matched by Id; the final true is passed through to the handler unchanged.
        selectionHandler = new RadListBoxSelectionHandler<ActivityListModel>(ActivitiesListBox, (x, y) => x?.Id == y?.Id, true);
    }

    protected override void OnViewModelChanged(CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);

        SectionHeader.SetHeader(AppResources.Activities);
        SectionHeader.ClickCommand = ViewModel?.ShowSortPickerCommand;
        AddActionView.ActionCommand = ViewModel?.AddNewActivityCommand;
        AddActionView.ActionText = AppResources.AddActivity;
        // The selected model, including null, goes straight to UpdateActivityCommand, unlike the
        // work package list, which ignores null.
        selectionHandler.SelectionChanged = model =>
        {
            ViewModel?.UpdateActivityCommand.InvokeCommand(model);
        };

        ViewModel?.Activities.BindOnMainThread(activities, disposables);
        ActivitiesListBox.ItemsSource = activities;
    }
}
