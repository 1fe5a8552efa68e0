/*
 * Builds Entity Framework Core queries over task records. One extension eagerly loads everything a
 * task detail needs. The other orders QueryTaskModel rows by a sort-column name and passes one
 * direction flag to every key. Most named columns put their own key first and then share a private
 * tie-breaker chain: active tasks first, then tasks assigned to the given user, then due date.
 */
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Data.Extensions;

public static class TaskWtExtensions
{
    /// <summary>
    /// Adds eager loading only and does not filter, so callers can chain Where or paging before or
    /// after it.
    /// </summary>
    public static IQueryable<TaskWT> GetDetails(
        this IQueryable<TaskWT> query
    )
    {
        // Each ThenInclude continues the Include just before it, so Task.Wts loads each Wt and
        // then that Wt's Assigned list; dropping a level leaves those navigations unloaded.
        return query.Include(it => it.Task.Form.Current)
            .Include(it => it.Task.FormData)
            .ThenInclude(it => it.Revision)
            .Include(it => it.Task.Wts)
            .ThenInclude(it => it.Wt)
            .ThenInclude(it => it.Assigned)
            .Include(it => it.Task.Sr)
            .Include(it => it.Task.CompletedBy)
            .Include(it => it.Task.Location);
    }
    
    /// <summary>
    /// Picks the primary key from the exact, case-sensitive sortItem text and returns an ordered
    /// query for further ThenBy calls or paging.
    /// </summary>
    public static IOrderedQueryable<QueryTaskModel> OrderBySortItemDirectionTaskWt(this
        IQueryable<QueryTaskModel> query, string sortItem, long userId, bool sortAscending)
    {
        // Any sortItem that matches no case label, including null or an empty string, goes to the
        // default ordering.
        switch (sortItem)
        {
            case "System":
                return query.OrderBy(it => it.Device.Name, sortAscending)
                    .ThenOrderByStatusUserAndDueDate(userId, sortAscending);

            case "Location":
                return query.OrderBy(it => it.Task.Location.Name, sortAscending)
                    .ThenOrderByStatusUserAndDueDate(userId, sortAscending);

            // Status is already the primary key here, so only the user-assignment and due-date
            // tie-breakers follow.
            case "Status":
                return query.OrderBy(it => it.Task.Status, sortAscending)
                    .ThenBy(it => it.Wt.Assigned.Any(wtAssignee => wtAssignee.UserId == userId) ||
                                  it.Wt.Sr.Assigned.Any(srAssignee => srAssignee.UserId == userId)
                        ? 0
                        : 1, sortAscending)
                    .ThenBy(it => it.Task.DueDate, sortAscending);

            case "Updated On":
                return query.OrderBy(it => it.Task.Updated, sortAscending)
                    .ThenOrderByStatusUserAndDueDate(userId, sortAscending);

            // Due date leads here, so the due-date tie-breaker is left out and the status and
            // assignment keys follow it.
            case "Due Date":
                return query.OrderBy(it => it.Task.DueDate, sortAscending)
                    .ThenBy(it => it.Task.Status.HasValue &&
                                  (it.Task.Status == TaskStatus.Open || it.Task.Status == TaskStatus.InProgress ||
                                   it.Task.Status == TaskStatus.Paused)
                        ? 0
                        : 1, sortAscending)
                    .ThenBy(it => it.Wt.Assigned.Any(wtAssignee => wtAssignee.UserId == userId) ||
                                  it.Wt.Sr.Assigned.Any(srAssignee => srAssignee.UserId == userId)
                        ? 0
                        : 1, sortAscending);

            // Uses the OrderBy and ThenBy overloads without a direction flag, so sortAscending has
            // no effect on this ordering.
            default:
                return query.OrderBy(it => it.Task.Status.HasValue &&
                                           (it.Task.Status == TaskStatus.Open || it.Task.Status == TaskStatus.InProgress ||
                                            it.Task.Status == TaskStatus.Paused)
                        ? 0
                        : 1)
                    .ThenBy(it => it.Wt.Assigned.Any(wtAssignee => wtAssignee.UserId == userId) ||
                                  it.Wt.Sr.Assigned.Any(srAssignee => srAssignee.UserId == userId)
                        ? 0
                        : 1)
                    .ThenBy(it => it.Task.DueDate);
        }
    }

    /// <summary>
    /// Shared tie-breaker for the System, Location and Updated On cases, applied after their
    /// primary key.
    /// </summary>
    private static IOrderedQueryable<QueryTaskModel> ThenOrderByStatusUserAndDueDate(
        this IOrderedQueryable<QueryTaskModel> query, long userId, bool ascending)
    {
        // For example, an Open task assigned to userId through its Wt's Sr gets keys (0, 0), and a
        // task with null status and no such assignment gets (1, 1).
        return query.ThenBy(it => it.Task.Status.HasValue &&
                                  (it.Task.Status == TaskStatus.Open || it.Task.Status == TaskStatus.InProgress ||
                                   it.Task.Status == TaskStatus.Paused)
                ? 0
                : 1, ascending)
            .ThenBy(it => it.Wt.Assigned.Any(wtAssignee => wtAssignee.User.Id == userId) ||
                          it.Wt.Sr.Assigned.Any(srAssignee => srAssignee.User.Id == userId)
                ? 0
                : 1, ascending)
            .ThenBy(it => it.Task.DueDate, ascending);
    }
}
