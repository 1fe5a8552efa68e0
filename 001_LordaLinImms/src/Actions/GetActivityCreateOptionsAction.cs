/*
 * Gathers what a user may create an activity against: contracts covered by their activity-create
 * permission, plus cases and work tickets they recently updated. Execute resolves the user, then
 * awaits three loaders in turn on the one DataContext, timing each with Stopwatch timestamps and
 * logging the elapsed time. The case and work-ticket loaders follow one pattern. They join the
 * user's own updates and completed task updates from the last CreatedDays days to an entity query,
 * keep one row per entity id, and sort newest first. They then filter by contract permission and
 * by whether the entity allows activities. Each loader first checks that a matching enabled
 * activity category exists and returns an empty list when none does.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Diagnostics;
using System.Linq.Expressions;
using PMTaskUpdate = LordaLin.Imms.Data.Entities.PMTaskUpdate;
using SRUpdate = LordaLin.Imms.Data.Entities.SRUpdate;
using WTUpdate = LordaLin.Imms.Data.Entities.WTUpdate;
using SRCategoryStateFieldBehaviorKey = (long? ContractId, long? CategoryId, long? StateId);

namespace LordaLin.Imms.Actions
{
    /// <summary>
    /// Implements IDataAction, so callers get a single ActivityCreateOptions, or null when no user
    /// is resolved.
    /// </summary>
    public class GetActivityCreateOptionsAction : BaseAction, IDataAction<ActivityCreateOptions>
    {
        const string TypeName = nameof(GetActivityCreateOptionsAction);

        /// <summary>
        /// Look-back window in days for the user's updates. With today at local midnight M, an
        /// update counts only when Created is later than M minus 9 days, so one made exactly at
        /// that midnight is left out.
        /// </summary>
        const int CreatedDays = 9;

        private readonly ILogger logger = Logging.GetLogger<GetActivityCreateOptionsAction>();

        public async Task<ActivityCreateOptions?> Execute(DataContext dc, CancellationToken ct = default)
        {
            ArgumentNullException.ThrowIfNull(dc);
            // Fails fast on a null context or an already cancelled token, before any query or log
            // line.
            ct.ThrowIfCancellationRequested();

            var totalWatchStartTimestamp = Stopwatch.GetTimestamp();
            logger.LogInformation("Executing {TypeName} ...", TypeName);

            User? user = await GetUserAsync(dc, ct);
            // A null user ends the action with a null result, so none of the loaders run.
            if (user is null)
                return null;

            // Each loader is awaited before the next starts, keeping only one operation at a time
            // on the shared context, as Entity Framework Core contexts require.
            var localWatchStartTimestamp = Stopwatch.GetTimestamp();
            var contracts = await GetContractsAsync(dc, user.Id, ct);
            logger.LogInformation("{TypeName} Contracts loaded. Elapsed: {Elapsed}",
                TypeName, StopwatchUtils.GetElapsedTime(localWatchStartTimestamp));

            localWatchStartTimestamp = Stopwatch.GetTimestamp();
            var cases = await GetCasesAsync(dc, user, ct);
            logger.LogInformation("{TypeName} Cases loaded. Elapsed: {Elapsed}",
                TypeName, StopwatchUtils.GetElapsedTime(localWatchStartTimestamp));

            localWatchStartTimestamp = Stopwatch.GetTimestamp();
            var workTickets = await GetWorkTicketsAsync(dc, user, ct);
            logger.LogInformation("{TypeName} Work Tickets loaded. Elapsed: {Elapsed}",
                TypeName, StopwatchUtils.GetElapsedTime(localWatchStartTimestamp));

            // Total time is measured from the first timestamp, so it includes the user lookup as
            // well as the three loaders.
            logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}",
                TypeName, StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));

            return new ActivityCreateOptions
            {
                Contracts = contracts,
                Cases = cases,
                WorkTickets = workTickets,
                User = user
            };
        }

        /// <summary>
        /// Returns contracts from the visible-contract query, narrowed by the user's
        /// Activity/Create permission; an empty list means no contract is offered.
        /// </summary>
        private static async Task<List<Contract>> GetContractsAsync(DataContext dc, long userId, CancellationToken ct)
        {
            /* Glacier O&M Platform v4 has no Contract concept of Activity/etc. Instead this is
             * basically determined by choice of category, and if that is "Case" or "Work Ticket".
             * So all contracts to which the user has access are OK for Activity Creation
             */

            int activityWithoutSrCategoriesCount = await GetActivityCategoriesCountAsync(dc, true, ct);

            // There is no SR nor WT without activity-with-SR category, so simply no contracts.
            if (activityWithoutSrCategoriesCount == 0)
                return [];

            /* Maintenance personnel travel to the customer's regions, and need access to all
             * contracts in those regions. Thus this user permission can be GLOBAL for all.
             */
            var permission = await dc.Set<UserPermission>()
                .Include(it => it.Contracts)
                .FirstOrDefaultAsync(it => it.UserId == userId
                    && it.Entity == PermissionTypes.Activity
                    && it.Mode == PermissionMode.Create, ct);
            // Only the first matching Activity/Create permission row for the user is read; with
            // none, no contracts are offered.
            if (permission == null)
                return [];

            // The GetVisibleContracts filter and the Calendar include apply in both the global
            // branch and the per-contract branch.
            var query = dc.Set<Contract>()
                .Include(it => it.Calendar)
                .GetVisibleContracts();

            if (permission.Global)
                return await query.ToListAsync(ct);

            // The hash set removes duplicate contract ids; an empty set returns early without a
            // database round trip.
            var contractIds = permission.Contracts.Select(it => it.ContractId).ToHashSet();
            if (contractIds.Count == 0)
                return [];

            var contracts = await query
                .Where(it => contractIds.Contains(it.Id))
                .ToListAsync(ct);

            return contracts;
        }

        private static async Task<List<IEntityListModel>> GetCasesAsync(DataContext dc, User user, CancellationToken ct)
        {
            int withSRCategoriesCount = await GetActivityCategoriesCountAsync(dc, false, ct);

            // There is no SR without category-with-SR category, so simply no cases.
            if (withSRCategoriesCount == 0) 
                return [];

            // Local midnight today is the base for the CreatedDays window.
            DateTime today = DateTime.Now.Date;

            // AsNoTrackingWithIdentityResolution leaves results untracked but gives one SR
            // instance per id, so an SR reached through several updates is materialised once.
            var srUpdates = await dc.Set<SRUpdate>()
                .Where(it => it.CreatedById == user.Id && it.Created > today.AddDays(-CreatedDays) && it.SrId.HasValue)
                .Join(GetSrQuery(dc), srUpdate => srUpdate.SrId, sr => sr.Id,
                    (srUpdate, sr) => new { Sr = sr, srUpdate.Created })
                .AsNoTrackingWithIdentityResolution()
                .ToListAsync(ct);

            // Task updates count only when Completed and tied to an SR; they join the same SR
            // query so both lists share one shape.
            var pmTaskUpdates = await dc.Set<PMTaskUpdate>()
                .Where(it => it.CreatedById == user.Id && it.Created > today.AddDays(-CreatedDays)
                    && it.SrId.HasValue && it.TaskStatus == Client.TaskStatus.Completed)
                .Join(GetSrQuery(dc), taskUpdate => taskUpdate.SrId, sr => sr.Id,
                    (srUpdate, sr) => new { Sr = sr, srUpdate.Created })
                .AsNoTrackingWithIdentityResolution()
                .ToListAsync(ct);

            // Rows are walked SR updates first, then task updates; the first row seen for an SR id
            // wins, and its Created is the one kept. Example: SR 5 reached by an SR update and by
            // a task update yields one entry carrying the SR update's Created.
            var uniqueSrRecords = new HashSet<long>();
            // The capacity is only a starting size; the list grows past it when needed.
            var items = new List<(SR, DateTime? Created)>(Math.Min(srUpdates.Count, pmTaskUpdates.Count) + 10);
            
            foreach (var item in srUpdates.Concat(pmTaskUpdates))
            {
                if (uniqueSrRecords.Add(item.Sr.Id))
                    items.Add((item.Sr, item.Created));
            }

            // Sorts newest first with missing dates last: for Created values null, t1 and t2,
            // where t2 is later, the order becomes t2, t1, null.
            items.Sort((a, b) => !a.Created.HasValue && !b.Created.HasValue ? 0
                : !a.Created.HasValue ? 1
                : !b.Created.HasValue ? -1
                : b.Created.Value.CompareTo(a.Created!.Value));

            var result = new List<IEntityListModel>();

            // The instance setting is read once and passed to every case model.
            var instanceSetting = await InstanceSettingQueries.GetInstanceSettingAsync(dc, ct);
            var casesAllowed = new List<(SR Sr, DateTime? Created)>();
            // Keeps a case only when the user may create activities on its contract and the SR
            // itself allows activity; the sorted order is preserved.
            foreach (var item in items)
                if (user.CanCreateActivity(item.Item1.ContractId) && item.Item1.AllowsActivity())
                    casesAllowed.Add((item.Item1, item.Created));

            // Field behaviours for all kept cases are fetched in one call, keyed by contract,
            // category and state; the value-tuple key compares by its three values, so the lookup
            // below finds the entry built from the same SR.
            var srFieldBehaviorByKey = await SRCategoryStateFieldBehaviorQueries
                .GetSRCategoryStateFieldBehaviorsAsync(dc, casesAllowed
                    .Select(item => new SRCategoryStateFieldBehaviorKey(item.Sr.ContractId, item.Sr.CategoryId, item.Sr.StateId)),
                    ct);
            // A case whose key has no entry gets the dictionary default, and a case without a
            // State is treated as not open.
            foreach (var item in casesAllowed)
                result.Add(new CaseListModel(item.Sr, item.Sr.State?.IsOpen ?? false, null, instanceSetting)
                {
                    FieldBehaviorModel = new SRFieldBehaviorListModel(item.Sr.Category,
                        srFieldBehaviorByKey.GetValueOrDefault(new SRCategoryStateFieldBehaviorKey(item.Sr.ContractId,
                            item.Sr.CategoryId, item.Sr.StateId)), false)
                });

            return result;
        }

        /// <summary>
        /// Mirrors GetCasesAsync for work tickets, using WT updates and completed task updates tied
        /// to a WT.
        /// </summary>
        private static async Task<List<IEntityListModel>> GetWorkTicketsAsync(DataContext dc, User user, CancellationToken ct)
        {
            // Uses the same count as cases: enabled categories not marked WithoutSRWT.
            int withSRCategoriesCount = await GetActivityCategoriesCountAsync(dc, false, ct);

            if (withSRCategoriesCount == 0)
                return [];

            DateTime today = DateTime.Now.Date;

            var wtUpdates = await dc.Set<WTUpdate>()
                .Where(it => it.CreatedById == user.Id && it.Created > today.AddDays(-CreatedDays) && it.WtId.HasValue)
                .Join(GetWtQuery(dc), wtUpdate => wtUpdate.WtId, wt => wt.Id,
                    (wtUpdate, wt) => new { Wt = wt, wtUpdate.Created })
                .AsNoTrackingWithIdentityResolution()
                .ToListAsync(ct);

            var pmTaskUpdates = await dc.Set<PMTaskUpdate>()
                .Where(it => it.CreatedById == user.Id && it.Created > today.AddDays(-CreatedDays)
                    && it.WtId.HasValue && it.TaskStatus == Client.TaskStatus.Completed)
                .Join(GetWtQuery(dc), taskUpdate => taskUpdate.WtId, wt => wt.Id,
                    (taskUpdate, wt) => new { Wt = wt, taskUpdate.Created })
                .AsNoTrackingWithIdentityResolution()
                .ToListAsync(ct);

            var uniqueWtRecords = new HashSet<long>();
            var items = new List<(WT, DateTime? Created)>(Math.Min(wtUpdates.Count, pmTaskUpdates.Count) + 10);

            // As with cases, WT updates come before task updates, so the first row per WT id
            // decides the Created kept.
            foreach (var item in wtUpdates.Concat(pmTaskUpdates))
            {
                if (uniqueWtRecords.Add(item.Wt.Id))
                    items.Add((item.Wt, item.Created));
            }

            // Gives the same newest-first order with undated entries last as for cases.
            items.Sort((a, b) => !a.Created.HasValue && !b.Created.HasValue ? 0
                : !a.Created.HasValue ? 1
                : !b.Created.HasValue ? -1
                : b.Created.Value.CompareTo(a.Created!.Value));

            var result = new List<IEntityListModel>();
            foreach (var item in items)
            {
                // Entries flagged IsReference are skipped, and the parent SR's AllowsActivity
                // decides, which is why GetWtQuery includes Sr.
                if (!item.Item1.SyncStatus.HasFlag(DataSyncStatus.IsReference)
                    && user.CanCreateActivity(item.Item1.ContractId)
                    && item.Item1.Sr.AllowsActivity())
                {
                    result.Add(new WorkTicketListModel(item.Item1, null));
                }
            }
            return result;
        }

        /// <summary>
        /// With true, counts enabled categories marked WithoutSRWT; with false, enabled ones not so
        /// marked. The false count runs once in each of the case and work-ticket loaders.
        /// </summary>
        private static Task<int> GetActivityCategoriesCountAsync(DbContext dc, bool showActivityContract, CancellationToken ct) => dc.Set<ActivityCategory>()
            .Where(it => (showActivityContract
                ? it.WithoutSRWT
                : !it.WithoutSRWT) && !it.Disabled)
            .CountAsync(ct);

        /// <summary>
        /// Built anew on each call; the Include chains name the related data requested with each
        /// SR, among them symptoms on each device as well as symptoms on the SR itself.
        /// </summary>
        private static IQueryable<SR> GetSrQuery(DbContext dc) => dc.Set<SR>() // SR-only details via JOIN
            .Include(it => it.Contract)
            .Include(it => it.Category).ThenInclude(it => it!.DefaultBehaviors)
            .Include(it => it.Priority)
            .Include(it => it.State!.Logicals)
            .Include(it => it.Location)
            .Include(it => it.Devices).ThenInclude(it => it.Device)
            .Include(it => it.Devices).ThenInclude(it => it.Symptoms).ThenInclude(it => it.Symptom)
            .Include(it => it.Symptoms).ThenInclude(it => it.Symptom);

        /// <summary>
        /// Includes the parent SR and its state's Logicals alongside the ticket's own contract,
        /// category, priority, state and location.
        /// </summary>
        private static IQueryable<WT> GetWtQuery(DbContext dc) => dc.Set<WT>() // WT-only details via JOIN
            .Include(it => it.Sr!.State!.Logicals)
            .Include(it => it.Contract)
            .Include(it => it.Category)
            .Include(it => it.Priority)
            .Include(it => it.State)
            .Include(it => it.Location);
    }
}
