/*
 * Builds the home screen "my cases" counts of due-today, past-due and all-open cases for each
 * contract and category. Execute first loads contract and category names and the LOTO category
 * sync ids. It then counts the open cases assigned to the user, and in some ownership modes it
 * adds LOTO-category cases the user created or watched but is not assigned. Every
 * contract/category pair becomes a row. Each contract also gets a summary row whose totals leave
 * LOTO categories out, and all rows are sorted by contract name and then by category name.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Collections.Immutable;
using System.Diagnostics;

namespace LordaLin.Imms.Actions;

public sealed partial class GetMyCasesModelAction : BaseHomeScreenAction, IDataAction<MyCasesModel>
{
    private readonly ILogger logger = Logging.GetLogger<GetMyCasesModelAction>();
    /// <summary>
    /// A state counts as open only when none of its logical kinds is in this set.
    /// </summary>
    private readonly ImmutableHashSet<string> closedSrLogicalStateTypes = SRState.NotOpenStateLogicalSet;
    private const string TypeName = nameof(GetMyCasesModelAction);
    private const int CategoryTypeParameterReserve = 1;

    public async Task<MyCasesModel> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        // Start timestamp for the elapsed time logged at the end.
        long totalWatchStartTimestamp = Stopwatch.GetTimestamp();
        logger.LogInformation("Executing {TypeName} ...", TypeName);

        Dictionary<long, string> contractIdToNameDictionary = await GetContractIdToNameDictionaryAsync(dc, ct);
        Dictionary<long, string> srCategoryIdToNameDictionary = await GetSrCategoryIdToNameDictionaryAsync(dc, ct);
        HashSet<long> lotoCategorySyncIds = await GetLotoCategorySyncIdsAsync(dc, ct);

        (DateTime today, DateTime tomorrow) = DateHelper.GetLocalTodayRange();
        bool includeCreatedOrWatchedLotoCases = AppConstants.HomeScreenLotoCategoryMyCaseOwnershipMode.IncludesCreatedOrWatchedCases();
        // This stays 0 unless the created-or-watched mode is on and LOTO categories exist; in
        // every other case GetMyCaseModelCountsAsync returns before it reads the value.
        long currentUserId = 0;

        if (includeCreatedOrWatchedLotoCases && lotoCategorySyncIds.Count > 0)
        {
            // Maps the user's sync id to the local user Id; FirstOrDefaultAsync yields 0 when no
            // user matches.
            currentUserId = await dc.Set<User>().Where(user => user.SyncId == UserId).Select(user => user.Id).FirstOrDefaultAsync(ct);
        }

        Dictionary<ContractCategoryModel, CategoryCounts> caseModelCounts = await GetMyCaseModelCountsAsync(dc, lotoCategorySyncIds, today, tomorrow, currentUserId, includeCreatedOrWatchedLotoCases, ct);

        HashSet<ContractCategoryModel> existingKeys = new(caseModelCounts.Keys);
        List<CategoryRecord> categoryRecords = new(existingKeys.Count);

        foreach (ContractCategoryModel key in existingKeys)
        {
            CategoryCounts counts = caseModelCounts.GetOrDefault(key);

            // Each category row carries a flag saying whether its category is LOTO, so the
            // contract totals below can skip it.
            categoryRecords.Add(
                new CategoryRecord(
                    new MyCasesModel.Record
                    {
                        ContractSyncId = key.ContractSyncId,
                        ContractName = contractIdToNameDictionary.GetOrDefault(key.ContractSyncId),
                        CategorySyncId = key.CategorySyncId,
                        CategoryName = srCategoryIdToNameDictionary.GetOrDefault(key.CategorySyncId),
                        DueTodayCount = counts.DueToday,
                        PastDueCount = counts.PastDue,
                        AllOpenCount = counts.AllOpen
                    },
                    lotoCategorySyncIds.Contains(key.CategorySyncId)));
        }

        Dictionary<long, List<CategoryRecord>> categoryRecordsByContract = categoryRecords
            .GroupBy(static record => record.Record.ContractSyncId)
            .ToDictionary(static group => group.Key, static group => group.ToList());

        List<MyCasesModel.Record> records = new(categoryRecordsByContract.Count);

        foreach ((long contractSyncId, List<CategoryRecord> contractCategoryRecords) in categoryRecordsByContract)
        {
            int dueTodayCount = 0;
            int pastDueCount = 0;
            int allOpenCount = 0;

            // LOTO categories are left out of the contract totals. For example, a contract with a
            // normal category of 3 open cases and a LOTO category of 2 gets a summary AllOpen of
            // 3, while the LOTO row still shows 2.
            foreach (CategoryRecord record in contractCategoryRecords.Where(static record => !record.IsLotoCategory))
            {
                dueTodayCount += record.Record.DueTodayCount;
                pastDueCount += record.Record.PastDueCount;
                allOpenCount += record.Record.AllOpenCount;
            }

            // The summary row uses CategorySyncId 0 and an empty CategoryName. An empty name sorts
            // ahead of non-empty names, so the summary leads its contract's category rows.
            records.Add(
                new MyCasesModel.Record
                {
                    ContractSyncId = contractSyncId,
                    ContractName = contractIdToNameDictionary.GetOrDefault(contractSyncId),
                    CategorySyncId = 0,
                    CategoryName = string.Empty,
                    DueTodayCount = dueTodayCount,
                    PastDueCount = pastDueCount,
                    AllOpenCount = allOpenCount
                });
        }

        // Category rows go after the summaries; the final order comes only from the sort below.
        records.AddRange(categoryRecords.Select(static record => record.Record));

        MyCasesModel model = new()
        {
            Records = records
                .OrderBy(static record => record.ContractName)
                .ThenBy(static record => record.CategoryName)
        };

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));

        return model;
    }

    private async Task<Dictionary<ContractCategoryModel, CategoryCounts>> GetMyCaseModelCountsAsync(
        DataContext dc,
        HashSet<long> lotoCategorySyncIds,
        DateTime today,
        DateTime tomorrow,
        long currentUserId,
        bool includeCreatedOrWatchedLotoCases,
        CancellationToken ct)
    {
        // Base query of open cases that have a valid contract and category; both passes below
        // filter it further.
        IQueryable<HomeScreenCaseRecord> openCaseRecords = BuildOpenHomeScreenCaseRecordsQuery(dc, dc.Set<SR>());

        // Kept as an IQueryable so that Contains becomes a subquery in the database query rather
        // than a loaded list.
        IQueryable<long> assignedCaseIds = dc.GetAssignedSrIdsForUserSyncId(UserId);

        // The first pass counts assigned cases in all categories, LOTO included.
        Dictionary<ContractCategoryModel, CategoryCounts> caseModelResults =
            await CountByContractCategoryAsync(
                openCaseRecords.Where(record => assignedCaseIds.Contains(record.Sr.Id)),
                today,
                tomorrow,
                ct);

        // Without the created-or-watched mode or any LOTO categories, the assigned counts are the
        // whole result.
        if (!includeCreatedOrWatchedLotoCases || lotoCategorySyncIds.Count == 0)
        {
            return caseModelResults;
        }

        // Assigned cases are left out below, so only the created (or watched) ones of this set count.
        IQueryable<long> createdOrWatchedCaseIds = dc.GetLotoMySrIdsForUserId(currentUserId, AppConstants.HomeScreenLotoCategoryMyCaseOwnershipMode);

        // Each chunk's Contains becomes a value list in the SQL, so splitting the set keeps each
        // query's list smaller.
        foreach (HashSet<long> lotoCategorySyncIdChunk in lotoCategorySyncIds.Chunk())
        {
            ct.ThrowIfCancellationRequested();

            Dictionary<ContractCategoryModel, CategoryCounts> ownedCaseModelCounts =
                await CountByContractCategoryAsync(
                    openCaseRecords.Where(record =>
                        lotoCategorySyncIdChunk.Contains(record.CategorySyncId!.Value) &&
                        !assignedCaseIds.Contains(record.Sr.Id) &&
                        createdOrWatchedCaseIds.Contains(record.Sr.Id)),
                    today,
                    tomorrow,
                    ct);

            // Adds this chunk's counts onto the assigned counts key by key.
            MergeCounts(caseModelResults, ownedCaseModelCounts);
        }

        return caseModelResults;
    }

    private IQueryable<HomeScreenCaseRecord> BuildOpenHomeScreenCaseRecordsQuery(DataContext dc, IQueryable<SR> query)
    {
        return query
                 .Join(dc.Set<Contract>(),
                     sr => sr.ContractId,
                     contract => contract.Id,
                     (sr, contract) => new
                     {
                         Sr = sr,
                         ContractSyncId = contract.SyncId,
                         ContractName = contract.Name
                     })
                 .Where(record => !string.IsNullOrWhiteSpace(record.ContractName) && record.ContractSyncId != null)
                 .Join(dc.Set<SRCategory>(),
                     record => record.Sr.CategoryId,
                     category => category.Id,
                     (record, category) => new
                     {
                         record.Sr,
                         record.ContractSyncId,
                         CategorySyncId = category.SyncId,
                         CategoryType = category.Type
                     })
                 .Where(record =>
                     record.CategorySyncId != null &&
                     record.CategoryType != null &&
                     (record.CategoryType.Value != MaintenanceCategoryType.Task ||
                      record.Sr.AllTasks > 0))
                 .Join(dc.Set<SRState>(),
                     record => record.Sr.StateId,
                     state => state.Id,
                     (record, state) => new HomeScreenCaseRecord
                     {
                         Sr = record.Sr,
                         ContractSyncId = record.ContractSyncId,
                         CategorySyncId = record.CategorySyncId,
                         State = state
                     })
                 .Where(record => record.State.Logicals.All(l => !closedSrLogicalStateTypes.Contains(l.Kind)));
    }

    private static async Task<Dictionary<ContractCategoryModel, CategoryCounts>> CountByContractCategoryAsync(
        IQueryable<HomeScreenCaseRecord> query,
        DateTime today,
        DateTime tomorrow,
        CancellationToken ct)
    {
        // Grouping and counting run in the database. DueToday covers [today, tomorrow), PastDue
        // covers before today, and AllOpen counts every case. For example, a case due at noon
        // today adds to DueToday and AllOpen, one due yesterday adds to PastDue and AllOpen, and
        // one with no due date adds only to AllOpen.
        return await query
            .Select(record => new
            {
                record.ContractSyncId,
                record.CategorySyncId,
                DueDate = record.Sr.DueDate
            })
            .GroupBy(record => new { record.ContractSyncId, record.CategorySyncId })
            .Select(g => new
            {
                g.Key.ContractSyncId,
                g.Key.CategorySyncId,
                DueToday = g.Count(record => record.DueDate != null && record.DueDate >= today && record.DueDate < tomorrow),
                PastDue = g.Count(record => record.DueDate != null && record.DueDate < today),
                AllOpen = g.Count()
            })
            .ToDictionaryAsync(
                record => new ContractCategoryModel
                {
                    ContractSyncId = record.ContractSyncId!.Value,
                    CategorySyncId = record.CategorySyncId!.Value
                },
                record => new CategoryCounts(record.DueToday, record.PastDue, record.AllOpen),
                ct);
    }

    private static void MergeCounts(Dictionary<ContractCategoryModel, CategoryCounts> destination, Dictionary<ContractCategoryModel, CategoryCounts> source)
    {
        // Keys missing from destination start from the GetOrDefault value before the source counts
        // are added.
        foreach ((ContractCategoryModel key, CategoryCounts value) in source)
        {
            CategoryCounts existing = destination.GetOrDefault(key);
            destination[key] = new(existing.DueToday + value.DueToday, existing.PastDue + value.PastDue, existing.AllOpen + value.AllOpen);
        }
    }

    /// <summary>
    /// Record struct equality makes two keys with the same contract and category ids equal, which
    /// the dictionaries depend on.
    /// </summary>
    private readonly record struct ContractCategoryModel
    {
        public required long ContractSyncId { get; init; }
        public required long CategorySyncId { get; init; }
    }

    /// <summary>
    /// Pairs an output row with its LOTO flag so the contract totals can skip LOTO categories.
    /// </summary>
    private readonly record struct CategoryRecord(MyCasesModel.Record Record, bool IsLotoCategory);
    private readonly record struct CategoryCounts(int DueToday, int PastDue, int AllOpen);

    /// <summary>
    /// Query projection type that carries a case, the sync ids it was joined to, and its state
    /// through the filters.
    /// </summary>
    private sealed class HomeScreenCaseRecord
    {
        public required SR Sr { get; init; }
        public required long? ContractSyncId { get; init; }
        public required long? CategorySyncId { get; init; }
        public required SRState State { get; init; }
    }
}
