/*
 * Shows one activity's details in the right frame. On activation it picks the visible
 * related-object header (case, work ticket or task), sets the task header's title, and wires the
 * edit and show-related commands. It then subscribes to Model, so each loaded activity refills the
 * rows on the main thread through UpdateDetailsUi and SetEntry. A row with a blank value
 * collapses, and the billable labor block collapses when all four of its rows do. Subscriptions
 * end with the activation's disposables, and the touch handlers registered here are removed in
 * OnDeactivated.
 */
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Controls;
using DynamicData;
using DynamicData.Aggregation;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Wpf.Utilities;
using LordaLin.Imms.Wpf.View.Dialogs;
using LordaLin.Imms.Wpf.View.Layouts;
using LordaLin.Imms.ViewModels;
using Microsoft.Win32;
using ReactiveUI;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ScheduleView;
using Telerik.Windows.Input;

namespace LordaLin.Imms.Wpf.View;

[ContentPresentation(ContentId = "NavigationView.NavRightView", Tag = "RightFrame")]
public partial class ActivityDetailsView : UserControlView<ActivityDetailsViewModel>
{
    public ActivityDetailsView()
    {
        InitializeComponent();
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);
        
        // Without a view model there is no Model to read, so nothing is shown or bound.
        if (ViewModel == null)
        {
            return;
        }
        
        // Header visibility is read from Model only here, at activation. A later Model with a
        // different related type refreshes the rows, but the header choice stays the same.
        CaseHeaderLayout.Visibility = ViewModel.Model.RelatedObjectType == ActivityRelatedObjectType.ServiceRequest ? Visibility.Visible : Visibility.Collapsed;
        WorkTicketHeaderLayout.Visibility = ViewModel.Model.RelatedObjectType == ActivityRelatedObjectType.WorkTicket ? Visibility.Visible : Visibility.Collapsed;
        TaskHeaderLayout.Visibility = ViewModel.Model.RelatedObjectType ==
                                      ActivityRelatedObjectType.DeviceTask ||
                                      ViewModel.Model.RelatedObjectType == ActivityRelatedObjectType.PmTask
            ? Visibility.Visible
            : Visibility.Collapsed;

        // Any type other than the two task kinds keeps the header's current text.
        TaskHeaderLayout.TaskHeaderSectionLayout.HeaderText = ViewModel.Model.RelatedObjectType switch
        {
            ActivityRelatedObjectType.DeviceTask => AppResources.DeviceTask,
            ActivityRelatedObjectType.PmTask => AppResources.PmTask,
            _ => TaskHeaderLayout.TaskHeaderSectionLayout.HeaderText
        };

        // AC1: an activity opened from the calendar is edited from here; the command is enabled
        // only while the model's IsEditable says so.
        EditActivityButton.Content = AppResources.Edit;
        this.BindCommand(ViewModel, vm => vm.EditActivityCommand, v => v.EditActivityButton)
            .DisposeWith(disposables);

        // Each header's wrench button opens the related case, work ticket or task.
        CaseHeaderLayout.ActionCommand = ViewModel.ShowRelatedObjectCommand;
        // All three headers share one command. The two headers that don't match are collapsed, so
        // only the matching header's button can invoke it.
        WorkTicketHeaderLayout.ActionCommand = ViewModel.ShowRelatedObjectCommand;
        TaskHeaderLayout.ActionCommand = ViewModel.ShowRelatedObjectCommand;

        // The rows are refilled whenever the view model loads the activity again.
        ViewModel.WhenAnyValue(vm => vm.Model)
            .Where(model => model != null)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(UpdateDetailsUi)
            .DisposeWith(disposables);

        // Register touch events for buttons
        this.RegisterButtonTouchEvents();
        
        
    }
    
    
    
    /// <summary>
    /// Fills the related object's row (under its header) and the activity's rows. The billable
    /// labor fields and the mileage are null when the activity has none, so their rows collapse.
    /// </summary>
    private void UpdateDetailsUi(ActivityDetailsModel model)
    {
        var relatedType = model.RelatedObjectType;

        // Number and name are joined by a space and trimmed. For example, number "C-12" with an
        // empty name gives "C-12". If both are empty, the result is "", and the row collapses. The
        // row gets null, and so collapses, when the type is not ServiceRequest or CaseListModel is
        // null.
        SetEntry(CaseEntry, AppResources.Case,
            relatedType == ActivityRelatedObjectType.ServiceRequest && model.CaseListModel is { } caseModel
                ? $"{caseModel.NumberString} {caseModel.Name}".Trim()
                : null);
        SetEntry(WorkTicketEntry, AppResources.WorkTicket,
            relatedType == ActivityRelatedObjectType.WorkTicket && model.WorkTicketListModel is { } workTicketModel
                ? $"{workTicketModel.NumberString} {workTicketModel.Name}".Trim()
                : null);

        // Both task kinds use the same two rows. For any other type, both rows get null and
        // collapse.
        var isTask = relatedType is ActivityRelatedObjectType.DeviceTask or ActivityRelatedObjectType.PmTask;
        SetEntry(TaskEntry, AppResources.RelatedTask, isTask ? model.TaskModel?.TaskName : null);
        SetEntry(TaskDeviceEntry, AppResources.Device, isTask ? model.TaskModel?.DeviceName : null);

        SetEntry(DescriptionEntry, AppResources.Description, model.Description);
        SetEntry(ContractEntry, AppResources.Contract, model.ContractString);
        SetEntry(CategoryEntry, AppResources.Category, model.CategoryString);
        SetEntry(AssigneeEntry, AppResources.Assignee, model.AssigneeString);
        SetEntry(StartDateEntry, AppResources.StartDate, model.StartDateString);
        SetEntry(DurationEntry, AppResources.TimeSpent, model.DurationString);
        SetEntry(MileageEntry, AppResources.Mileage, model.MileageString);

        BillableLaborHeader.HeaderText = AppResources.BillableLabor;
        SetEntry(LaborCategoryEntry, AppResources.LaborCategory, model.LaborCategoryString);
        SetEntry(RateTermEntry, AppResources.RateTerm, model.RateTermString);
        SetEntry(BillableDurationEntry, AppResources.BillableTimeSpent, model.BillableLaborDurationString);
        SetEntry(BillableDescriptionEntry, AppResources.Description, model.BillableLaborDescription);
        // Depends on the visibility the four SetEntry calls above have just set, so it must come
        // after them. For example, if only a rate term is present, the container shows with that
        // one row.
        BillableLaborContainer.Visibility =
            LaborCategoryEntry.Visibility == Visibility.Visible
            || RateTermEntry.Visibility == Visibility.Visible
            || BillableDurationEntry.Visibility == Visibility.Visible
            || BillableDescriptionEntry.Visibility == Visibility.Visible
                ? Visibility.Visible
                : Visibility.Collapsed;
    }

    /// <summary>
    /// Null becomes an empty string for display. A whitespace-only value such as "  " is still
    /// assigned but collapses the row, the same as null or "".
    /// </summary>
    private static void SetEntry(DetailsEntryLayout entry, string name, string? value)
    {
        entry.EntryName = name;
        entry.EntryValue = value ?? string.Empty;
        entry.Visibility = string.IsNullOrWhiteSpace(value) ? Visibility.Collapsed : Visibility.Visible;
    }

    protected override void OnDeactivated()
    {
        // Removes the touch handlers added in OnActivated before the base deactivation runs.
        this.UnregisterButtonTouchEvents();
        base.OnDeactivated();
    }
}
