/*
 * Provides extension helpers for ImmsTask. The accessors read navigations that GetDetails
 * eager-loads, while GetDeviceAsync runs its own query for the task's device.
 * OrderBySortItemDirectionImmsTask picks a primary sort key from a label. It then chains the
 * private tiebreakers, which cover status group, the current user's assignment, due date and
 * device name. The same direction flag is passed to every key, tiebreakers included.
 */
using System.Linq.Expressions;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Data.Extensions
{
    public static class ImmsTaskExtensions
    {
        /// <summary>
        /// Get the Work Ticket (if any) associated with the ImmsTask.
        /// </summary>
        public static WT? GetWorkTicket(this ImmsTask task)
        {
            // Takes only the first work-ticket link, so a task with several links yields one
            // ticket. Returns null when Wts is null or empty, or when that first link has no Wt.
            return task.Wts?.FirstOrDefault()?.Wt;
        }

        /// <summary>
        /// Get the Service Request to which the task is associated.
        /// </summary>
        public static SR? GetServiceRequest(this ImmsTask task)
        {
            return task.Sr;
        }

        /// <summary>
        /// Get the detail data for ImmsTask ... this is a convenience method intended to simplify client use of ImmsTask.
        /// </summary>
        public static IQueryable<ImmsTask> GetDetails(this IQueryable<ImmsTask> query)
        {
            // Each Include restarts from ImmsTask, so Wts→Wt→State loads ticket states and
            // Sr→Assigned loads request assignees. GetWorkTicket and GetServiceRequest read these
            // navigations.
            return query
                .Include(it => it.Form.Current)
                .Include(it => it.Form.Categories)
                .ThenInclude(it => it.Category)
                .Include(it => it.FormData)
                .ThenInclude(it => it.Revision)
                .Include(it => it.Wts)
                .ThenInclude(it => it.Wt)
                .ThenInclude(it => it.State)
                .Include(it => it.Sr)
                .ThenInclude(it => it.Assigned)
                .Include(it => it.CompletedBy)
                .Include(it => it!.Location);
        }
        
        /// <summary>
        /// Get the device of associated with the task's primary system.
        /// </summary>
        public static Task<Device?> GetDeviceAsync(this ImmsTask task, DbContext dc, CancellationToken ct)
        {
            // Runs a separate query matching task.DeviceId and completes with null when no device
            // has that id. It is not awaited here, and an EF Core context cannot start another
            // operation until this one finishes.
            return dc.Set<Device>()
                .Include(it => it.Type)
                .Include(it => it.State)
                .Include(it => it.Asset)
                .Include(it => it.Location)
                .FirstOrDefaultAsync(it => it.Id == task.DeviceId, ct);
        }
        
        public static IOrderedQueryable<QueryTaskModel> OrderBySortItemDirectionImmsTask(this IQueryable<QueryTaskModel> query, string sortItem, long userId, bool sortAscending)
        {
            // Labels match exactly and case-sensitively; any other value, including null, falls to
            // default.
            switch (sortItem)
            {
                case "System":
                    return query
                        .OrderBy(it => it.Device.Name, sortAscending)
                        .ThenOrderByStatusUserAndDueDate(userId, sortAscending)
                        .ThenOrderBySystemElementName(sortAscending);
                case "Location":
                    return query
                        .OrderBy(it => it.Task.Location.Name, sortAscending)
                        .ThenOrderByStatusUserAndDueDate(userId, sortAscending)
                        .ThenOrderBySystemElementName(sortAscending);
                // Unlike the other labels, this sorts by the raw Status value rather than the
                // active/inactive grouping.
                case "Status":
                    return query
                        .OrderBy(it => it.Task.Status, sortAscending)
                        .ThenOrderByAssigned(userId, sortAscending)
                        .ThenBy(it => it.Task.DueDate, sortAscending)
                        .ThenOrderBySystemElementName(sortAscending);
                case "Updated On":
                    return query
                        .OrderBy(it => it.Task.Updated, sortAscending)
                        .ThenOrderByStatusUserAndDueDate(userId, sortAscending)
                        .ThenOrderBySystemElementName(sortAscending);
                // Due date is primary here, so status group and assignment only break ties between
                // equal due dates.
                case "Due Date":
                    return query
                        .OrderBy(it => it.Task.DueDate, sortAscending)
                        .ThenOrderByStatus(sortAscending)
                        .ThenOrderByAssigned(userId, sortAscending)
                        .ThenOrderBySystemElementName(sortAscending);
                // Has no due-date key: active tasks are grouped apart from the rest, then the
                // user's assignments, then device name.
                default:
                    return query
                        .OrderByStatus(sortAscending)
                        .ThenOrderByAssigned(userId, sortAscending)
                        .ThenOrderBySystemElementName(sortAscending);
            }
        }
        
        private static IOrderedQueryable<QueryTaskModel> OrderByStatus(this IQueryable<QueryTaskModel> query, bool ascending)
        {
            // Collapses Status into two values: Open, InProgress and Paused give 0, and any other
            // status or null gives 1. For example, a Paused and an Open task tie at 0 and fall
            // through to the next key.
            return query
                .OrderBy(it =>
                        it.Task.Status.HasValue &&
                        (it.Task.Status == TaskStatus.Open ||
                         it.Task.Status == TaskStatus.InProgress ||
                         it.Task.Status == TaskStatus.Paused) ?
                    0 : 1
                    , ascending);
        }

        private static IOrderedQueryable<QueryTaskModel> ThenOrderByStatus(this IOrderedQueryable<QueryTaskModel> query, bool ascending)
        {
            return query
                .ThenBy(it =>
                        it.Task.Status.HasValue &&
                        (it.Task.Status == TaskStatus.Open ||
                         it.Task.Status == TaskStatus.InProgress ||
                         it.Task.Status == TaskStatus.Paused) ?
                    0 : 1
                    , ascending);
        }
        
        private static IOrderedQueryable<QueryTaskModel> ThenOrderByAssigned(this IOrderedQueryable<QueryTaskModel> query, long userId, bool ascending)
        {
            // The key is 0 when userId is an assignee of any linked work ticket or of the service
            // request, and 1 otherwise.
            return query
                .ThenBy(it =>
                        it.Task.Wts.Any(taskWt => taskWt.Wt.Assigned.Any(wta => wta.User.Id == userId)) ||
                        it.Task.Sr.Assigned.Any(srAssignee => srAssignee.User.Id == userId) ?
                    0 : 1
                    , ascending);
        }
        
        private static IOrderedQueryable<QueryTaskModel> ThenOrderBySystemElementName(this IOrderedQueryable<QueryTaskModel> query, bool ascending)
        {
            return query
                .ThenBy(it => it.Device.Name, ascending);
        }

        /// <summary>
        /// Shared tiebreaker chain for System, Location and Updated On: status group, then
        /// assignment, then due date.
        /// </summary>
        private static IOrderedQueryable<QueryTaskModel> ThenOrderByStatusUserAndDueDate(this IOrderedQueryable<QueryTaskModel> query, long userId, bool ascending)
        {
            return query
                .ThenOrderByStatus(ascending)
                .ThenOrderByAssigned(userId, ascending)
                .ThenBy(it => it.Task.DueDate, ascending);
        }
    }
}
