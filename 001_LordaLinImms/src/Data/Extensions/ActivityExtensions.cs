/*
 * Adds eager loading to activity queries, so one query brings back an activity with its billable
 * labor and category, assignee, service request, update author, task, and contract labor rates and
 * calendar.
 */
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Data.Extensions;

public static class ActivityExtensions
{
    public static IQueryable<Activity> GetActivityDetails( this IQueryable<Activity> query )
    {
        return query.Include( it => it.BillableLabor ).ThenInclude( it => it.Category )
                    .Include( it => it.Assignee )
                    .Include( it => it.Category )
                    .Include( it => it.Sr ).ThenInclude( it => it.State.Logicals )
                    .Include( it => it.Wt.Sr ).ThenInclude( it => it.State.Logicals )
                    .Include( it => it.Update ).ThenInclude( it => it.CreatedBy )
                    .Include( it => it.Task )
                    .Include( it => it.Contract ).ThenInclude( it => it.ContractServiceTerms.LaborRates )
                    .Include( it => it.Contract.Calendar );
    }
}
