/*
 * Builds the view of a task for a details screen. The constructor copies identifiers, status,
 * completion, device, case, work ticket and form data from an ImmsTask and an optional Device into
 * get-only properties. The reactive properties (title, banner text, form type and related flags)
 * stay settable for bindings and derived classes. Computed properties combine form and completion
 * state to decide whether a form can be viewed and whether the PowerDB completion button shows.
 * Reload gating comes from BaseShouldReloadModel.
 */
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Utilities;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.Models
{
    public partial class BaseTaskDetailsModel : BaseShouldReloadModel
    {
        [Reactive] private string title;
        [Reactive] private string infoBannerText;
        [Reactive] private WorkFormType formType;
        [Reactive] private bool hasForm;
        [Reactive] private bool canBeReset;
        [Reactive] private bool canBeUpdated;

        public bool IsStarted { get; }
        protected bool IsCompleted { get; }
        protected bool CanExecuteAction { get; }
        public bool RevisionAndDataDownloaded { get; protected init; }
        public long Id { get; }
        public long? SyncId { get; }
        public string Comment { get; protected set; }
        public string Completed { get; }
        public string CompletedBy { get; }
        public string Updated { get; protected set; }
        public string UpdatedBy { get; protected set; }
        public TaskStatus? Status { get; }
        public string StatusName { get; }
        public int StatusArgbColor { get; }
        public bool IsPastDue { get; protected set; }
        public string DueDate { get; protected set; }
        public long DeviceId { get; }
        public long? DeviceSyncId { get; }
        public string DeviceName { get; }
        public string AssetTag { get; }
        public long? CaseId { get; }
        public long? CaseSyncId { get; }
        public string CaseName { get; }
        public long? WorkTicketId { get; }
        public long? WorkTicketSyncId { get; }
        public string WorkTicketName { get; }
        public string FormName { get; }
        public WorkFormImage FormImage { get; }
        public bool HasFormRevision { get; }
        public long? FormRevisionId { get; }
        public WorkFormType FormRevisionFormType { get; }
        /// <summary>
        /// True when the task has a form type other than None or already carries a form image.
        /// </summary>
        public bool ShowForm => HasForm || FormImage != null;
        public bool IsPowerDbFormRevision { get; }
        public WorkFormImageAssociatedEntity EntityType { get; }
        /// <summary>
        /// A completed task with a PowerDB revision can view its form only once FormImage has a
        /// File. A completed non-PowerDB task with a form is viewable regardless.
        /// </summary>
        public bool CanViewForm => ShowForm && IsCompleted && (!IsPowerDbFormRevision || FormImage?.File != null);
        /// <summary>
        /// Shown only while the task is not completed and its revision is a PowerDB revision.
        /// </summary>
        public bool IsCompleteInPowerDbButtonVisible => !IsCompleted && IsPowerDbFormRevision;

        protected BaseTaskDetailsModel(ImmsTask task, Device device)
        {
            // The task is mandatory but the device may be null, in which case DeviceId becomes 0
            // and the other device fields become null.
            ArgumentNullException.ThrowIfNull(task);

            Id = task.Id;
            SyncId = task.SyncId;
            Status = task.Status;
            StatusName = task.StatusName;
            StatusArgbColor = task.GetStatusArgbColor();
            IsCompleted = task.IsCompleted;
            IsStarted = task.IsStarted;
            // Text is set only when the task is completed and has a timestamp, formatted as
            // month/day/two-digit year with a 12-hour clock and AM/PM.
            Completed = IsCompleted && task.Completed.HasValue ? task.Completed.Value.ToString("MM/dd/yy hh:mm tt") : null;
            // A completed task with no CompletedBy shows NotAvailable, and an incomplete one gets
            // null.
            CompletedBy = IsCompleted ? task.CompletedBy?.FullName ?? AppResources.NotAvailable : null;
            IsPastDue = task.IsPastDue();
            DeviceId = device?.Id ?? 0;
            DeviceSyncId = device?.SyncId;
            DeviceName = device?.ResolveName;
            AssetTag = device?.Asset?.Tag;

            var serviceRequest = task.GetServiceRequest();
            CaseId = serviceRequest?.Id;
            CaseSyncId = serviceRequest?.SyncId;
            CaseName = serviceRequest?.Number;

            var workTicket = task.GetWorkTicket();
            WorkTicketId = workTicket?.Id;
            WorkTicketSyncId = workTicket?.SyncId;
            WorkTicketName = workTicket?.Name;
            // Any task that is not a PMTask is treated as a device task for form images.
            EntityType = task is PMTask ? WorkFormImageAssociatedEntity.PmTask : WorkFormImageAssociatedEntity.DeviceTask;

            HasFormRevision = task.FormRevision != null;
            FormRevisionId = task.FormRevision?.Id;
            // FormRevisionFormType is None without a revision. FormType comes separately from
            // GetFormType and alone drives HasForm.
            FormRevisionFormType = task.FormRevision?.FormType() ?? WorkFormType.None;
            FormType = task.GetFormType();
            HasForm = FormType != WorkFormType.None;
            FormName = task.Form?.Name;
            FormImage = task.FormImage;
            IsPowerDbFormRevision = task.FormRevision is WorkFormPowerDBRevision;
            CanExecuteAction = task.CanChangeStatus;

            // The closed-case banner applies only to PM tasks and takes precedence; the return
            // keeps the second check from overwriting it.
            if (task is PMTask && serviceRequest?.State?.IsClosed == true)
            {
                InfoBannerText = $"{AppResources.ThisTaskCannotBeUpdatedBecauseCaseIsClosed} ({serviceRequest.Number ?? AppResources.NSlashA}). {AppResources.ToUnlockTheTaskReopenTheCase}";
                return;
            }

            // Comparing with false means a missing case or state leaves the banner unset; this
            // check applies to every task type.
            if (serviceRequest?.State?.AllowsTaskStatusChanges == false)
            {
                InfoBannerText = $"{AppResources.ThisTaskIsInACaseWhereTaskStatusChangeIsForbidden} {AppResources.ToUnlockTheTaskUpdateTheCase}";
            }
        }
    }
}
