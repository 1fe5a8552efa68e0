/*
 * Filters a form's tasks and machine transitions through a task set template that links target
 * states to task templates. One method keeps unfinished tasks whose template is linked to a state
 * some transition leads to; the other drops transitions into states that still link a template
 * used by the given tasks.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using static LordaLin.Imms.Models.WorkflowListModel;

namespace LordaLin.Imms.Data.Extensions;

public static class FormTaskExtensions
{
    public static IEnumerable<FormTask> GetAvailableFormTasks(
        this IEnumerable<FormTask> formTasks,
        IEnumerable<MachineTransition> transitions,
        TaskSetTemplate formTaskSetTemplate)
    {
        ArgumentNullException.ThrowIfNull(transitions);

        // Without a template no task can be linked, so nothing is available.
        if (formTaskSetTemplate == null)
        {
            return [];
        }

        // Transitions without a target are skipped; the set makes lookups in the nested Any cheap.
        var stateIds = transitions.Where(it => it.TargetId.HasValue)
            .Select(it => it.TargetId!.Value)
            .ToHashSet();

        // A null status counts as not completed; the query is deferred and runs on each
        // enumeration.
        return formTasks
            .Where(it => it.Status.GetValueOrDefault() != TaskStatus.Completed &&
                         formTaskSetTemplate.EntityStates
                             .Any(stateLink =>
                                 stateIds.Contains(stateLink.ScopeState.Id) &&
                                 stateLink.TaskTemplates
                                     .Any(templateLink => templateLink.TaskTemplate.Id == it.TaskTemplate.Id)))
            .OrderBy(it => it.OrderNum)
            .ThenBy(it => it.Name);
    }

    public static IEnumerable<TransitionModel> GetAvailableTransitionModels(
        this IEnumerable<FormTask> formTasks,
        IEnumerable<MachineTransition> transitions,
        TaskSetTemplate formTaskSetTemplate)
    {
        ArgumentNullException.ThrowIfNull(transitions);

        if (formTaskSetTemplate == null)
        {
            // Without a template every transition is available.
            return transitions.Select(it => it.ToTransitionModel());
        }

        // Templates are matched with the type's own equality, not by Id, and completed tasks count
        // too.
        var taskTemplates = formTasks.Select(it => it.TaskTemplate)
            .ToHashSet();

        var unavailableStateIds = formTaskSetTemplate.EntityStates
            .Where(it =>
                it.TaskTemplates.Any(templateLink => taskTemplates.Contains(templateLink.TaskTemplate)))
            .Select(it => it.ScopeState.Id)
            .ToHashSet();

        // If state S links template T and any task uses T, transitions into S are dropped.
        return transitions.Where(it => !unavailableStateIds.Contains(it.Target.Id))
            .Select(it => it.ToTransitionModel());
    }
}
