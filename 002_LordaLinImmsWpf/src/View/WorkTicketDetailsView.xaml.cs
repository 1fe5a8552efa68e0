using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Media;
using LordaLin.Imms.Models;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using ReactiveUI;

namespace LordaLin.Imms.Wpf.View;

/// <summary>
/// Basic work ticket information presentation.
/// </summary>
public sealed partial class WorkTicketDetailsView: UserControlView<WorkTicketDetailsViewModel>
{
    public WorkTicketDetailsView()
    {
        InitializeComponent();
    }

    protected override void OnViewModelChanged(CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);

        if (ViewModel is null) return;

        // Null models are filtered out, so UpdateUi always receives an instance.
        ViewModel.WhenAnyValue(it => it.Model)
            .Where(model => model is not null)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(UpdateUi)
            .DisposeWith(disposables);

        if (ViewModel is not null)
            this
                .BindCommand(ViewModel, vm => vm.ShowRefreshInfoCommand, v => v.RefreshStatusButton)
                .DisposeWith(disposables);

        // The refresh status text is the button's caption.
        this.OneWayBind(ViewModel, vm => vm.RefreshStatusText, v => v.RefreshStatusButton.Content)
            .DisposeWith(disposables);
    }

    /// <summary>
    /// Gives a details row its name and value and shows it only when it is visible and has a value.
    /// </summary>
    private static void SetEntry(Layouts.DetailsEntryLayout entry, string name, string? value, bool isVisible = true)
    {
        entry.EntryName = name;
        entry.EntryValue = value ?? string.Empty;
        entry.Visibility = isVisible && !string.IsNullOrWhiteSpace(value) ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// The model gives category and priority only as display strings ("name - " and "Priority
    /// name"); the row shows the bare name.
    /// </summary>
    private static string TrimAffixes(string? text, string prefix, string suffix)
    {
        var value = text ?? string.Empty;
        if (prefix.Length > 0 && value.StartsWith(prefix, StringComparison.Ordinal)) value = value[prefix.Length..];
        if (suffix.Length > 0 && value.EndsWith(suffix, StringComparison.Ordinal)) value = value[..^suffix.Length];
        return value.Trim();
    }

    /// <summary>
    /// A date is red while the model marks it past due and takes the label colour again once it
    /// does not.
    /// </summary>
    private void UpdateUi(WorkTicketDetailsModel model)
    {
        SetEntry(StatusEntry, AppResources.Status, model.StatusName);
        SetEntry(CategoryEntry, AppResources.Category, TrimAffixes(model.CategoryString, string.Empty, " - "));
        SetEntry(PriorityEntry, AppResources.Priority, TrimAffixes(model.PriorityString, AppResources.Priority + " ", string.Empty));
        SetEntry(SymptomEntry, AppResources.Symptom, model.Symptom);
        SetEntry(DescriptionEntry, AppResources.Description, model.Description);
        SetEntry(LeadTechEntry, AppResources.LeadTech, model.LeadTechString);
        SetEntry(AssigneesEntry, model.AssigneeString?.Contains(", ") == true ? AppResources.Assignees : AppResources.Assignee, model.AssigneeString);
        SetEntry(ScheduledDate, AppResources.ScheduledDate, model.ScheduledString);
        SetEntry(EstimatedTime, AppResources.EstimatedTime, model.EstimatedString);
        SetEntry(DueDate, AppResources.DueDate, model.DueString);
        // The offset belongs to the ticket's dates, so it shows only beside a scheduled or due date.
        SetEntry(TimeZoneOffsetEntry, AppResources.TimeZoneDifference, model.TimeZoneOffset, model.Scheduled is not null || model.Due is not null);
        SetEntry(TasksProgressEntry, AppResources.Tasks, model.TasksProgressString);
        if (model.IsDueDatePastDue) DueDate.EntryValueColor = Brushes.Red;
        else DueDate.SetResourceReference(Layouts.DetailsEntryLayout.EntryValueColorProperty, "LabelPrimary");
        if (model.IsScheduledPastDue) ScheduledDate.EntryValueColor = Brushes.Red;
        else ScheduledDate.SetResourceReference(Layouts.DetailsEntryLayout.EntryValueColorProperty, "LabelPrimary");
    }
}
