using System;

using FluentValidation.Results;

using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;

namespace LordaLin.Imms.Models;

/// <summary>Display model for PM task details.</summary>
public class PmTaskDetailsModel : BaseTaskDetailsModel {
    /// <summary>Gets the status reason for the PM task.</summary>
    public string? StatusReason { get; }

    /// <summary>Gets the location name for the PM task.</summary>
    public string? Location { get; }

    /// <summary>Gets the form name for the PM task.</summary>
    public string? Form { get; }

    /// <summary>Gets the form result for the completed PM task.</summary>
    public string? FormResult { get; }

    /// <summary>Gets the rule name for the PM task.</summary>
    public string? Rule { get; }

    /// <summary>Gets the follow-up case ID created from this PM task.</summary>
    public long? FollowUpCaseId { get; }

    /// <summary>Gets the follow-up case number created from this PM task.</summary>
    public string? FollowUpCaseNumber { get; }

    /// <summary>Gets a value indicating whether a follow-up case can be created from this PM task.</summary>
    public bool CanCreateFollowUpCase { get; }

    /// <summary>Gets or sets the last completed PM task information.</summary>
    public LastCompletedTaskModel? LastPm { get; set; }

    /// <summary>
    /// Gets or sets the previous PM task information with the same form type.
    /// </summary>
    public LastCompletedTaskModel? PreviousPm { get; set; }

    /// <summary>Initializes a new instance of the <see cref="PmTaskDetailsModel" /> class.</summary>
    /// <param name="config">The configuration containing task, device, and user information.</param>
    public PmTaskDetailsModel(PmTaskDetailsConfig config)
        : base(config?.Task, config?.Device) {
        // The base constructor already received config?.Task, so the null check on config itself
        // can only run after base construction.
        ArgumentNullException.ThrowIfNull(config);
        ArgumentNullException.ThrowIfNull(config.User);

        // Title comes from localized resources and does not depend on the task.
        Title = AppResources.PmTaskDetails;

        RevisionAndDataDownloaded = config.RevisionAndDataDownloaded;
        // Due date text is empty rather than null when no due date can be calculated, e.g.
        // "03/07/25 02:30 PM" otherwise.
        DueDate = config.Task.CalculateDueDate()?.ToString("MM/dd/yy hh:mm tt") ?? string.Empty;
        // The device's location takes precedence over the task's own location.
        Location = config.Task.Device?.Location?.Name ?? config.Task.Location?.Name;
        Form = config.Task.Form?.Name;
        // Form result is shown only for completed tasks, so a stale result on an open task stays
        // hidden.
        FormResult = config.Task.IsCompleted ? config.Task.FormResult?.ToString() : null;
        Rule = config.Task.Rule?.Name;
        // Updated and UpdatedBy appear only for started, not yet completed tasks; a missing saver
        // shows the not-available text instead of blank.
        Updated = config.Task.IsStarted && !IsCompleted ? config.Task.FormSavedDate?.ToString("MM/dd/yy hh:mm tt") : null;
        UpdatedBy = config.Task.IsStarted && !IsCompleted ? config.Task.FormSavedBy?.FullName ?? AppResources.NotAvailable : null;
        // Status Reason
        if (config.Task.Status is TaskStatus.UnableToPerform) {
            // Status reason and comment are filled only for unable-to-perform tasks and stay null
            // otherwise.
            StatusReason = config.Task.StatusReason?.Name;

            Comment = config.TaskLastUpdateDescription;
        }
        // set CanBeReset
        CanBeReset = CanExecuteAction
            && !IsPowerDbFormRevision
            && config.Task.Status.CanReset()
            && config.User.CanResetPmTask(config.Task, config.DeviceContracts?.GetIds())
            && (config.Task.Sr?.State == null || false == config.Task.Sr.State.IsPmTaskStateRequired(config.Task.Status))
#if LEGACY_FORM_COPY // another version's check: no TaskTypes.Legacy (WorkFormType has None, Pdf, Native, PowerDb)
            && config.Task.GetFormType() != TaskTypes.Legacy
#endif
            ;

        // Updating needs a form, an executable action and an editable task; reset rules above are
        // not required here.
        CanBeUpdated = HasForm && CanExecuteAction && config.Task.IsEditable;

        FollowUpCaseId = config.Task.FollowupSr?.Id;
        // A follow-up case without a number still shows the not-available text, so the field is
        // null only when no follow-up case exists.
        FollowUpCaseNumber = config.Task.FollowupSr is not null
            ? config.Task.FollowupSr.Number ?? AppResources.NotAvailable
            : null;

        // Permissions
        CanCreateFollowUpCase = config.Task.Status == TaskStatus.Completed
            && config.Task.FormResult == WorkFormResult.Fail
            && config.Task.FollowupSr is null
            ;
        // Runs last so the previous completions are set after every display field.
        UpdateMostRecentCompletedTask(config.LastPm, config.PreviousPm);
    }

    /// <summary>
    /// Avoids showing the same completed task twice: when the last completion is also the last one
    /// with the same form, it is shown only as PreviousPm.
    /// </summary>
    private void UpdateMostRecentCompletedTask(
        LastCompletedTaskModel? lastCompletedTask,
        LastCompletedTaskModel? lastCompletedTaskSameForm
    ) {
        // With neither completion known, both properties keep their current values.
        if (lastCompletedTask is null && lastCompletedTaskSameForm is null) return;
        if (lastCompletedTask is not null
            && lastCompletedTask.Id.Equals(lastCompletedTaskSameForm?.Id)) {
            PreviousPm = lastCompletedTask;
            LastPm = null;
            return;
        }

        // Either argument may be null here; each is assigned as given.
        PreviousPm = lastCompletedTaskSameForm;
        LastPm = lastCompletedTask;
    }
}
