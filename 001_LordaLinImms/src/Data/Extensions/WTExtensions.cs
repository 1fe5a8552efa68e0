/*
 * Extension methods on queryable work tickets that pick how much related data Entity Framework
 * Core loads alongside each ticket, from a broad list set to a narrow set for updates, plus a
 * helper that applies a sort named by a string. Each method only adds to the query and returns it,
 * so calls can be chained before the query runs. Include paths from chained methods combine, so a
 * caller can pair GetDetails with GetAdditionalDetails to load both sets.
 */
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Data.Extensions;

/// <summary>
/// Include sets differ in scope: GetWorkTicketList also loads creator, assignees, form tasks and
/// device symptoms, GetWorkTicketListForListView drops creator, assignees and form tasks, and
/// GetDetailsForUpdate skips nested collections and loads the last update and last state update
/// records.
/// </summary>
public static class WTExtensions
{
    /// <summary>
    /// Includes essential details only to generate a work ticket list.
    /// </summary>
    public static IQueryable<WT> GetWorkTicketList(this IQueryable<WT> query) =>
        query
            .Include(it => it.Category)
            .Include(it => it.Priority)
            .Include(it => it.State)
                .ThenInclude(it => it.Logicals)
            .Include(it => it.Contract)
                .ThenInclude(it => it.Calendar)
            .Include(it => it.Location)
            .Include(it => it.CreatedBy)
            .Include(it => it.Assigned)
                .ThenInclude(it => it.User)
            .Include(it => it.Devices)
                .ThenInclude(it => it.DeviceIssue)
                .ThenInclude(it => it.Symptoms)
                .ThenInclude(it => it.Symptom)
            .Include(it => it.Devices)
                .ThenInclude(it => it.DeviceIssue)
                .ThenInclude(it => it.Device)
            .Include(it => it.PmRule)
            .Include(it => it.Sr.Symptoms)
                .ThenInclude(it => it.Symptom)
            .Include(it => it.FormTasks)
                .ThenInclude(it => it.TaskTemplate);

    /// <summary>
    /// Includes minimal details for displaying work tickets in a list view.
    /// </summary>
    public static IQueryable<WT> GetWorkTicketListForListView(this IQueryable<WT> query) =>
        query
            .Include(it => it.Category)
            .Include(it => it.Priority)
            .Include(it => it.State)
            .ThenInclude(it => it.Logicals)
            .Include(it => it.Contract)
            .ThenInclude(it => it.Calendar)
            .Include(it => it.Location)
            .Include(it => it.Devices)
            .ThenInclude(it => it.DeviceIssue)
            .ThenInclude(it => it.Symptoms)
            .ThenInclude(it => it.Symptom)
            .Include(it => it.Devices)
            .ThenInclude(it => it.DeviceIssue)
            .ThenInclude(it => it.Device)
            .Include(it => it.PmRule)
            .Include(it => it.Sr.Symptoms)
            .ThenInclude(it => it.Symptom);

    /// <summary>
    /// This includes essential details and additional details. This might slow
    /// the query down so don't overuse it.
    /// </summary>
    public static IQueryable<WT> GetDetails(this IQueryable<WT> query) =>
        query
            .Include(it => it.Sr.Contract)
            .Include(it => it.Category)
            .Include(it => it.Priority)
            .Include(it => it.Location)
            .Include(it => it.State)
                .ThenInclude(it => it.Logicals)
            .Include(it => it.Sr.State)
                .ThenInclude(it => it.Logicals)
            .Include(it => it.Contract)
                .ThenInclude(it => it.Calendar)
            .Include(it => it.CreatedBy)
            .Include(it => it.Lead)
            .Include(it => it.Assigned)
                .ThenInclude(it => it.User)
            .Include(it => it.Sr.Symptoms)
                .ThenInclude(it => it.Symptom);

    /// <summary>
    /// Includes minimal details to allow the work ticket record to be displayed
    /// and then updated with details about its last momentous update and its
    /// most recent state update.
    /// </summary>
    public static IQueryable<WT> GetDetailsForUpdate(this IQueryable<WT> query) =>
        query
            .Include(it => it.Contract)
            .Include(it => it.Assigned)
            .Include(it => it.UpdatedBy)
            .Include(it => it.State)
            .Include(it => it.LastUpdate)
            .Include(it => it.LastStateUpdate);

    /// <summary>
    /// Additional details are used less frequently in the application but are
    /// available to include when we need them.
    /// </summary>
    public static IQueryable<WT> GetAdditionalDetails(this IQueryable<WT> query) =>
        query
            .Include(it => it.Contract)
            .Include(it => it.PmRule)
            .Include(it => it.Sr)
            .ThenInclude(it => it.EstimatedCost)
            .Include(it => it.Sr.JobNumber);

    /// <summary>
    /// Direction is passed to each OrderBy or ThenBy that takes sortAscending, and every multi-key
    /// case breaks ties by Name in that same direction. An unrecognised sortItem, including null or
    /// a different letter case, returns the query with no ordering added.
    /// </summary>
    public static IQueryable<WT> OrderBySortItemDirection(this IQueryable<WT> query, string sortItem,
        bool sortAscending = true)
    {
        // For "Status", a null State.Order becomes int.MaxValue, so unordered states come last
        // when ascending and first when descending. For "Scheduled Date" the first key ignores
        // direction, so scheduled tickets always precede unscheduled ones: with dates 2, none, 1,
        // ascending gives 1, 2, none and descending gives 2, 1, none. Within equal dates, higher
        // PriorityNum always comes first, whatever the direction.
        return sortItem switch
        {
            "Name" => query
                .OrderBy(it => it.Name, sortAscending),
            "Status" => query
                .OrderBy(it => it.State.Order ?? int.MaxValue, sortAscending)
                .ThenBy(it => it.Name, sortAscending),
            "Scheduled Date" => query
                .OrderBy(it => it.Scheduled != null ? 0 : 1)
                .ThenBy(it => it.Scheduled, sortAscending)
                .ThenByDescending(it => it.Priority.PriorityNum)
                .ThenBy(it => it.Name, sortAscending),
            "Priority" => query
                .OrderBy(it => it.Priority.PriorityNum, sortAscending)
                .ThenBy(it => it.Name, sortAscending),
            "Location" => query
                .OrderBy(it => it.Location.Name, sortAscending)
                .ThenBy(it => it.Name, sortAscending),
            _ => query
        };
    }
}
