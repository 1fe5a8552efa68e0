/*
 * Holds an entity's pending tasks, workflow transitions and optional tasks, plus flags deciding
 * which workflow and update buttons show.
 */
namespace LordaLin.Imms.Models;

public sealed class EntityPendingWorkModel : BaseShouldReloadModel
{
    public long? EntitySyncId { get; init; } = null;

    public ICollection<TaskModel> Tasks { get; init; } = new List<TaskModel>();

    public ICollection<WorkflowListModel.TransitionModel> Transitions { get; init; } = new List<WorkflowListModel.TransitionModel>();

    public IReadOnlyCollection<WorkflowListModel.OptionalTaskTemplateModel> OptionalTasks { get; init; } = [];

    /// <summary>
    /// Action buttons show when a transition exists or updates are allowed.
    /// </summary>
    public bool AreActionButtonsVisible => Transitions.Count > 0 || CanCreateUpdate;

    public bool AreOptionalTasksVisible => OptionalTasks.Count > 0;

    public bool CanCreateUpdate { get; init; } = true;

    public bool CanShowUpdateButton { get; init; } = true;

    /// <summary>
    /// Both flags must be true for the update button to show.
    /// </summary>
    public bool IsUpdateButtonVisible => CanCreateUpdate && CanShowUpdateButton;

    public bool IsWorkflowVisible { get; set; } = true;

    public string? WorkflowText { get; set; } = AppResources.Workflow;
}
