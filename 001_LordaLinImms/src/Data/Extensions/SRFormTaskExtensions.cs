/*
 * Extension methods that build Entity Framework Core queries over service-request entities. Some
 * eager-load related data for tasks and task-set templates, one filters machine transitions by
 * state and machine, and the rest keep only open states or requests. Each returns an unexecuted
 * IQueryable, so callers can add further filters before the query runs.
 */
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Extensions;

public static class SRFormTaskExtensions
{
    public static IQueryable<SRFormTask> GetDetails(this IQueryable<SRFormTask> query)
    {
        // Sr is included twice so that both its Category and its Contract load, since a
        // ThenInclude chain follows only one navigation path.
        return query
            .Include(it => it.Sr).ThenInclude(it => it.Category)
            .Include(it => it.Sr).ThenInclude(it => it.Contract)
            .Include(it => it.TaskTemplate)
            .Include(it => it.TaskSet).ThenInclude(it => it.TaskSetTemplate)
            .Include(it => it.Form).ThenInclude(it => it.Current)
            .Include(it => it.FormData).ThenInclude(it => it.Revision)
            .Include(it => it.UpdatedBy);
    }
}

public static class SRFormTaskSetTemplateExtensions
{
    public static IQueryable<SRFormTaskSetTemplate> GetDetails(this IQueryable<SRFormTaskSetTemplate> query)
    {
        return query
            .Include(it => it.EntityStates)
            .ThenInclude(it => it.ScopeState)
            .Include(it => it.EntityStates)
            .ThenInclude(it => it.TaskTemplates)
            .ThenInclude(it => it.TaskTemplate);
    }
}

public static class SRMachineTransitionExtensions
{
    public static IQueryable<SRMachineTransition> GetTransitions(
        this IQueryable<SRMachineTransition> query,
        long stateId, long machineId, bool includeAll = false)
    {
        if (machineId == 0)
        {
            // A machine id of zero returns an empty query through Take(0) instead of filtering on
            // that id.
            return query.Take(0);
        }
        
        return query
            .Include(it => it.Target).ThenInclude(it => it.Logicals)
            .Include(it => it.Permission)
            .Where(it => (includeAll || it.Source.Id == stateId) &&
                         it.Machine.Id == machineId && !it.Disabled && !it.Undo)
            .OrderBy(it => it.Target.Order);
    }
}

public static class SRStateExtensions
{
    public static IQueryable<SRState> WhereStateIsOpen(this IQueryable<SRState> query)
    {
        return query
            .Where(state => !state.Logicals.Any(logical => 
                SRState.NotOpenStateLogicalSet.Contains(logical.Kind)));
    }

    public static IQueryable<SR> WhereWorkPackageIsOpen(this IQueryable<SR> query)
    {
        return query
            .Where(sr =>
                sr.StateId == null ||
                !sr.State.Logicals.Any(logical =>
                    SRState.NotOpenStateLogicalSet.Contains(logical.Kind)));
    }
}
