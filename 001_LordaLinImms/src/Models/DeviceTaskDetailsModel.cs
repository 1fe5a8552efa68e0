/*
 * Builds the display data for a device task details screen, plus the container that holds it with
 * its related cases. The model's constructor copies and formats task fields once, and its computed
 * properties decide which buttons and sections appear. The container defines value equality so two
 * containers can be compared for changes.
 */
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;

namespace LordaLin.Imms.Models;

public sealed class DeviceTaskDetailsContainerModel : BaseTaskDetailsContainerModel<DeviceTaskDetailsModel>, IEquatable<DeviceTaskDetailsContainerModel>
{
    /// <summary>
    /// Shared instance with no model and an empty, mutable case list.
    /// </summary>
    public static readonly DeviceTaskDetailsContainerModel Empty = new DeviceTaskDetailsContainerModel
    {
        Model = null,
        RelatedCases = new List<TaskCaseListModel>()
    };

    public override bool Equals(object? obj) => obj is DeviceTaskDetailsContainerModel other && Equals(other);

    public bool Equals(DeviceTaskDetailsContainerModel? other)
    {
        if (other == null)
            return false;
        if (ReferenceEquals(this, other))
            return true;
        // The model is compared by reference, while related cases are compared item by item in
        // order.
        return ReferenceEquals(Model, other.Model) && RelatedCases.SequenceEqual(other.RelatedCases) && CanCreateCase == other.CanCreateCase && ShowRelatedCases == other.ShowRelatedCases;
    }

    /// <summary>
    /// Uses only the case count, which equal sequences always share, so equal containers hash
    /// alike.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine(Model, RelatedCases.Count, CanCreateCase, ShowRelatedCases);
    /// <summary>
    /// With a null left side, the result is true only when the right side is also null.
    /// </summary>
    public static bool operator ==(DeviceTaskDetailsContainerModel? left, DeviceTaskDetailsContainerModel? right) => left?.Equals(right) ?? right is null;
    public static bool operator !=(DeviceTaskDetailsContainerModel? left, DeviceTaskDetailsContainerModel? right) => !(left == right);
}

public sealed class DeviceTaskDetailsModel : BaseTaskDetailsModel
{
    /// <summary>
    /// Updater name whose edits are hidden from the Updated and UpdatedBy fields.
    /// </summary>
    private const string SystemUser = "service";

    public BteTaskDetailsPresentation BtePresentation { get; set; } = BteTaskDetailsPresentation.None;

    public bool CompletesWithoutActions { get; init; }

    public bool HasAccModel { get; init; }

    public string? AccModelViewerUrl { get; init; }

    public TorqueManagementTaskDetailsModel? TorqueManagementDetails { get; init; }

    public bool IsActionsButtonVisible => Status.IsIncomplete() && !IsPowerDbFormRevision && !BtePresentation.SuppressGenericActions;

    public string? CompletionDescription { get; }
    public string? Description { get; }

    public string? UnitOfMeasure { get; }

    public string? UnitsEstimate { get; }

    public string? Progress { get; }

    public int BuildId { get; }

    /// <summary>
    /// Requires the actions button to be hidden, so the reset and actions buttons never show
    /// together; with a form, reset also needs a completed status.
    /// </summary>
    public bool IsResetButtonVisible => CanExecuteAction && CanBeReset && Status.CanReset() && !IsPowerDbFormRevision && !IsActionsButtonVisible && !BtePresentation.SuppressGenericActions && (Status.IsCompleted() || !HasForm);

    public bool ShowUnits => !string.IsNullOrWhiteSpace(UnitOfMeasure) && !string.IsNullOrWhiteSpace(UnitsEstimate);

    public bool ShowProgress => !string.IsNullOrWhiteSpace(Progress);

    public bool ShowBuildId => this.BuildId > 0;

    public DeviceTaskDetailsModel(DeviceTask task, bool revisionAndDataDownloaded) : base(task, task.Device)
    {
        Title = task.GetName();
        // Open tasks only; month without a leading zero, two-digit day, 12-hour time with AM/PM.
        DueDate = task.IsOpen ? task.DueDate?.ToString("M/dd/yyyy hh:mm tt") : null;
        RevisionAndDataDownloaded = revisionAndDataDownloaded;
        CompletionDescription = task.CompletionDescription;
        Description = task.Description;
        UnitOfMeasure = task.UnitOfMeasure?.ToString();
        UnitsEstimate = task.UnitsEstimate?.ToString();
        // Shown only for started, incomplete tasks last touched by someone other than the service
        // user; UpdatedBy below uses the same test.
        Updated = task.IsStarted && !IsCompleted && task.UpdatedBy?.Name != SystemUser ? task.Updated?.ToString("MM/dd/yy hh:mm tt") : null;
        UpdatedBy = task.IsStarted && !IsCompleted && task.UpdatedBy?.Name != SystemUser ? task.UpdatedBy?.FullName : null;
        // A null progress counts as 0 and hides the field; a progress of 40 on a template allowing
        // percent complete gives "40".
        Progress = task.TaskTemplate?.AllowPercentComplete == true && (task.Progress ?? 0) > 0 ? $"{task.Progress}" : null;
        // ShowBuildId treats zero or below as no build.
        BuildId = task.DeviceBuildId;
    }
}
