/*
 * Builds the task and workflow view models for an entity's workflow states. Both public methods
 * first turn the task-set links into a lookup keyed by task template and state, and pass it to the
 * private GetTasksModels. That method picks the tasks shown under a state and decides whether each
 * one is enabled. GetWorkflowModels also adds, for each state, the state updates that reached it,
 * the transition leading into it and a display label.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;

namespace LordaLin.Imms.Data.Extensions;

public static class EntityStateExtensions
{
    /// <summary>
    /// Entry point for a single state. When isTransitionAvailable is false, only completed tasks
    /// come out enabled.
    /// </summary>
    public static IReadOnlyCollection<TaskModel> GetTasksModels(
        this EntityState state,
        IReadOnlyCollection<Data.Entities.Task> tasks,
        IReadOnlyCollection<TaskSetEntityStateTaskTemplateLink> taskSetTaskTemplateLinks,
        bool isTransitionAvailable = false)
    {
        ArgumentNullException.ThrowIfNull(tasks);
        ArgumentNullException.ThrowIfNull(taskSetTaskTemplateLinks);

        var taskStateLookup = taskSetTaskTemplateLinks.ToTaskStateLookup();

        return state.GetTasksModels(tasks, taskStateLookup, isTransitionAvailable);
    }

    public static IEnumerable<WorkflowListModel> GetWorkflowModels(
        this IReadOnlyCollection<EntityState> states,
        IReadOnlyCollection<EntityUpdateWithState> updates,
        IReadOnlyCollection<Data.Entities.Task> tasks,
        IReadOnlyCollection<TaskSetEntityStateTaskTemplateLink> taskSetTaskTemplateLinks,
        IReadOnlyCollection<MachineTransition> transitions,
        IReadOnlyCollection<MachineTransition> activeTransitions,
        string? prefix = null,
        bool areCompletedStates = false,
        bool areFutureStates = false)
    {
        ArgumentNullException.ThrowIfNull(updates);
        ArgumentNullException.ThrowIfNull(tasks);
        ArgumentNullException.ThrowIfNull(taskSetTaskTemplateLinks);
        ArgumentNullException.ThrowIfNull(transitions);
        ArgumentNullException.ThrowIfNull(activeTransitions);

        List<WorkflowListModel> stateModels = new List<WorkflowListModel>(states.Count);
        // The lookup is built once, outside the loop, so every state reuses it.
        ILookup<(long? TaskTemplateId, long? EntityStateId), TaskSetEntityStateTaskTemplateLink> taskStateLookup = taskSetTaskTemplateLinks.ToTaskStateLookup();
        foreach (EntityState state in states)
        {
            // Takes the first transition whose Target is this state object. If there is none,
            // Transition stays null. IsActive checks whether the same transition also appears in
            // activeTransitions.
            MachineTransition transition = transitions.FirstOrDefault(it => it.Target == state);
            // Tasks are treated as transition-available only when the states are neither completed
            // nor future. A non-empty prefix is joined with a space, so prefix "Next" and state
            // "Review" give "Next Review". The color is shown only for completed states.
            stateModels.Add(new WorkflowListModel
            {
                Tasks = state.GetTasksModels(tasks, taskStateLookup, !areCompletedStates && !areFutureStates),
                StateUpdates = state.GetStateUpdateModels(updates),
                Transition = transition != null
                    ? new WorkflowListModel.TransitionModel
                    {
                        Id = transition.Id,
                        Name = transition.Name,
                        TargetId = transition.Target.Id,
                        IsActive = activeTransitions.Contains(transition)
                    }
                    : null,
                Activity = !string.IsNullOrEmpty(prefix)
                    ? prefix + " " + state.Name
                    : state.Name,
                IsActivityColorVisible = areCompletedStates,
                ActivityColor = state.Color,
            });
        }

        return stateModels;
    }

    private static IReadOnlyCollection<TaskModel> GetTasksModels(
        this EntityState state,
        IReadOnlyCollection<Data.Entities.Task> tasks,
        ILookup<(long? TaskTemplateId, long? EntityStateId), TaskSetEntityStateTaskTemplateLink> taskStateLookup,
        bool isTransitionAvailable = false)
    {
        ArgumentNullException.ThrowIfNull(tasks);
        ArgumentNullException.ThrowIfNull(taskStateLookup);

        // A task is listed under this state when the lookup maps it to the state. The list is
        // ordered by template OrderNum, then by task name.
        List<Data.Entities.Task> tasksToShow = tasks
            .Where(it => taskStateLookup.GetStatesForTask(it).Contains(state))
            .OrderBy(it => it.TaskTemplate.OrderNum)
            .ThenBy(it => it.Name)
            .ToList();
        List<TaskModel> taskModels = new List<TaskModel>(tasksToShow.Count);
        foreach (Data.Entities.Task task in tasksToShow)
        {
            // Preconditions come only from links that match this task's template, its task set's
            // template and this scope state. Their preceding templates form the set of templates
            // this task waits on.
            HashSet<TaskTemplate> preconditionTaskTemplates = taskStateLookup
                .GetLinksForTask(task)
                .Where(it => it.TaskTemplate == task.TaskTemplate
                    && it.TaskSetEntityState.TaskSetTemplate == task.TaskSet.TaskSetTemplate
                    && it.TaskSetEntityState.ScopeState == state)
                .SelectMany(it => it.Preconditions)
                .Select(it => it.PrecedingTaskTemplate)
                .ToHashSet();
            // A completed task is always enabled. Any other task needs isTransitionAvailable, and
            // no incomplete task may use one of its precondition templates. A null Status is read
            // as the enum's default value. For example, if B depends on template A and the task
            // for A is still open, B stays disabled.
            var isTaskEnabled = task.Status.GetValueOrDefault() == Client.TaskStatus.Completed
                || (isTransitionAvailable
                    && !tasks.Any(it => it.Status.GetValueOrDefault() != Client.TaskStatus.Completed && preconditionTaskTemplates.Contains(it.TaskTemplate)));
            taskModels.Add(task.ToTaskModel(isTaskEnabled, true));
        }

        return taskModels;
    }

    private static IReadOnlyCollection<WorkflowListModel.StateUpdateModel> GetStateUpdateModels(
        this EntityState state,
        IEnumerable<EntityUpdateWithState> updates)
    {
        // Keeps updates whose transition target is this state object; every update must carry a
        // StateUpdate with a Transition, since both are dereferenced. The "/" in the date format
        // is replaced by the current culture's date separator.
        return updates
            .Where(it => it.StateUpdate.Transition!.Target == state)
            .Select(it => new WorkflowListModel.StateUpdateModel
            {
                Id = it.Id,
                Name = it.StateUpdate.Transition!.Name,
                Date = it.Created?.ToString("MM/dd/yy"),
                User = it.CreatedBy?.ShortName,
                StateColor = state.Color,
                IsUndone = it.StateUpdate.Undone
            })
            .ToList();
    }
}
