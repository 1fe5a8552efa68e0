/*
 * Builds the display state of a task's action panel from a DeviceTask and the user session. The
 * constructor copies the task's title, texts, form, status and progress, and the caller's object
 * initializer supplies the rights flags. The button visibility properties combine those rights
 * with the status captured at construction. Whether the description is collapsed is kept per task
 * template id in a set on the user session, so the choice carries over to every task made from the
 * same template. Flipping RefreshUiToggle forces bound views to update.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using ReactiveUI.SourceGenerators;
using System;
using System.Collections.Generic;

namespace LordaLin.Imms.Models
{
    public sealed partial class DeviceTaskActionsModel : BaseShouldReloadModel
    {
        private DeviceTask? _task;
        private IHasUserSession? _hasUserSession;

        /// <summary>
        /// Read once in the constructor, so the button visibility properties do not follow later
        /// status changes on the task.
        /// </summary>
        private readonly TaskStatus? status;
        [Reactive] private string title;
        [Reactive] private bool hasForm;
        [Reactive] private bool isDescriptionCollapsed;
        /// <summary>
        /// Its value has no meaning; only flipping it matters, because each flip raises a change
        /// notification that makes bound views re-read their values.
        /// </summary>
        [Reactive] private bool refreshUiToggle;
        [Reactive] private string warning;

        /// <summary>
        /// Takes the title, form, status and texts from the loaded task; the rights and the warning
        /// come from the caller's initializer.
        /// </summary>
        public DeviceTaskActionsModel(DeviceTask task, IHasUserSession hasUserSession)
        {
            ArgumentNullException.ThrowIfNull(task);
            _task = task;
            _hasUserSession = hasUserSession;
            status = task.Status;
            title = task.GetName();
            hasForm = task.HasForm;
            // For example, if the session set holds template id 7 and the task was made from
            // template 7, the description starts collapsed.
            isDescriptionCollapsed = GetIsDescriptionCollapsed(task, hasUserSession);
            Description = task.Description;
            UpdatedBy = task.UpdatedBy?.FullName;
            CaseNumber = task.Sr?.Number;
            FormName = task.Form?.Name;
            FormType = task.GetFormType();
            FormImage = task.FormImage;
            StatusName = task.StatusName;
            DeviceName = task.Device?.ResolveName;
            StatusArgbColor = task.GetStatusArgbColor();
            // A progress of 40 becomes "40%"; with no progress the text stays null.
            Progress = task.Progress is { } progress ? $"{progress}%" : null;
        }

        public bool CanBeReset { get; init; }
        public bool CanBeUpdated { get; init; }
        public bool CanBeUnableToPerform { get; init; }

        public bool IsProgressRequired { get; init; }
        public bool HasCustomFields { get; init; }

        public bool HasAccModel { get; init; }
        public string? AccModelViewerUrl { get; init; }

        public string Description { get; init; }
        public string? UpdatedBy { get; init; }
        public string CaseNumber { get; init; }

        public string? FormName { get; init; }
        public WorkFormType FormType { get; init; }

        public WorkFormImage? FormImage { get; }
        public bool IsPowerDbFormRevision { get; } = default!;

        public string StatusName { get; init; }
        public string DeviceName { get; init; }
        public int StatusArgbColor { get; init; }
        public string? Progress { get; init; }

        /// <summary>
        /// The form button and the complete button rule each other out through HasForm, so at most
        /// one of them shows for a task that is not completed.
        /// </summary>
        public bool IsOpenFormButtonVisible => CanBeUpdated && status != TaskStatus.Completed && HasForm;
        public bool IsCompleteButtonVisible => CanBeUpdated && status != TaskStatus.Completed && !HasForm;
        /// <summary>
        /// &amp;&amp; binds tighter than ||, so Save shows for any Open task, but for an InProgress
        /// task only when it has custom fields or requires progress.
        /// </summary>
        public bool IsSaveButtonVisible => CanBeUpdated && (status == TaskStatus.Open || status == TaskStatus.InProgress && (HasCustomFields || IsProgressRequired));
        public bool IsResumeButtonVisible => CanBeUpdated && status == TaskStatus.Paused;
        public bool IsPauseButtonVisible => CanBeUpdated && status == TaskStatus.InProgress;
        /// <summary>
        /// Depends on CanBeUnableToPerform rather than CanBeUpdated, so it can show even when the
        /// task cannot be updated.
        /// </summary>
        public bool IsUnableToPerformButtonVisible => CanBeUnableToPerform && status != TaskStatus.Completed;
        public bool IsResetButtonVisible => CanBeReset && status != TaskStatus.Open;

        /// <summary>
        /// Returns false when the task is null, has no template id, or the session holds no set
        /// yet. Otherwise it checks whether the set contains the template id. hasUserSession must
        /// not be null.
        /// </summary>
        private static bool GetIsDescriptionCollapsed(Data.Entities.Task? task, IHasUserSession hasUserSession)
        {
            if (task == null || !task.TaskTemplateId.HasValue)
                return false;

            if (hasUserSession.UserSession.CollapsedTaskDescriptionTemplateIds != null)
                return hasUserSession.UserSession.CollapsedTaskDescriptionTemplateIds.Contains(task.TaskTemplateId.Value);

            return false;
        }
        private void StoreIsDescriptionCollapsed(bool isCollapsed)
        {
            if (_task == null || !_task.TaskTemplateId.HasValue)
                return;

            // Reuses the session's set, or creates an empty one. Writing it back below makes the
            // session hold a set from the first toggle onward.
            var idsToStore = _hasUserSession.UserSession.CollapsedTaskDescriptionTemplateIds ?? new HashSet<long>();

            if (isCollapsed)
                idsToStore.Add(_task.TaskTemplateId.Value);
            else
                idsToStore.Remove(_task.TaskTemplateId.Value);

            _hasUserSession.UserSession.CollapsedTaskDescriptionTemplateIds = idsToStore;
        }

        public void CollapseExpandDescription()
        {
            // The flag is flipped before it is stored, so the session gets the new value and not
            // the old one.
            IsDescriptionCollapsed = !IsDescriptionCollapsed;
            StoreIsDescriptionCollapsed(IsDescriptionCollapsed);
            SetNeedsUiRefresh();
        }

        public void SetNeedsUiRefresh()
        {
            RefreshUiToggle = !RefreshUiToggle;
        }
    }
}
