/*
 * Holds the editable state of a task update: status reason, comments, effective time, progress,
 * and the activity and resource usage edits. Each kind of edit is kept both as update models and
 * as an observable list of list models for display. Edits arrive through UpdateActivity and
 * UpdateResourceUsage, which replace entries by Uuid. Change monitoring tracks selected properties
 * and both lists, and flips a toggle on every change so that bound views refresh. ValidateModel
 * clears field errors, runs the validator and publishes its messages.
 */
using System.Reactive.Disposables;
using DynamicData;
using FluentValidation.Results;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models.Validators;
using LordaLin.Imms.Utilities;
using ReactiveUI.SourceGenerators;
using static LordaLin.Imms.Utilities.EqualityComparers;
using static System.Linq.Expressions.Expression;

namespace LordaLin.Imms.Models;
public sealed partial class TaskUpdateModel : UpdateModel
{
    /// <summary>
    /// Copied onto each activity passed to UpdateActivity. It must be set before activities are
    /// added, because building a list model reads its Id.
    /// </summary>
    public EntityTaskListModel.Model? TaskModel;

    private readonly SourceList<ActivityListModel> activitiesSource = new();
    private readonly SourceList<ResourceUsageModel> resourceUsagesSource = new();
    /// <summary>
    /// Prevents a second subscription; it is cleared when the Disposables teardown runs.
    /// </summary>
    private bool isChangeMonitoring;

    public bool IsModified => ChangeMonitor.HasChanges;
    public IObservableList<ActivityListModel> Activities => activitiesSource.AsObservableList();
    public IObservableList<ResourceUsageModel> ResourceUsages => resourceUsagesSource.AsObservableList();
    public bool IsCommentsRequired { get; init; }
    public bool IsStatusReasonVisible { get; init; }
    public bool IsStatusReasonRequired { get; init; }
    public bool CanCreateActivity { get; set; }
    public bool CanCreateBillableLabor { get; init; }
    public bool CanCreateMaterialUsage { get; set; }
    public bool CanCreateMiscellaneousUsage { get; set; }
    public long? ContractId { get; init; }
    public int? Progress { get; set; }
    public string? ProgressError { get; set; }
    public string StatusReasonName => IsStatusReasonRequired ? AppResources.StateReasonRequired : AppResources.StateReason;
    public string StatusReasonValue => StatusReason?.Name ?? AppResources.NotSelected;
    public bool IsStatusReasonAvailable => IsStatusReasonVisible && StatusReasons.Any();
    public bool IsStatusReasonDeleteButtonVisible => StatusReason is not null;
    public string? ProgressValue => Progress is null ? null : $"{Progress}";
    public string CommentsHint => IsCommentsRequired ? AppResources.CommentsRequired : AppResources.Comments;
    public string EffectiveTimeDateString => EffectiveTime is null ? AppResources.NotSet : EffectiveTime.Value.ToString("MM/dd/yy");
    public string EffectiveTimeTimeString => EffectiveTime is null ? string.Empty : EffectiveTime.Value.ToString("hh:mm tt");

    public IEnumerable<TaskStatusReason> StatusReasons { get; init; } = Array.Empty<TaskStatusReason>();
    [Reactive] private ICollection<ActivityUpdateModel> activityUpdateModels;
    [Reactive] private ICollection<ResourceUsageUpdateModel> resourceUsageUpdateModels;
    [Reactive] private string title;
    [Reactive][property: SafeHtml] private string comments;
    [Reactive] private TaskStatusReason? statusReason;
    [Reactive] private IEnumerable<string> errorMessages = Array.Empty<string>();
    [Reactive] private string? statusReasonError;
    [Reactive] private string? commentsError;
    [Reactive] private bool isBackdatingEnabled;
    [Reactive] private DateTime? effectiveTime;
    [Reactive] private string? effectiveTimeError;
    [Reactive] private bool isProgressRequired;
    /// <summary>
    /// Its value has no meaning of its own; flipping it raises a property change that views observe
    /// in order to redraw.
    /// </summary>
    [Reactive] private bool refreshUiToggle;

    public void StartChangeMonitoring()
    {
        // Repeat calls do nothing until the disposal registered below resets monitoring.
        if (isChangeMonitoring) return;

        ChangeMonitor.BeginTransaction();

        // Each tracked property is compared with its own comparer rather than default equality.
        // Both collections are matched by Uuid.
        ChangeMonitor.TrackProperty(this, m => m.EffectiveTime, DateTimeExceptSecondsNullable)
            .DisposeWith(Disposables);
        ChangeMonitor.TrackProperty(this, m => m.StatusReason, IdComparer)
            .DisposeWith(Disposables);
        ChangeMonitor.TrackProperty(this, m => m.Progress, OptionalIntEqualityComparer)
            .DisposeWith(Disposables);
        ChangeMonitor.TrackProperty(this, m => m.Comments, StringNullEqualsEmpty)
            .DisposeWith(Disposables);
        ChangeMonitor.TrackCollection(Activities, UuidComparer)
            .DisposeWith(Disposables);
        ChangeMonitor.TrackCollection(ResourceUsages, UuidComparer)
            .DisposeWith(Disposables);

        ChangeMonitor.EndTransaction();

        ChangeMonitor.OnChange += SetNeedsUiRefresh;
        isChangeMonitoring = true;

        // On dispose, this unsubscribes the handler, resets the monitor and allows monitoring to
        // be started again.
        Disposable.Create(() =>
        {
            ChangeMonitor.OnChange -= SetNeedsUiRefresh;
            ChangeMonitor.Reset();
            isChangeMonitoring = false;
        }).DisposeWith(Disposables);
    }

    public void UpdateActivity(ActivityUpdateModel model)
    {
        model.TaskModel = TaskModel;

        // Removing the incoming Uuid first makes this an upsert: an existing entry is replaced and
        // a new one is appended. A disabled model, or one that splits into nothing, is only
        // removed.
        var newActivityUpdateModels = ActivityUpdateModels?.Where(it => it.Uuid != model.Uuid).ToList() ?? [];
        // One update model may split into several entries, and all of them are added together.
        var newActivityUpdateModelsSplit = ActivityActionManager.SplitActivityUpdateModel(model);

        if (!model.Disabled && newActivityUpdateModelsSplit.Count > 0)
        {
            newActivityUpdateModels.AddRange(newActivityUpdateModelsSplit);
        }

        ActivityUpdateModels = newActivityUpdateModels;

        activitiesSource.Edit(list =>
        {
            // Only the list entry with the incoming Uuid is removed before the split results are
            // added, which keeps the display list in step with ActivityUpdateModels.
            var found = Activities.Items.FirstOrDefault(activity => activity.Uuid == model.Uuid);

            if (found is not null)
            {
                list.Remove(found);
            }

            if (!model.Disabled && newActivityUpdateModelsSplit.Count > 0)
            {
                list.AddRange(newActivityUpdateModelsSplit.Select(GetActivityListModel));
            }
        });
    }

    public void UpdateResourceUsage(ResourceUsageUpdateModel model)
    {
        // Follows the same replace-by-Uuid rule as activities, but without splitting; a disabled
        // model is removed from both collections.
        var newResourceUsageUpdateModels = ResourceUsageUpdateModels?.Where(it => it.Uuid != model.Uuid).ToList() ?? [];

        if (!model.Disabled)
        {
            newResourceUsageUpdateModels.Add(model);
        }

        ResourceUsageUpdateModels = newResourceUsageUpdateModels;

        resourceUsagesSource.Edit(list =>
        {
            var found = ResourceUsages.Items.FirstOrDefault(resourceUsage => resourceUsage.Uuid == model.Uuid);

            if (found is not null)
            {
                list.Remove(found);
            }

            if (!model.Disabled)
            {
                list.Add(new ResourceUsageModel(model));
            }
        });
    }

    private ActivityListModel GetActivityListModel(ActivityUpdateModel model) =>
        new(model, taskId: TaskModel!.Id);

    /// <summary>
    /// Handler for change-monitor events: any data change clears HasNewErrors and triggers a
    /// redraw.
    /// </summary>
    private void SetNeedsUiRefresh() => SetNeedsUiRefresh(false);

    private void SetNeedsUiRefresh(bool hasErrors)
    {
        HasNewErrors = hasErrors;
        RefreshUiToggle = !RefreshUiToggle;
    }

    private void ResetErrors()
    {
        StatusReasonError = null;
        CommentsError = null;
        EffectiveTimeError = null;
        ProgressError = null;
    }

    public IEnumerable<string> ValidateModel()
    {
        // Old field errors are cleared first, so errors fixed since the last run do not linger.
        ResetErrors();

        var validator = new TaskUpdateModelValidator();
        var result = validator.Validate(this);

        result.SetErrors(this);

        // A valid result publishes an empty array rather than null, so callers can always
        // enumerate it.
        ErrorMessages = result.IsValid ? Array.Empty<string>() : result.GetValidationErrors().ToArray();

        // Only a failing validation triggers a refresh, and it sets HasNewErrors. A passing
        // validation leaves that flag as it was.
        if (ErrorMessages.Any())
        {
            SetNeedsUiRefresh(true);
        }

        return ErrorMessages;
    }
}
