/*
 * Builds the navigation permission model for one user, where each flag says whether a menu area
 * should appear, decided from the user's permission checks and from whether matching non-reference
 * records exist in the data context. Execute first gathers shared inputs: the user's production
 * cells, the visible contract IDs and the LOTO category IDs. It then hands these to private
 * helpers that each answer an existence question. Case checks split the visible contract IDs into
 * chunks through SqliteParameterChunker, keeping room for the other values a query carries, and
 * stop at the first chunk that finds a match.
 */
using System.Diagnostics;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Utilities.DataLoader;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions;

public sealed partial class GetNavigationPermissionModelAction : IDataAction<NavigationPermissionModel>
{
   /// <summary>
   /// Only its session's data loader type is read, to gate the production cell entry.
   /// </summary>
   private readonly IHasUserSession hasUserSession;
   /// <summary>
   /// Source of the permission checks and of the assignee ID used to find production cells; also
   /// passed to the manual case category query.
   /// </summary>
   private readonly User user;
   private readonly ILogger logger;

   private const string TypeName = nameof(GetNavigationPermissionModelAction);
   /// <summary>
   /// Parameter reserve handed to the chunker when a query carries no list of category types:
   /// generic case checks and LOTO category name lookups.
   /// </summary>
   private const int CategoryTypeParameterReserve = 1;
   /// <summary>
   /// Category types under which a manual case counts as creatable for the fallback and non-LOTO
   /// case flags.
   /// </summary>
   private static readonly MaintenanceCategoryType[] CreatableCaseCategoryTypes =
   [
      MaintenanceCategoryType.Problem,
      MaintenanceCategoryType.Install,
      MaintenanceCategoryType.Uninstall,
      MaintenanceCategoryType.Configuration
   ];

   /// <summary>
   /// Throws ArgumentNullException when either argument is null.
   /// </summary>
   public GetNavigationPermissionModelAction(IHasUserSession hasUserSession, User user)
   {
      this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
      this.user = user ?? throw new ArgumentNullException(nameof(user));

      logger = Logging.GetLogger<GetNavigationPermissionModelAction>();
   }

   /// <summary>
   /// Computes every flag in one pass against dc, awaiting each query before the next starts, as a
   /// single EF Core context requires; throws on a null dc.
   /// </summary>
   public async Task<NavigationPermissionModel> Execute(DataContext dc, CancellationToken ct = default)
   {
      ArgumentNullException.ThrowIfNull(dc);

      long started = Stopwatch.GetTimestamp();
      logger.LogInformation("Executing {TypeName} ...", TypeName);

      // IDs of production cells the user is assigned to; rows without a cell are skipped.
      HashSet<long> productionCellPersonIds = (await dc.Set<ProductionCellPerson>()
         .Where(it => it.ProductionCellId.HasValue && it.AssigneeId == user.Id)
         .Select(it => it.ProductionCellId!.Value)
         .ToHashSetAsync(ct))
         .ToHashSet();

      // The production cell entry needs both the production cell data loader in the session and at
      // least one assigned cell.
      bool canShowProductionCell =
         hasUserSession.UserSession.DataLoaderType == DataLoaderType.ProductionCell && productionCellPersonIds.Count > 0;

      // Visible contract IDs scope every case check below; an empty set makes canCreateCase false
      // without calling the permission check.
      HashSet<long> visibleContractIds = (await ContractQueries.GetVisibleContractIdsAsync(dc, ct)).ToHashSet();
      bool canCreateCase = visibleContractIds.Count > 0 &&
         user.CanCreateCase(visibleContractIds);
      // The LOTO menu entry runs its own lookup of LOTO categories.
      bool canShowLotoCaseMenuEntry = await HasVisibleLotoCaseMenuEntryAsync(
         dc,
         visibleContractIds,
         canCreateCase,
         ct);
      // Used only to exclude LOTO categories from the non-LOTO flags; when no configured name
      // matches, nothing is excluded.
      HashSet<long> lotoSrCategoryIds = await GetLotoSrCategoryIdsAsync(dc, ct);
      // No exclusions here: true if any manual case category of the four creatable types is
      // available.
      bool canCreateNonLotoManualCase = await HasCreatableManualCaseCategoryAsync(
         dc,
         visibleContractIds,
         CreatableCaseCategoryTypes,
         ct: ct);
      // Same four types, but LOTO categories do not count.
      bool canCreateNonLotoConfigurationManualCase = await HasCreatableManualCaseCategoryAsync(
         dc,
         visibleContractIds,
         CreatableCaseCategoryTypes,
         lotoSrCategoryIds,
         ct);

      // The generic create fallback shows when the user may create cases yet no manual category of
      // the creatable types is available, and CanShowCases skips its query when creation is
      // allowed. Assets and devices need only a create permission or else an enabled non-reference
      // record. Drawings and device tasks need both the permission and a record, and && skips the
      // query when the permission is missing.
      NavigationPermissionModel result = new()
      {
         CanShowProductionCell = canShowProductionCell,
         CanShowGenericCaseCreateFallback = canCreateCase && !canCreateNonLotoManualCase,
         CanShowCases = canCreateCase
            ? true
            : await HasGenericCasesAsync(dc, visibleContractIds, ct: ct),
         CanShowNonLotoCases = await HasGenericCasesAsync(
            dc,
            visibleContractIds,
            lotoSrCategoryIds,
            ct) || canCreateNonLotoConfigurationManualCase,
         CanShowPlansAndPermits = await HasCasesAsync(
            dc,
            visibleContractIds,
            [
               MaintenanceCategoryType.Configuration
            ],
            ct: ct)
         || await HasCreatableManualCaseCategoryAsync(
               dc,
               visibleContractIds,
               [
                  MaintenanceCategoryType.Configuration
               ],
               ct: ct),
         CanShowNonLotoPlansAndPermits = await HasCasesAsync(
               dc,
               visibleContractIds,
               [
                  MaintenanceCategoryType.Configuration
               ],
               lotoSrCategoryIds,
               ct)
            || await HasCreatableManualCaseCategoryAsync(
                  dc,
                  visibleContractIds,
                  [
                     MaintenanceCategoryType.Configuration
                  ],
                  lotoSrCategoryIds,
                  ct),
         CanShowLotoCases = canShowLotoCaseMenuEntry,
         CanShowIssues = await HasCasesAsync(
               dc,
               visibleContractIds,
               [
                  MaintenanceCategoryType.Problem,
                  MaintenanceCategoryType.Install,
                  MaintenanceCategoryType.Uninstall
               ],
               ct: ct)
            || await HasCreatableManualCaseCategoryAsync(
                  dc,
                  visibleContractIds,
                  [
                     MaintenanceCategoryType.Problem
                  ],
                  ct: ct),
         CanShowPreventiveMaintenance = await HasCasesAsync(
            dc,
            visibleContractIds,
            [
               MaintenanceCategoryType.Pm
            ],
            ct: ct),
         CanShowWorkTickets = await dc.Set<WT>()
            .AnyAsync(workTicket => !workTicket.SyncStatus.HasFlag(DataSyncStatus.IsReference), ct),
         CanShowWorkPackages = await HasWorkPackagesAsync(dc, ct),
         CanShowAssets = user.CanCreateAsset() || await dc.Set<Asset>()
            .AnyAsync(
               asset => !asset.Disabled && !asset.SyncStatus.HasFlag(DataSyncStatus.IsReference),
               ct),
         CanShowCalendar = user.CanReadWorkTicket(contractId: null) || user.CanReadActivity(),
         CanShowDrawings = user.CanReadDrawing() && await dc.Set<Drawing>()
            .AnyAsync(drawing => !drawing.SyncStatus.HasFlag(DataSyncStatus.IsReference), ct),
         CanShowDevices = user.CanCreateDevice() || await dc.Set<Device>()
            .AnyAsync(device => !device.Disabled && !device.SyncStatus.HasFlag(DataSyncStatus.IsReference), ct),
         CanShowDeviceTasks = user.CanReadTaskTemplateType() && await dc.Set<DeviceTask>()
            .AnyAsync(deviceTask => !deviceTask.SyncStatus.HasFlag(DataSyncStatus.IsReference), ct)
      };

      // Elapsed time is measured from the timestamp taken when Execute started.
      logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(started));
      return result;
   }

   /// <summary>
   /// Reserves one SQL parameter per category type, since the type list goes into each chunk's
   /// query; with no types the reserve is zero and the generic Task rule applies.
   /// </summary>
   private static Task<bool> HasCasesAsync(
      DataContext dc,
      ISet<long> visibleContractIds,
      IReadOnlyCollection<MaintenanceCategoryType>? categoryTypes = null,
      IReadOnlyCollection<long>? excludedSrCategoryIds = null,
      CancellationToken ct = default)
   {
      return HasCasesForVisibleContractsAsync(
         dc,
         visibleContractIds,
         categoryTypes,
         excludedSrCategoryIds,
         categoryTypes?.Count ?? 0,
         ct);
   }

   /// <summary>
   /// Counts cases of any type, but Task-category cases only when they have tasks; reserves
   /// CategoryTypeParameterReserve parameters.
   /// </summary>
   private static Task<bool> HasGenericCasesAsync(
      DataContext dc,
      ISet<long> visibleContractIds,
      IReadOnlyCollection<long>? excludedSrCategoryIds = null,
      CancellationToken ct = default)
   {
      return HasCasesForVisibleContractsAsync(
         dc,
         visibleContractIds,
         categoryTypes: null,
         excludedSrCategoryIds,
         CategoryTypeParameterReserve,
         ct);
   }

   /// <summary>
   /// Returns false at once when there are no visible contracts; otherwise queries chunk by chunk
   /// and returns true on the first chunk with a qualifying case.
   /// </summary>
   private static async Task<bool> HasCasesForVisibleContractsAsync(
      DataContext dc,
      ISet<long> visibleContractIds,
      IReadOnlyCollection<MaintenanceCategoryType>? categoryTypes,
      IReadOnlyCollection<long>? excludedSrCategoryIds,
      int reservedSqlParameters,
      CancellationToken ct)
   {
      if (visibleContractIds.Count == 0)
      {
         return false;
      }

      // A set argument is reused as is; other collections are copied into a HashSet for lookups.
      ISet<long>? excludedSrCategoryIdSet = (excludedSrCategoryIds as ISet<long>) ?? excludedSrCategoryIds?.ToHashSet();

      foreach (HashSet<long> contractIdsChunk in GetVisibleContractChunks(visibleContractIds, reservedSqlParameters))
      {
         // Checked between chunks, so a cancelled call stops before the next round trip.
         ct.ThrowIfCancellationRequested();

         // NonRefOnly and the contract chunk limit the base query; cases without a contract never
         // match.
         IQueryable<SR> casesQuery = dc.Set<SR>()
            .NonRefOnly()
            .Where(sr => sr.ContractId != null && contractIdsChunk.Contains(sr.ContractId!.Value));

         // The inner join drops cases whose category is not found, and a category with no type
         // fails the filter.
         if (categoryTypes?.Count > 0)
         {
            casesQuery = casesQuery
               .Join(
                  dc.Set<SRCategory>(),
                  sr => sr.CategoryId,
                  category => category.Id,
                  (sr, category) => new
                  {
                     Sr = sr,
                     Category = category
                  })
               .Where(it => it.Category.Type != null &&
                  categoryTypes.Contains(it.Category.Type!.Value))
               .Select(it => it.Sr);
         }
         else
         {
            // Without types, every category qualifies except Task, which needs AllTasks above
            // zero; for example, a Task case with AllTasks 0 is ignored, while one with 2 counts.
            casesQuery = casesQuery
               .Join(
                  dc.Set<SRCategory>(),
                  sr => sr.CategoryId,
                  category => category.Id,
                  (sr, category) => new
                  {
                     Sr = sr,
                     Category = category
                  })
               .Where(it =>
                  it.Category.Type != MaintenanceCategoryType.Task ||
                  (it.Category.Type == MaintenanceCategoryType.Task && it.Sr.AllTasks > 0))
               .Select(it => it.Sr);
         }

         // Without exclusions, one AnyAsync query per chunk is enough.
         if (excludedSrCategoryIdSet is null || excludedSrCategoryIdSet.Count == 0)
         {
            if (await casesQuery.AnyAsync(ct))
            {
               return true;
            }

            continue;
         }

         // With exclusions, distinct category IDs are loaded and checked in memory, so the
         // excluded IDs add no SQL parameters. For example, chunk categories {4, 9} with
         // exclusions {4} return true because 9 is not excluded; with {4, 9} both excluded the
         // loop moves on.
         List<long?> categoryIds = await casesQuery
            .Select(sr => sr.CategoryId)
            .Distinct()
            .ToListAsync(ct);

         if (categoryIds.Any(categoryId =>
                categoryId == null ||
                !excludedSrCategoryIdSet.Contains(categoryId.Value)))
         {
            return true;
         }
      }

      // No chunk had a qualifying case.
      return false;
   }

   /// <summary>
   /// Resolves configured LOTO names to IDs of Configuration categories, ignoring case: names are
   /// lowercased invariantly here and category names through ToLower in the query, so "Abc" matches
   /// a category named "ABC".
   /// </summary>
   private static async Task<HashSet<long>> GetLotoSrCategoryIdsAsync(DataContext dc, CancellationToken ct)
   {
      InstanceSetting setting = await dc.GetInstanceSettingAsync(ct);
      HashSet<string> lotoCategoryNames = LotoCategoryResolver.GetLotoCategoryNames(setting)
         .Select(name => name.ToLowerInvariant())
         .ToHashSet();
      HashSet<long> result = [];

      // Names are chunked too, and each chunk's IDs are merged into the result, so a category
      // found twice appears once.
      foreach (HashSet<string> nameChunk in GetLotoCategoryNameChunks(lotoCategoryNames))
      {
         ct.ThrowIfCancellationRequested();

         List<long> categoryIds = await dc.Set<SRCategory>()
            .Where(category => category.Type == MaintenanceCategoryType.Configuration &&
               category.Name != null &&
               nameChunk.Contains(category.Name.ToLower()))
            .Select(category => category.Id)
            .ToListAsync(ct);

         result.UnionWith(categoryIds);
      }

      return result;
   }

   /// <summary>
   /// True when the user may file a manual case under a category of one of the types in a visible
   /// contract; excluded categories do not count.
   /// </summary>
   private async Task<bool> HasCreatableManualCaseCategoryAsync(
      DataContext dc,
      ISet<long> visibleContractIds,
      IReadOnlyCollection<MaintenanceCategoryType> categoryTypes,
      IReadOnlyCollection<long>? excludedSrCategoryIds = null,
      CancellationToken ct = default)
   {
      // Leaves the availability rules to the shared query; only whether the returned set is empty
      // matters here.
      HashSet<long> categoryIds = await CaseCategoryAvailabilityQuery.GetAvailableManualCaseCategoryIdsAsync(
         dc, user, visibleContractIds, categoryTypes, excludedCategoryIds: excludedSrCategoryIds, ct: ct);
      return categoryIds.Count > 0;
   }

   /// <summary>
   /// The LOTO entry shows when a LOTO category exists and either the user can file a manual case
   /// under one, or a visible contract already has a LOTO case.
   /// </summary>
   private async Task<bool> HasVisibleLotoCaseMenuEntryAsync(
      DataContext dc,
      ISet<long> visibleContractIds,
      bool canCreateCase,
      CancellationToken ct)
   {
      // No LOTO category or no visible contract means no entry.
      HashSet<long> lotoSrCategoryIds = await GetLotoSrCategoryIdsAsync(dc, ct);
      if (lotoSrCategoryIds.Count == 0 || visibleContractIds.Count == 0)
      {
         return false;
      }

      // Creation is checked first and only when canCreateCase holds, with the available manual
      // categories limited to the LOTO ones.
      if (canCreateCase && (await CaseCategoryAvailabilityQuery.GetAvailableManualCaseCategoryIdsAsync(
             dc, user, visibleContractIds, includedCategoryIds: lotoSrCategoryIds, ct: ct)).Count > 0)
      {
         return true;
      }

      // The reserve equals the number of LOTO category IDs, which each chunk query sends alongside
      // the contract IDs; for example, 3 LOTO categories reserve 3 parameters.
      foreach (HashSet<long> contractIdsChunk in GetVisibleContractChunks(visibleContractIds, lotoSrCategoryIds.Count))
      {
         if (await dc.Set<SR>()
                .NonRefOnly()
                .AnyAsync(sr => sr.ContractId != null && contractIdsChunk.Contains(sr.ContractId!.Value) &&
                   sr.CategoryId != null && lotoSrCategoryIds.Contains(sr.CategoryId!.Value), ct))
         {
            return true;
         }
      }

      return false;
   }

   /// <summary>
   /// Splits the contract IDs through SqliteParameterChunker, leaving reservedSqlParameters free
   /// for the query's other values.
   /// </summary>
   private static IEnumerable<HashSet<long>> GetVisibleContractChunks(
      ISet<long> visibleContractIds,
      int reservedSqlParameters)
   {
      return SqliteParameterChunker.Chunk(visibleContractIds, reservedSqlParameters);
   }

   /// <summary>
   /// Splits the lowercased LOTO names the same way, with a reserve of
   /// CategoryTypeParameterReserve.
   /// </summary>
   private static IEnumerable<HashSet<string>> GetLotoCategoryNameChunks(IEnumerable<string> lotoCategoryNames)
   {
      return SqliteParameterChunker.Chunk(lotoCategoryNames, CategoryTypeParameterReserve);
   }

   /// <summary>
   /// Unlike the case checks, this is not limited to visible contracts: it is true when any
   /// non-reference Task-category case passes WhereWorkPackageIsOpen and has AllTasks above zero.
   /// </summary>
   private static Task<bool> HasWorkPackagesAsync(DataContext dc, CancellationToken ct = default)
   {
      IQueryable<SR> workPackageQuery = dc.Set<SR>()
         .NonRefOnly()
         .Join(
            dc.Set<SRCategory>(),
            sr => sr.CategoryId,
            category => category.Id,
            (sr, category) => new
            {
               Sr = sr,
               Category = category
            })
         .Where(it => it.Category.Type == MaintenanceCategoryType.Task)
         .Select(it => it.Sr)
         .WhereWorkPackageIsOpen();

      return workPackageQuery.Where(sr => sr.AllTasks > 0).AnyAsync(ct);
   }
}
