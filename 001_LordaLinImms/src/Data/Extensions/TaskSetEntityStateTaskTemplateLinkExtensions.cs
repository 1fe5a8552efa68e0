/*
 * Loads and indexes the links between task templates and task set entity states, then resolves the
 * scope states that apply to one task. One query overload filters by a list of task set template
 * ids. The other filters by a single task's pair of template ids, and each adds eager loads.
 * ToTaskStateLookup groups loaded links by (task template id, task set template id), so
 * GetStatesForTask and GetLinksForTask can fetch a task's group by key. The list-based
 * GetStatesForTask gives the same result by scanning the links instead.
 */
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Extensions;

public static class TaskSetEntityStateTaskTemplateLinkExtensions
{
    public static IQueryable<TaskSetEntityStateTaskTemplateLink> GetTaskSetTaskTemplateLinks(
        this IQueryable<TaskSetEntityStateTaskTemplateLink> query, IEnumerable<long> taskSetTemplateIds)
    {
        // The ids feed the Contains filter below. An empty collection is allowed and matches no
        // rows.
        if (taskSetTemplateIds is null)
        {
            throw new ArgumentNullException(nameof(taskSetTemplateIds));
        }
        // Eagerly loads each link's scope state and task set template, its task template with the
        // form when that template is an SRFormTaskTemplate, and each precondition's preceding
        // template.
        return query
            .Include(it => it.TaskSetEntityState.ScopeState)
            .Include(it => it.TaskSetEntityState.TaskSetTemplate)
            .Include(it => it.TaskTemplate)
            .ThenInclude(it => ((SRFormTaskTemplate)it).Form)
            .Include(it => it.Preconditions)
            .ThenInclude(it => it.PrecedingTaskTemplate)
            .Where(it => taskSetTemplateIds.Contains(it.TaskSetEntityState.TaskSetTemplate.Id));
    }

    public static IQueryable<TaskSetEntityStateTaskTemplateLink> GetTaskSetTaskTemplateLinks(
        this IQueryable<TaskSetEntityStateTaskTemplateLink> query, Entities.Task task)
    {
        if (task is null)
        {
            throw new ArgumentNullException(nameof(task));
        }

        // Without both template ids there is nothing to match, so an empty query is returned that
        // callers can still compose and execute.
        if (task.TaskTemplate is null || task.TaskSet?.TaskSetTemplate is null)
        {
            return query.Take(0);
        }

        // Unlike the id-list overload, this does not load the task template. Instead it goes one
        // level deeper, loading the task instances of each preceding template.
        return query
            .Include(it => it.TaskSetEntityState.ScopeState)
            .Include(it => it.TaskSetEntityState.TaskSetTemplate)
            .Include(it => it.Preconditions)
            .ThenInclude(it => it.PrecedingTaskTemplate)
            .ThenInclude(it => it.TaskInstances)
            .Where(it => it.TaskTemplate.Id == task.TaskTemplate.Id
                         && it.TaskSetEntityState.TaskSetTemplate.Id == task.TaskSet.TaskSetTemplate.Id);
    }

    public static ILookup<(long? TaskTemplateId, long? TaskSetTemplateId), TaskSetEntityStateTaskTemplateLink>
        ToTaskStateLookup(this IEnumerable<TaskSetEntityStateTaskTemplateLink> taskSetTaskTemplateLinks)
    {
        // Links without a loaded TaskSetEntityState are dropped because the key reads its
        // TaskSetTemplateId. Links sharing a pair share one group: two links for template 7 in set
        // template 3 both sit under (7, 3).
        return taskSetTaskTemplateLinks
            .Where(it => it.TaskSetEntityState is not null)
            .ToLookup(it => (it.TaskTemplateId, it.TaskSetEntityState.TaskSetTemplateId));
    }

    // For standalone tasks (where taskSetTemplate is null), always return empty list
    public static List<EntityState> GetStatesForTask(
        this ILookup<(long? TaskTemplateId, long? TaskSetTemplateId), TaskSetEntityStateTaskTemplateLink>
            taskStateLookup, Entities.Task task)
    {
        // A task with no task set or template id has no key. An ILookup indexer returns an empty
        // sequence for an absent key, so an unmatched task also gets an empty list.
        if (task?.TaskSet is null || task.TaskTemplateId is null)
        {
            return [];
        }

        return taskStateLookup[(task.TaskTemplateId, task.TaskSet.TaskSetTemplateId)]
            .Select(it => it.TaskSetEntityState.ScopeState)
            .ToList();
    }

// For standalone tasks (where taskSetTemplate is null), always return empty list
    public static IEnumerable<TaskSetEntityStateTaskTemplateLink> GetLinksForTask(
        this ILookup<(long? TaskTemplateId, long? TaskSetTemplateId), TaskSetEntityStateTaskTemplateLink>
            taskStateLookup, Entities.Task task)
    {
        if (task?.TaskSet is null || task.TaskTemplateId is null)
        {
            return [];
        }

        // Returns the group as stored in the lookup; an unknown pair yields an empty sequence
        // rather than throwing.
        return taskStateLookup[(task.TaskTemplateId, task.TaskSet.TaskSetTemplateId)];
    }

    // For standalone tasks (where taskSetTemplate is null), always return empty list
    public static List<EntityState> GetStatesForTask(
        this IEnumerable<TaskSetEntityStateTaskTemplateLink> taskSetTaskTemplateLinks, Entities.Task task)
    {
        if (task?.TaskSet is null || task.TaskTemplateId is null)
        {
            return [];
        }
        // Matches the same pair as the lookup overload, but by one linear pass over the links per
        // call. Links with no TaskSetEntityState are skipped, as in ToTaskStateLookup.
        return taskSetTaskTemplateLinks
            .Where(it => it.TaskTemplateId == task.TaskTemplateId && it.TaskSetEntityState is not null &&
                         it.TaskSetEntityState.TaskSetTemplateId == task.TaskSet.TaskSetTemplateId)
            .Select(it => it.TaskSetEntityState.ScopeState)
            .ToList();
    }
}
