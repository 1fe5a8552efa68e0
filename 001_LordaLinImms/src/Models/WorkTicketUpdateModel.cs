/*
 * Holds the state for creating or updating a work ticket, adding estimated time, location,
 * category and a current-user assignee option to the shared update model. Change monitoring
 * extends the base tracking with location, compared by Id, and estimated time, compared without
 * seconds, and requests a UI refresh on each change. All of this is undone through Disposables.
 * Validation runs WorkTicketUpdateModelValidator, pushes errors onto properties and ErrorMessages,
 * and refreshes the UI on failure. After a save, the Update*Ids methods pass the entity update to
 * each child activity and resource-usage model.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models.Validators;
using LordaLin.Imms.Utilities;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.Models;

public sealed partial class WorkTicketUpdateModel : BaseUpdateModel {
    /// <summary>
    /// This flag stops a second StartChangeMonitoring call from registering the trackers and the
    /// handler twice; the disposal action clears it.
    /// </summary>
    private bool isChangeMonitoring;

    public bool CanAddAssignee { get; set; }

    public SR? Case { get; set; }

    public WorkTicketListModel WorkTicketListModel { get; set; }

    [Reactive]
    private string? estimatedTimeError;

    [Reactive]
    private DateTime? estimatedTime;

    /// <summary>
    /// Null child lists count as empty.
    /// </summary>
    public bool HasActivitiesOrResourceUsage =>
        ActivityUpdateModels?.Any() == true
        || ResourceUsageUpdateModels?.Any() == true;

    public override string Title {
        get {
            // New tickets get the create title; otherwise the transition name is used, falling
            // back to the generic update title.
            return IsCreate ? AppResources.CreateWorkTicket : TransitionName ?? AppResources.Update;
        }
    }
    public string CategoryName => Category?.Name;

    /// <summary>
    /// This falls back to 0 when no maximum length is found for the WT name.
    /// </summary>
    public override int NameMaxLength =>
        DataConstraints.GetMaxLength<WT>(it => it.Name) ?? 0;

    /// <summary>
    /// The button is shown only when assignees can be added and the current user is not already
    /// assigned.
    /// </summary>
    public bool IsAssignCurrentUserButtonVisible => CanAddAssignee &&
        AssignedUsers.Items.GetIds().Contains(User.Id) == false;

    public string ReportedHint => IsCreate ? AppResources.CreatedRequired : AppResources.ReportedOn;

    public string EstimatedTimeString {
        get {
            return EstimatedTime is null ? string.Empty : GetFormattedEstimatedTime(EstimatedTime.Value);
        }
    }

    /// <summary>
    /// Only the hour and minute of EstimatedTime count as a duration, so 01:45 gives 105. A null
    /// value gives 0, not null.
    /// </summary>
    public int? EstimatedTimeMinutes => EstimatedTime is { } estimatedTime ? estimatedTime.Hour * 60 + estimatedTime.Minute : 0;

    public override bool AreSymptomsVisible => false;

    public override bool CanDeleteAssignee => CanAddAssignee && CanChangeAssignedUsers;

    public override void StartChangeMonitoring() {
        if (isChangeMonitoring) {
            return;
        }
        base.StartChangeMonitoring();
        // The two extra trackers are added inside one transaction so they register together,
        // without a reset, which would drop the trackers the base has just registered.
        ChangeMonitor.BeginTransaction(false);
        ChangeMonitor.TrackProperty<WorkTicketUpdateModel, DataEntity>(this, m => m.Location, EqualityComparers.IdComparer).DisposeWith(Disposables);
        ChangeMonitor.TrackProperty<WorkTicketUpdateModel, DateTime?>(this, m => m.EstimatedTime, EqualityComparers.DateTimeExceptSecondsNullable).DisposeWith(Disposables);
        ChangeMonitor.EndTransaction();
        ChangeMonitor.OnChange += SetNeedsUiRefresh;
        isChangeMonitoring = true;
        // Disposal reverses the setup: it unsubscribes the handler, resets the monitor and clears
        // the flag so monitoring can start again.
        Disposable.Create(
            () => {
                ChangeMonitor.OnChange -= SetNeedsUiRefresh;
                ChangeMonitor.Reset();
                isChangeMonitoring = false;
            }
        ).DisposeWith(Disposables);
    }

    public override void ResetErrors() {
        base.ResetErrors();
        EstimatedTimeError = null;
        CategoryError = null;
    }

    public void UpdateResourceUsageIds(ImmsEntityUpdate update) {
        if (ResourceUsageUpdateModels == null) {
            return;
        }
        foreach (var model in ResourceUsageUpdateModels) {
            model.Update(update);
        }
    }

    public void UpdateActivityIds(ImmsEntityUpdate update) {
        if (ActivityUpdateModels == null) {
            return;
        }
        foreach (var model in ActivityUpdateModels) {
            model.Update(update);
        }
    }

    /// <summary>
    /// A time of 2:30 gives "2h 30m"; a minute value of 0 gives just "2h".
    /// </summary>
    public static string GetFormattedEstimatedTime(DateTime dateTime) => $"{dateTime.Hour}h{(dateTime.Minute > 0 ? $" {dateTime.Minute}m" : string.Empty)}";

    public override async Task<IList<string>> ValidateModelAsync(DbContext dc, CancellationToken ct = default) {
        if (dc is null) {
            throw new ArgumentNullException(nameof(dc));
        }
        var validator = new WorkTicketUpdateModelValidator(dc);
        var result = await validator.ValidateAsync(this, ct);
        result.SetErrors(this);
        // When the model is valid, an empty array is used, so callers get a list rather than null.
        ErrorMessages = result.IsValid ? Array.Empty<string>() : result.GetValidationErrors().ToArray();
        if (ErrorMessages.Any()) {
            SetNeedsUiRefresh();
        }
        UpdateFilesAfterValidation();
        return ErrorMessages;
    }

    protected override ActivityListModel GetActivityListModel(ActivityUpdateModel model) {
        return new ActivityListModel(model, wtId: EntityDetails?.Id);
    }

    /// <summary>
    /// The plain hint is shown when creating, during a transition or once the model is modified;
    /// otherwise the required hint is shown.
    /// </summary>
    protected override string ResolveDescriptionHint() => Transition is not null || IsModified || IsCreate ? AppResources.Description : AppResources.DescriptionRequired;

    protected override void UpdateActivityEntityModel(ActivityUpdateModel model) {
        // Child activity models share this ticket's list model.
        model.WorkTicketListModel = WorkTicketListModel;
    }
}
