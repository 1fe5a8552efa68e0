using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Actions
{
    /// <summary>
    /// Queries, projects, and returns the available WorkTickets for display on the 
    /// System Dashboard View.
    /// </summary>
    public class GetWorkTicketListModelsAction
        : IDataAction<WorkTicketListDataModel>, IPageable
    {
        private readonly ITimeZoneOffsetProvider timeZoneOffsetProvider;
        private readonly ILogger logger;
        private const string TypeName = nameof(GetWorkTicketListModelsAction);
        private sealed record SystemFilterCache(
            string MaterializedPath);
        private Task<SystemFilterCache> systemFilterCacheTask;

        public GetWorkTicketListModelsAction(ITimeZoneOffsetProvider timeZoneOffsetProvider)
        {
            this.timeZoneOffsetProvider = timeZoneOffsetProvider;
            this.logger = Logging.GetLogger<GetWorkTicketListModelsAction>();
        }

        /// <summary>
        /// Filter by ProductionCellTaskTemplateIds
        /// </summary>
        public HashSet<long> ProductionCellTaskTemplateIds { get; init; } = [];

        /// <summary>
        /// Filter by AssigneeIds
        /// </summary>
        public HashSet<long> AssigneeIds { get; set; } = [];

        /// <summary>
        /// Filter by ContractIds
        /// </summary>
        public HashSet<long> ContractIds { get; set; } = [];

        /// <summary>
        /// Filter by SrCategoryIds
        /// </summary>
        public HashSet<long> SrCategoryIds { get; set; } = [];

        /// <summary>
        /// Filter by LocationIds
        /// </summary>
        public HashSet<long> LocationIds { get; set; } = [];

        /// <summary>
        /// Filter by WtStateIds
        /// </summary>
        public HashSet<long> WtStateIds { get; set; } = [];

        /// <summary>
        /// Filter by PriorityIds
        /// </summary>
        public HashSet<long> PriorityIds { get; set; } = [];

        /// <summary>
        /// Filter by WorkTicketIds
        /// </summary>
        public HashSet<long> WorkTicketIds { get; init; } = [];

        /// <summary>
        /// The DueDate to filter by
        /// </summary>
        public DueDate DueDate { get; set; }

        /// <summary>
        /// The property to group by
        /// </summary>
        public EntityGrouping Grouping { get; set; }

        /// <summary>
        /// Filter by ScheduledDate
        /// </summary>
        public ScheduledDate ScheduledDate { get; set; }

        /// <summary>
        /// A string to in the WT Number field to filter by.
        /// </summary>
        public string SearchQuery { get; set; }

        /// <summary>
        /// Used to sort the WTList 
        /// </summary>
        public string SortItem { get; set; }

        /// <summary>
        /// True if sorting in Ascending order, else sorts descending order.
        /// </summary>
        public bool SortAscending { get; set; }

        /// <summary>
        /// Filter by SystemId
        /// </summary>
        public long SystemId { get; set; }

        /// <summary>
        /// The user session to associate with.
        /// </summary>
        public IHasUserSession HasUserSession { get; set; }

        /// <summary>
        /// The page to return.
        /// </summary>
        public int Page { get; set; }

        /// <summary>
        /// The number of items per page.
        /// </summary>
        public int PageSize { get; set; }

        /// <summary>
        /// <para>
        /// Method for getting summary info about the entity list 
        /// view that is initially requested for the dashboard page.
        /// </para>
        /// </summary>
        public async Task<WorkTicketListDataModel> Execute(DataContext dc, CancellationToken ct = default)
        {
            ct.ThrowIfCancellationRequested();

            var user = await GetCurrentUser(dc, ct);

            var q = await GenerateWorkTicketQueryAsync(dc, false, user, ct);

            var sw = Stopwatch.StartNew();
            // Only ids are fetched here. The models are built from them in a separate step, and
            // each step is timed on its own.
            if (((IPageable)this).IsPaged)
                q = q.Skip(Page * PageSize).Take(PageSize);
            var workTicketIds = await q.Select(it => it.Id).ToArrayAsync(ct);
            logger.LogInformation("{type}: It took {firstElapsedMilliseconds} ms to get IDs for {entityCount} workTickets",
                TypeName, sw.ElapsedMilliseconds, workTicketIds.Length);

            sw.Restart();
            var workTicketModels = await GenerateWorkTicketListModelsFromIDsAsync(dc, workTicketIds, ct);
            logger.LogInformation("{type}: It took {secondElapsedMilliseconds} ms to generate {modelCount} WorkTicketListModels",
                TypeName, sw.ElapsedMilliseconds, workTicketModels.Length);

            // The summary runs two more queries of its own after the list is built. Both reuse the
            // cached system path.
            var summary = await ResolveSummaryAsync(dc, user, ct);
            var workTicketHeader = new WorkTicketListDataModel
            {
                SummaryBarModel = summary,
                Models = workTicketModels
            };

            return workTicketHeader;
        }

        private Task<User> GetCurrentUser(DbContext dc, CancellationToken ct) => dc.GetUserAsync(HasUserSession, ct);

        /// <summary>
        /// Builds the list models for the given ids, in the order of the ids; ids with no work
        /// ticket are skipped.
        /// </summary>
        private async Task<WorkTicketListModel[]> GenerateWorkTicketListModelsFromIDsAsync(DbContext dc, long[] workTicketIds, CancellationToken ct)
        {
            var workTickets = await dc.Set<WT>()
                .GetWorkTicketListForListView()
                .Where(it => workTicketIds.Contains(it.Id))
                .AsNoTrackingWithIdentityResolution()
                .ToDictionaryAsync(it => it.Id, ct);

            return workTicketIds
                .Where(workTickets.ContainsKey)
                .Select(id => new WorkTicketListModel(workTickets[id], timeZoneOffsetProvider))
                .ToArray();
        }

        private async Task<IQueryable<WT>> GenerateWorkTicketQueryAsync(DbContext dc, bool forCount, User currentUser, CancellationToken ct,
            bool includeNavigations = true, bool applyOrdering = true)
        {
            ct.ThrowIfCancellationRequested();

            // Count and summary queries use the bare set, since loading the list-view navigations
            // is only needed when models are built.
            var q = forCount || !includeNavigations
                ? dc.Set<WT>()
                : dc.Set<WT>().GetWorkTicketListForListView();

            // Reference-only synced rows are never listed or counted.
            q = q.Where(it => !it.SyncStatus.HasFlag(DataSyncStatus.IsReference));

            // This restriction also applies to counts, so it narrows the total as well as the
            // shown list.
            if (WorkTicketIds.Count > 0)
                q = q.Where(it => WorkTicketIds.Contains(it.Id));

            if (!forCount)
            {
                HashSet<long> validSrIds = null;
                if (ProductionCellTaskTemplateIds.Count > 0)
                {
                    // Only tasks that are open, in progress or paused count. Tasks are joined to
                    // issues on the same device to collect the SR ids of those issues.
                    var activeSrIds = await dc.Set<Data.Entities.DeviceTask>()
                        .Where(deviceTask => deviceTask.TaskTemplateId.HasValue
                            && ProductionCellTaskTemplateIds.Contains(deviceTask.TaskTemplateId.Value)
                            && (deviceTask.Status == Client.TaskStatus.Open
                                || deviceTask.Status == Client.TaskStatus.InProgress
                                || deviceTask.Status == Client.TaskStatus.Paused))
                        .Join(dc.Set<DeviceIssue>(),
                            task => task.DeviceId, issue => issue.DeviceId,
                            (_, issue) => issue.SrId)
                        .ToHashSetAsync(ct);

                    validSrIds = activeSrIds;
                }

                if (validSrIds != null)
                    q = validSrIds.Count > 0
                        ? q.Where(it => it.SrId.HasValue && validSrIds.Contains(it.SrId.Value))
                        : q.Where(_ => false);

                // A ticket matches if any one of its assignees is in the set. Assignee rows
                // without a user are ignored.
                if (AssigneeIds.Count > 0)
                    q = q.Where(it => it.Assigned.Any(wtAssignee =>
                        wtAssignee.UserId != null &&
                        AssigneeIds.Contains(wtAssignee.UserId.Value)));

                if (ContractIds.Count > 0)
                    q = q.Where(it => it.ContractId != null &&
                                      ContractIds.Contains(it.ContractId.Value));

                if (SrCategoryIds.Count > 0)
                    q = q.Where(it => it.Sr != null &&
                                      it.Sr.CategoryId != null &&
                                      SrCategoryIds.Contains(it.Sr.CategoryId.Value));

                if (LocationIds.Count > 0)
                    q = q.Where(it => it.LocationId != null &&
                                      LocationIds.Contains(it.LocationId.Value));

                if (WtStateIds.Count > 0)
                    q = q.Where(it => it.StateId != null &&
                                      WtStateIds.Contains(it.StateId.Value));

                if (PriorityIds.Count > 0)
                    q = q.Where(it => it.PriorityId != null &&
                                      PriorityIds.Contains(it.PriorityId.Value));

                if (!string.IsNullOrWhiteSpace(SearchQuery))
                    q = q.Where(it => EF.Functions.Like(it.Number, $"%{SearchQuery}%"));

                // Today is the inclusive start and tomorrow the exclusive end of the local day, so
                // a date exactly at tomorrow's start is left out of "today".
                var (today, tomorrow) = DateHelper.GetLocalTodayRange();

                switch (ScheduledDate)
                {
                    case ScheduledDate.Today:
                        q = q.Where(it => it.Scheduled.HasValue &&
                                          it.Scheduled.Value >= today &&
                                          it.Scheduled.Value < tomorrow);
                        // This falls through into the All branch so the due date and grouping
                        // filters still apply on top of the scheduled filter.
                        goto case ScheduledDate.All;
                    case ScheduledDate.PastDue:
                        // "Past due" means strictly before the start of today. Tickets with no
                        // date never match.
                        q = q.Where(it => it.Scheduled.HasValue &&
                                          it.Scheduled.Value < today);
                        // This falls through the same way as the Today case.
                        goto case ScheduledDate.All;
                    case ScheduledDate.All:
                        switch (DueDate)
                        {
                            case DueDate.Today:
                                q = q.Where(it => it.Due.HasValue &&
                                                  it.Due.Value >= today &&
                                                  it.Due.Value < tomorrow);
                                break;
                            case DueDate.PastDue:
                                q = q.Where(it => it.Due.HasValue &&
                                                  it.Due.Value < today);
                                break;
                            case DueDate.All:
                                break;
                            default:
                                // Any enum value not handled here fails the whole request rather
                                // than silently skipping the filter.
                                throw new ArgumentOutOfRangeException(nameof(DueDate), DueDate, null);
                        }

                        switch (Grouping)
                        {
                            case EntityGrouping.My:
                                // This matches the session's UserId against the assignee's SyncId,
                                // not against currentUser.Id as the CreatedBy case does.
                                q = q.Where(it => it.Assigned.Any(wtAssignee => 
                                    wtAssignee.User.SyncId == HasUserSession.UserSession.UserId));
                                break;
                            case EntityGrouping.Initiated:
                                q = q.Where(it => it.CreatedById == currentUser.Id);
                                break;
                            case EntityGrouping.All:
                                break;
                            default:
                                throw new ArgumentOutOfRangeException(nameof(Grouping), Grouping, null);
                        }

                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(ScheduledDate), ScheduledDate, null);
                }
            }

            q = await BuildSystemQueryAsync(dc, q, ct);

            if (forCount || !applyOrdering)
                return q;

            // Ordering is skipped for counts because it does not change a count.
            return q.OrderBySortItemDirection(SortItem, SortAscending);
        }


        private async Task<IQueryable<WT>> BuildSystemQueryAsync(DbContext dc, IQueryable<WT> q, CancellationToken ct)
        {
            // No system chosen: every ticket counts, as the case and device lists treat an empty system filter.
            if (SystemId == 0)
                return q;

            var cache = await GetSystemFilterCacheAsync(dc, ct);
            var materializedPath = cache.MaterializedPath;

            // A system missing from the local data (or with a blank path) matches no ticket, as the case
            // list matches no case for it, rather than a prefix that would match every ticket's path.
            if (string.IsNullOrWhiteSpace(materializedPath))
                return q.Where(_ => false);

            // A ticket belongs to the system when one of its devices lies under it. This is a prefix
            // match, so devices under the system's descendants count too: "a/b" also matches "a/b/c".
            return q.Where(it => it.Devices.Any(wtDevice => wtDevice.DeviceIssue.Device != null &&
                wtDevice.DeviceIssue.Device.MaterializedPath.Path.StartsWith(materializedPath)));
        }

        private async Task<SystemFilterCache> GetSystemFilterCacheAsync(DbContext dc, CancellationToken ct)
        {
            // The first call stores its task, and every later call on this instance reuses it,
            // including the call's DbContext and token. Execute builds three queries but looks up
            // the system path only once.
            systemFilterCacheTask ??= ResolveSystemFilterCacheAsync(dc, ct);

            return await systemFilterCacheTask;
        }

        private async Task<SystemFilterCache> ResolveSystemFilterCacheAsync(DbContext dc, CancellationToken ct)
        {
            var materializedPath = await dc.Set<Device>()
                .Where(it => it.Id == SystemId)
                .Select(it => it.MaterializedPath.Path)
                .FirstOrDefaultAsync(ct);

            return new SystemFilterCache(
                MaterializedPath: materializedPath);
        }

        /// <summary>
        /// Generates a summary for the SummaryBarView to use when displaying to the user.
        /// </summary>
        private async Task<EntityListSummaryBarModel> ResolveSummaryAsync(DbContext dc,
            User currentUser, CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();

            // This will be used when requesting a List count to make an accurate initial request.
            var q = await GenerateWorkTicketQueryAsync(dc, false, currentUser, ct,
                false, false);

            // Grouping on a constant returns both tallies in a single row from one query. With no
            // matching tickets there is no group, so FirstOrDefault yields null and the zero
            // fallback applies. The fallback uses the same anonymous shape so that ?? can combine
            // the two.
            var wtTallies = await q
                .GroupBy(_ => 1)
                .Select(grouping => new 
                { 
                    Total = grouping.Count(),
                    Open = grouping.Count(it => !it.State.Logicals.Any(l => WTState.NotOpenStateLogicalSet.Contains(l.Kind)))
                })
                .FirstOrDefaultAsync(ct) 
                ?? new 
                { 
                    Total = 0,
                    Open = 0
                };

            // The shown count comes from the filtered query, so it never exceeds the total from
            // the count query.
            var shownItemsCount = wtTallies.Total;
            var openItemsCount = wtTallies.Open;

            // The count query only applies the reference, WorkTicketIds and system filters. This
            // is the total before any user filter, so subtracting the filtered shown count gives
            // the number hidden by filters. For example, 40 total and 25 shown gives 15 hidden.
            q = await GenerateWorkTicketQueryAsync(dc, true, currentUser, ct);
            var totalCount = await q.CountAsync(ct);

            var summary = new EntityListSummaryBarModel
            {
                EntityNamePlural = AppResources.WorkTickets,
                ShownItemsCount = shownItemsCount,
                OpenItemsCount = openItemsCount,
                HiddenByFiltersItemsCount = totalCount - shownItemsCount
            };

            return summary;
        }
    }
}
