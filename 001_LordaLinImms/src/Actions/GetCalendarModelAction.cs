/*
 * Builds the calendar view for the current user. After checking its inputs and resolving the user,
 * Execute derives a set of assignee ids from the filters. For each event kind the filters enable,
 * it fetches events through a Get*Async wrapper that caches per session. Each wrapper calls a
 * Do*Async query that reads the database and projects rows into CalendarEvent items via
 * CalendarProjectionBuilder. Disabled kinds become empty lists, and the four lists plus the user
 * are packed into one CalendarModel while the run is timed and logged.
 */
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Actions;

/// <summary>
/// Loads calendar event models for the current user.
/// </summary>
public class GetCalendarModelAction : BaseAction, IDataAction<CalendarModel>
{
    private const string TypeName = nameof(GetCalendarModelAction);

    private readonly ILogger logger = Logging.GetLogger<GetCalendarModelAction>();

    /// <summary>
    /// Gets the filters applied to the query.
    /// </summary>
    public CalendarFiltersModel CalendarFiltersModel { get; init; } = null!;

    /// <inheritdoc/>
    public async Task<CalendarModel> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        if (CalendarFiltersModel is null)
        {
            // CalendarFiltersModel defaults to null and must be set through its init accessor
            // before Execute, since every Show* flag and the assignee ids are read from it.
            throw new InvalidOperationException(nameof(CalendarFiltersModel));
        }

        ct.ThrowIfCancellationRequested();

        var totalWatchStartTimestamp = Stopwatch.GetTimestamp();

        logger.LogInformation("Executing {TypeName} ...", TypeName);

        var user = await GetUserAsync(dc, ct);

        if (user == null)
        {
            // Without a resolved user nothing is queried and null is returned, so callers must
            // handle a null model.
            return null!;
        }

        // An empty id collection means no assignee filter, so each Do*Async query then returns
        // matching rows for all assignees.
        var assigneeIds = CalendarProjectionBuilder.GetAssigneeIds(CalendarFiltersModel, user);

        // The loads are awaited one after another rather than in parallel, as a single EF Core
        // DbContext does not allow concurrent queries.
        var activities = CalendarFiltersModel.ShowActivities
            ? await GetActivitiesAsync(dc, assigneeIds, ct)
            : [];

        var cases = CalendarFiltersModel.ShowCases
            ? await GetCasesAsync(dc, assigneeIds, ct)
            : [];

        var workTickets = CalendarFiltersModel.ShowWorkTickets
            ? await GetWorkTicketsAsync(dc, assigneeIds, user, ct)
            : [];

        var unavailableBlocks = CalendarFiltersModel.ShowUnavailableBlocks
            ? await GetUnavailableBlocksAsync(dc, assigneeIds, ct)
            : [];

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));

        return new CalendarModel
        {
            Activities = activities,
            WorkTickets = workTickets,
            Cases = cases,
            UnavailableBlocks = unavailableBlocks,
            CurrentUser = user,
        };
    }

    private static Task<List<CalendarEvent>> GetActivitiesAsync(DbContext dc, ICollection<long> assigneeIds, CancellationToken ct)
    {
        // The cache key joins the assignee ids in ascending order, so {7, 3} and {3, 7} both map
        // to the segment "3:7" and share one entry; on a miss the factory runs the query with the
        // captured context and token.
        return SessionMemoryCache.Default.GetOrCreateAsync(CacheKey.For(typeof(GetCalendarModelAction), nameof(GetActivitiesAsync), string.Join(':', assigneeIds.OrderBy(it => it))), async entry =>
        {
            entry.WithProlongedExpiration();

            return await DoGetActivitiesAsync(dc, assigneeIds, ct);
        })!;
    }

    private static async Task<List<CalendarEvent>> DoGetActivitiesAsync(DbContext dc, ICollection<long> assigneeIds, CancellationToken ct)
    {
        // Category is loaded eagerly for the projection, and rows that are disabled, lack either
        // date, or have start not strictly before end (for example start equal to end) are
        // dropped.
        var query = dc.Set<Activity>()
            .Include(it => it.Category)
            .Where(it => !it.Disabled
                      && it.StartDate != null && it.EndDate != null && it.StartDate < it.EndDate);
        
        if (assigneeIds.Count != 0)
        {
            query = query.Where(it => assigneeIds.Contains(it.Assignee!.Id));
        }
        
        // No-tracking with identity resolution keeps results out of the change tracker while
        // letting rows that reference the same Category share one instance.
        var results = await query
            .AsNoTrackingWithIdentityResolution()
            .ToListAsync(ct);

        return results.Select(CalendarProjectionBuilder.CreateActivityEvent).ToList();
    }

    private static Task<List<CalendarEvent>> GetWorkTicketsAsync(DbContext dc, ICollection<long> assigneeIds, User user, CancellationToken ct)
    {
        // Unlike the other keys, this one also appends the user id, for example "3:7:42" for user
        // 42, because the projection below depends on that user's workflow permission.
        return SessionMemoryCache.Default.GetOrCreateAsync(CacheKey.For(typeof(GetCalendarModelAction), nameof(GetWorkTicketsAsync), string.Join(':', assigneeIds.OrderBy(it => it)) + ':' + user.Id), async entry =>
        {
            entry.WithProlongedExpiration();

            return await DoGetWorkTicketsAsync(dc, assigneeIds, user, ct);
        })!;
    }

    private static async Task<List<CalendarEvent>> DoGetWorkTicketsAsync(DbContext dc, ICollection<long> assigneeIds, User user, CancellationToken ct)
    {
        // Evaluated once per call and passed to every projected event, so all work tickets in one
        // result share the same permission setting.
        var hasWorkTicketWorkflowPermission = user.CanReadWorkTicketStateMachine();

        var query = dc.Set<WT>()
            .Include(it => it.Priority)
            .Include(it => it.State)
            .Where(it => it.Scheduled != null);
        
        if (assigneeIds.Count != 0)
        {
            // A ticket matches when any of its assigned users is among the requested assignees.
            query = query.Where(it => it.Assigned.Any(wtUser => assigneeIds.Contains(wtUser.User.Id)));
        }
        
        var results = await query
            .AsNoTrackingWithIdentityResolution()
            .ToListAsync(ct);

        return results.Select(it => CalendarProjectionBuilder.CreateWorkTicketEvent(it, hasWorkTicketWorkflowPermission)).ToList();
    }

    private static Task<List<CalendarEvent>> GetCasesAsync(DbContext dc, ICollection<long> assigneeIds, CancellationToken ct)
    {
        return SessionMemoryCache.Default.GetOrCreateAsync(CacheKey.For(typeof(GetCalendarModelAction), nameof(GetCasesAsync), string.Join(':', assigneeIds.OrderBy(it => it))), async entry =>
        {
            entry.WithProlongedExpiration();

            return await DoGetCasesAsync(dc, assigneeIds, ct);
        })!;
    }

    private static async Task<List<CalendarEvent>> DoGetCasesAsync(DbContext dc, ICollection<long> assigneeIds, CancellationToken ct)
    {
        // A case qualifies when it has a due date or at least one work ticket, and its priority
        // and work tickets are loaded eagerly alongside it.
        var query = dc.Set<SR>()
            .Include(it => it.Priority)
            .Include(it => it.WorkTickets)
            .Where(it => it.DueDate != null || it.WorkTickets.Count != 0);
        
        if (assigneeIds.Count != 0)
        {
            query = query.Where(it => it.Assigned.Any(wtUser => assigneeIds.Contains(wtUser.User.Id)));
        }
        
        var results = await query
            .AsNoTrackingWithIdentityResolution()
            .ToListAsync(ct);

        // SelectMany flattens the output, so one case can contribute several events or none,
        // depending on what CreateCaseEvents yields.
        return results.SelectMany(CalendarProjectionBuilder.CreateCaseEvents).ToList();
    }

    private static Task<List<CalendarEvent>> GetUnavailableBlocksAsync(DbContext dc, ICollection<long> assigneeIds, CancellationToken ct)
    {
        return SessionMemoryCache.Default.GetOrCreateAsync(CacheKey.For(typeof(GetCalendarModelAction), nameof(GetUnavailableBlocksAsync), string.Join(':', assigneeIds.OrderBy(it => it))), async entry =>
        {
            entry.WithProlongedExpiration();

            return await DoGetUnavailableBlocksAsync(dc, assigneeIds, ct);
        })!;
    }

    private static async Task<List<CalendarEvent>> DoGetUnavailableBlocksAsync(DbContext dc, ICollection<long> assigneeIds, CancellationToken ct)
    {
        // As with activities, only blocks with both bounds set and start strictly before end are
        // kept.
        var query = dc.Set<UnavailableScheduleBlock>()
            .Include(it => it.Category)
            .Where(it => it.StartDateTime != null && it.EndDateTime != null && it.StartDateTime < it.EndDateTime);
        
        if (assigneeIds.Count != 0)
        {
            query = query.Where(it => assigneeIds.Contains(it.Assignee!.Id));
        }
        
        var results = await query
            .AsNoTrackingWithIdentityResolution()
            .ToListAsync(ct);

        return results.Select(CalendarProjectionBuilder.CreateUnavailableBlockEvent).ToList();
    }
}
