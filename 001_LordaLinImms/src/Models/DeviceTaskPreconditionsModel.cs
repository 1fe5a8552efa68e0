using System.Collections.Immutable;
using System.Reactive.Disposables;
using System.Text;
using DynamicData;
using LordaLin.Imms.Utilities;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.Models;

/// <summary>
/// Model of data related to the process of completing a task and the tasks preconditions. 
/// </summary>
public sealed partial class DeviceTaskPreconditionsModel : UpdateModel
{
    /// <summary>
    /// An enumeration of the type of action performed for a <see cref="Workflows.State" />.
    /// </summary>
    public enum EntityActionType
    {
        /// <summary>
        /// Represents an action related to updating the state of a <see cref="Workflows.State" />.
        /// </summary>
        StateTransition,

        /// <summary>
        /// Represents an action related to completing a <see cref="Data.Entities.Task" />.
        /// </summary>
        TaskCompletion
    }

    /// <summary>
    /// Holds the unfinished preceding tasks; filled once in the constructor.
    /// </summary>
    private readonly SourceList<TaskModel> precedingTaskModels = new SourceList<TaskModel>();

    private readonly SourceList<long> selectedTaskIds = new SourceList<long>();

    /// <summary>
    /// Keeps the default selection from being reapplied each time the model is activated, which
    /// would undo user toggles.
    /// </summary>
    private bool isSelectionInitialized;

    [Reactive]
    private string warningMessage;

    [property: SafeHtml]
    [Reactive]
    private string description;

    /// <summary>
    /// Tasks with an entry here carry a warning and are left out of the selectable and actionable
    /// sets.
    /// </summary>
    public Dictionary<long, string> TaskWarnings = [];

    /// <summary>
    /// Gets a list of outstanding task models associated state of the work order's state.
    /// </summary>
    public IObservableList<TaskModel> PrecedingTaskModels => precedingTaskModels;

    /// <summary>
    /// Gets a list of all task ids selected by the user.
    /// </summary>
    public IObservableList<long> SelectedTaskIds => selectedTaskIds;

    public EntityActionType ActionType { get; init; }

    /// <summary>
    /// Gets the name of the action entity, either the
    /// <see cref="Data.Entities.WorkflowStateTransition" /> or <see cref="Data.Entities.Task" />.
    /// </summary>
    public string ActionEntityName { get; init; }

    /// <summary>
    /// Gets the warning message for milestone.
    /// </summary>
    public string MilestoneWarning { get; init; }

    /// <summary>
    /// Gets whether the model has been modified relative to its original state.
    /// </summary>
    public bool IsModified => ChangeMonitor.HasChanges;

    /// <summary>
    /// Gets whether the model has preconditions, either a milestone warning or preceding tasks.
    /// </summary>
    public bool HasPreconditions => (MilestoneWarning != null) || HasPrecedingTasks;

    public bool HasPrecedingTasks => precedingTaskModels.Items.Any();

    /// <summary>
    /// True when at least one preceding task has no warning and can therefore be selected.
    /// </summary>
    public bool HasActionablePrecedingTasks =>
        precedingTaskModels.Items.Any(it => !TaskWarnings.TryGetValue(it.Id, out _));

    /// <summary>
    /// Gets a list of all selectable task ids that currently exist.
    /// </summary>
    public IEnumerable<long> SelectableTaskIds =>
        precedingTaskModels.Items.Select(it => it.Id).ToHashSet().Except(TaskWarnings.Select(it => it.Key)
                                                                          .ToHashSet()).ToHashSet();

    public string TaskActionsWarningMessage => GetTaskActionsWarningMessage();

    /// <inheritdoc />
    public DeviceTaskPreconditionsModel(IEnumerable<TaskModel> taskModels)
    {
        // A null task list is treated as empty.
        precedingTaskModels.AddRange(taskModels ?? []);
    }

    /// <summary>
    /// Gets a list of the selected tasks to complete.
    /// </summary>
    /// <returns> An enumeration of the TasksToComplete. </returns>
    public IEnumerable<TaskModel> TasksToComplete()
    {
        // The hash set gives constant-time lookups while filtering; tasks keep the preceding
        // list's order.
        var ids = SelectedTaskIds.Items.ToImmutableHashSet();

        return precedingTaskModels.Items.Where(it => ids.Contains(it.Id));
    }

    public override void Activate()
    {
        base.Activate();

        // Recomputed on every activation so it follows the current action type and entity name.
        WarningMessage = GetWarningMessage();

        if (isSelectionInitialized)
        {
            return;
        }

        // On first activation every selectable task starts selected; e.g. tasks 1, 2, 3 with a
        // warning on 2 select 1 and 3.
        selectedTaskIds.AddRange(SelectableTaskIds);
        isSelectionInitialized = true;
    }

    /// <summary>
    /// Starts the required properties that require change monitoring.
    /// </summary>
    public void StartChangeMonitoring()
    {
        // Tracking sits inside an initialized transaction so the current description and selection
        // count as the baseline, not as changes.
        ChangeMonitor.BeginTransaction(true);
        // A null description and an empty one are treated as equal, so clearing a null field is
        // not reported as a change.
        ChangeMonitor.TrackProperty(this, it => it.Description, EqualityComparers.StringNullEqualsEmpty, false)
                     .DisposeWith(Disposables);
        ChangeMonitor.TrackCollection(SelectedTaskIds)
                     .DisposeWith(Disposables);
        ChangeMonitor.EndTransaction(true);

        // Resets the monitor when the model's disposables are disposed.
        Disposable.Create(() => { ChangeMonitor.Reset(); })
                  .DisposeWith(Disposables);
    }

    /// <summary>
    /// Toggles the selection of the task with the specified id.
    /// </summary>
    /// <param name="taskId">The id of the task to toggle for selection.</param>
    public void ToggleTaskSelection(long taskId)
    {
        // A toggle adds an unselected id or removes a selected one; it does not check that the id
        // is selectable.
        if (selectedTaskIds.Items.Contains(taskId))
        {
            selectedTaskIds.Remove(taskId);
        }
        else
        {
            selectedTaskIds.Add(taskId);
        }
    }

    /// <summary>
    /// Gets the warning message for the tasks associated with the entity action.
    /// </summary>
    private string GetWarningMessage()
    {
        // With no preceding tasks only the milestone warning applies, which may be null.
        if (!precedingTaskModels.Items.Any())
        {
            return MilestoneWarning;
        }

        var stringBuilder = new StringBuilder();

        switch (ActionType)
        {
            case EntityActionType.StateTransition:
                stringBuilder.Append(AppResources.Status);
                break;
            case EntityActionType.TaskCompletion:
                stringBuilder.Append(AppResources.Task);
                break;
            default:
                // Any action type beyond the two defined values throws.
                throw new ArgumentOutOfRangeException(nameof(Type));
        }

        stringBuilder.Append($" {ActionEntityName} {AppResources.TaskIncompletePredecessorsWarning}");

        return stringBuilder.ToString();
    }

    private string GetTaskActionsWarningMessage()
    {
        if (!precedingTaskModels.Items.Any())
        {
            return MilestoneWarning;
        }

        var stringBuilder = new StringBuilder();

        stringBuilder.Append(AppResources.Task);
        stringBuilder.Append($" {ActionEntityName} {AppResources.TaskActionsTaskIncompletePredecessorsWarning} ");
        // Lists every preceding task by name, including tasks that have warnings.
        stringBuilder.Append(string.Join(", ", precedingTaskModels.Items.Select(it => it.Name)));

        return stringBuilder.ToString();
    }
}
