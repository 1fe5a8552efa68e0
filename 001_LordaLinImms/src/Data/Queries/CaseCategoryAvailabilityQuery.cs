/*
 * Works out which manually created, typed case categories (excluding Pm and Task) a user may
 * choose on given contracts, narrowed by selected device types, category permissions and optional
 * id, type and LOTO filters. There are three kinds of result: the contracts that have at least one
 * usable category, the category ids usable on any of the contracts, and the full category entities
 * per contract. Contract and category ids are sent to the database in chunks, and the per-chunk
 * results are merged into hash sets or dictionaries. The device-type rules are the same in the
 * contract-id path and the per-contract path. A device without a type rules out every category
 * that has a device-type link. For concrete types, an unlinked category passes unless the contract
 * has a strict link to a selected type, and a linked category must cover every selected type that
 * the contract's categories link to.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

namespace LordaLin.Imms.Data.Queries;

internal static class CaseCategoryAvailabilityQuery {
    /// <summary>
    /// Returns the subset of contractIds that have at least one available category. A null
    /// deviceTypeIds means no device was selected, so no device-type rule applies. A null
    /// allowedCategoryIds puts no limit on category ids, while an empty one allows none.
    /// </summary>
    public static async Task<HashSet<long>> GetContractIdsWithAvailableManualCaseCategoryInScopeAsync(
        this DbContext dc,
        User user,
        IEnumerable<long> contractIds,
        IEnumerable<long?>? deviceTypeIds,
        CaseCategoryScope caseCategoryScope,
        IEnumerable<long> allowedCategoryIds,
        IEnumerable<long> excludedCategoryIds,
        InstanceSetting? instanceSetting,
        CancellationToken ct) {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(user);
        ArgumentNullException.ThrowIfNull(contractIds);

        // Duplicate contract ids collapse here, and with no ids left there is nothing to query.
        var contractIdSet = contractIds.ToHashSet();
        if (contractIdSet.Count == 0) {
            return [];
        }

        var deviceTypeIdList = deviceTypeIds?.ToList() ?? [];
        // A null entry stands for a selected device that has no type. Its presence is tracked
        // apart from the concrete type ids.
        var hasUntypedDevice = deviceTypeIdList.Any(it => !it.HasValue);
        var concreteDeviceTypeIds = deviceTypeIdList.Where(it => it.HasValue).Select(it => it.Value).ToHashSet();
        var hasSelectedDevices = deviceTypeIdList.Count > 0;
        // Null is kept on purpose: IsAvailable reads a null allowed set as "any category", so it
        // must not become an empty set.
        HashSet<long>? allowedCategoryIdSet = allowedCategoryIds?.ToHashSet();
        var excludedCategoryIdSet = excludedCategoryIds?.ToHashSet() ?? [];
        IReadOnlyCollection<string> lotoCategoryNames = LotoCategoryResolver.GetLotoCategoryNames(instanceSetting);
        var availableContractIds = new HashSet<long>();

        // Each chunk runs two queries. The configuration lookup must come first, because the
        // availability check for a group compares it against that contract's configuration.
        foreach (var contractIdChunk in contractIdSet.Chunk()) {
            ct.ThrowIfCancellationRequested();

            var configurationsByContractId = await GetDeviceTypeConfigurationsAsync(dc, contractIdChunk, concreteDeviceTypeIds, ct);
            await AddAvailableContractIdsAsync(
                  dc,
                  user,
                  contractIdChunk,
                  concreteDeviceTypeIds,
                  hasUntypedDevice,
                  hasSelectedDevices,
                  configurationsByContractId,
                  caseCategoryScope,
                  allowedCategoryIdSet,
                  excludedCategoryIdSet,
                  lotoCategoryNames,
                  availableContractIds,
                  ct);
        }

        return availableContractIds;
    }

    /// <summary>
    /// Summarises, for one contract, the selected device types that its manual categories link to,
    /// and whether any of those links is strict.
    /// </summary>
    private sealed class ContractDeviceTypeConfiguration {
        public HashSet<long> ConfiguredDeviceTypeIds { get; } = [];
        public bool HasStrictDeviceType { get; set; }
    }

    /// <summary>
    /// Builds that summary per contract in the chunk. A contract with no matching link gets no
    /// entry, and with no concrete types selected the Contains filter matches nothing, so the
    /// dictionary comes back empty.
    /// </summary>
    private static async Task<Dictionary<long, ContractDeviceTypeConfiguration>> GetDeviceTypeConfigurationsAsync(
        DbContext dc,
        IReadOnlySet<long> contractIdChunk,
        IReadOnlySet<long> concreteDeviceTypeIds,
        CancellationToken ct) {
        // Inner join on device-type links, so categories without a typed link add nothing. Only
        // links to selected types are kept.
        var rows = (
                from category in dc.Set<SRCategory>().AsNoTracking()
                where category.CreatedManually
                    && category.Type != null
                    && category.Type != MaintenanceCategoryType.Pm
                    && category.Type != MaintenanceCategoryType.Task
                from link in category.SrMachines
                where link.ContractId.HasValue && contractIdChunk.Contains(link.ContractId.Value)
                join deviceTypeLink in dc.Set<SRCategoryDeviceType>().AsNoTracking()
                    on (long?)category.Id equals deviceTypeLink.CategoryId
                where deviceTypeLink.DeviceTypeId.HasValue
                    && concreteDeviceTypeIds.Contains(deviceTypeLink.DeviceTypeId.Value)
                select new DeviceTypeConfigurationRow(
                    link.ContractId!.Value,
                    deviceTypeLink.DeviceTypeId!.Value,
                    deviceTypeLink.Enforcement))
            .AsAsyncEnumerable()
            .WithCancellation(ct);

        var configurationsByContractId = new Dictionary<long, ContractDeviceTypeConfiguration>();
        await foreach (var row in rows) {
            if (!configurationsByContractId.TryGetValue(row.ContractId, out var configuration)) {
                configuration = new ContractDeviceTypeConfiguration();
                configurationsByContractId[row.ContractId] = configuration;
            }

            configuration.ConfiguredDeviceTypeIds.Add(row.DeviceTypeId);
            // One strict link to a selected type, on any category of the contract, marks the whole
            // contract as strict.
            if (row.Enforcement == SRCategoryDeviceTypeEnforcement.Strict) {
                configuration.HasStrictDeviceType = true;
            }
        }

        return configurationsByContractId;
    }

    private sealed record DeviceTypeConfigurationRow(
          long ContractId,
          long DeviceTypeId,
          SRCategoryDeviceTypeEnforcement? Enforcement);

    /// <summary>
    /// One row of the left join: a contract/category pair with one device-type id, or with a null
    /// id when the category has no typed link at all.
    /// </summary>
    private sealed record CategoryAvailabilityRow(
          long ContractId,
          long CategoryId,
          string CategoryName,
          MaintenanceCategoryType CategoryType,
          long? PermissionId,
          string? PermissionEntity,
          PermissionMode? PermissionMode,
          long? DeviceTypeId) {
    }

    /// <summary>
    /// Collects all the rows of one contract/category pair. The permission fields are taken from
    /// the first row, since every row of the pair has the same ones.
    /// </summary>
    private sealed class CategoryGroup {
        public CategoryGroup(CategoryAvailabilityRow row) {
            ContractId = row.ContractId;
            CategoryId = row.CategoryId;
            CategoryName = row.CategoryName;
            CategoryType = row.CategoryType;
            PermissionId = row.PermissionId;
            PermissionEntity = row.PermissionEntity;
            PermissionMode = row.PermissionMode;
        }

        public long ContractId { get; }
        public long CategoryId { get; }
        public string CategoryName { get; }
        public MaintenanceCategoryType CategoryType { get; }
        public long? PermissionId { get; }
        public string? PermissionEntity { get; }
        public PermissionMode? PermissionMode { get; }
        /// <summary>
        /// The category's linked types that are also among the selected concrete types.
        /// </summary>
        public HashSet<long> MatchingDeviceTypeIds { get; } = [];
        /// <summary>
        /// True if the category has any typed link, whether or not that type was selected.
        /// </summary>
        public bool HasConcreteDeviceTypeLink { get; set; }
    }

    /// <summary>
    /// Streams the category rows for one chunk, folds consecutive rows into a CategoryGroup, and
    /// adds a contract to availableContractIds as soon as one of its groups passes IsAvailable.
    /// </summary>
    private static async Task AddAvailableContractIdsAsync(
        DbContext dc,
        User user,
        IReadOnlySet<long> contractIdChunk,
        IReadOnlySet<long> concreteDeviceTypeIds,
        bool hasUntypedDevice,
        bool hasSelectedDevices,
        IReadOnlyDictionary<long, ContractDeviceTypeConfiguration> configurationsByContractId,
        CaseCategoryScope caseCategoryScope,
        IReadOnlySet<long>? allowedCategoryIds,
        IReadOnlySet<long> excludedCategoryIds,
        IReadOnlyCollection<string> lotoCategoryNames,
        ISet<long> availableContractIds,
        CancellationToken ct) {
        // DefaultIfEmpty makes this a left join, so an unlinked category still produces one row
        // with a null device type. The ordering by contract and category keeps the rows of each
        // pair adjacent, which the streaming grouping relies on.
        var rows = (
                from category in dc.Set<SRCategory>().AsNoTracking()
                where category.CreatedManually
                    && category.Type != null
                    && category.Type != MaintenanceCategoryType.Pm
                    && category.Type != MaintenanceCategoryType.Task
                from link in category.SrMachines
                where link.ContractId.HasValue && contractIdChunk.Contains(link.ContractId.Value)
                from deviceTypeLink in dc.Set<SRCategoryDeviceType>()
                    .Where(it => it.CategoryId == category.Id && it.DeviceTypeId.HasValue)
                    .DefaultIfEmpty()
                orderby link.ContractId, category.Id
                select new CategoryAvailabilityRow(
                    link.ContractId!.Value,
                    category.Id,
                    category.Name,
                    category.Type!.Value,
                    category.Permission == null ? (long?)null : category.Permission.Id,
                    category.Permission == null ? null : category.Permission.Entity,
                    category.Permission == null ? null : category.Permission.Mode,
                    deviceTypeLink == null ? null : deviceTypeLink.DeviceTypeId))
            .AsAsyncEnumerable()
            .WithCancellation(ct);

        // Shared by the local functions below. It holds the group under construction between rows.
        CategoryGroup? currentGroup = null;
        await foreach (var row in rows) {
            AddRow(row);
        }

        // Flushes the last group, which no later row would close.
        EndCategory();

        void AddRow(CategoryAvailabilityRow row) {
            // A new contract/category key means the previous group is complete. Duplicate rows for
            // the same pair, for example from two machine links to one contract, land in the same
            // group.
            if (currentGroup == null || currentGroup.ContractId != row.ContractId || currentGroup.CategoryId != row.CategoryId) {
                EndCategory();
                currentGroup = new CategoryGroup(row);
            }

            // A null device type only comes from the left join on an unlinked category, so one
            // typed row is enough to mark the group as linked.
            currentGroup.HasConcreteDeviceTypeLink |= row.DeviceTypeId.HasValue;
            if (row.DeviceTypeId.HasValue && concreteDeviceTypeIds.Contains(row.DeviceTypeId.Value)) {
                currentGroup.MatchingDeviceTypeIds.Add(row.DeviceTypeId.Value);
            }
        }

        bool IsAvailable(CategoryGroup group) {
            // A device without a type cannot satisfy a category that is restricted to device
            // types.
            if (hasUntypedDevice && group.HasConcreteDeviceTypeLink) {
                return false;
            }

            // Example: selected types {5,7}, and the contract's categories link to 5 and 7. A
            // category linked to {5} matches {5}, misses 7 and fails. One linked to {5,7,9}
            // matches {5,7} and passes. An unlinked category passes unless some link to 5 or 7 on
            // this contract is strict.
            if (concreteDeviceTypeIds.Count > 0) {
                configurationsByContractId.TryGetValue(group.ContractId, out var configuration);
                if (!group.HasConcreteDeviceTypeLink) {
                    if (configuration?.HasStrictDeviceType == true) {
                        return false;
                    }
                }
                else if (configuration is null
                        || configuration.ConfiguredDeviceTypeIds.Count == 0
                        || !configuration.ConfiguredDeviceTypeIds.All(group.MatchingDeviceTypeIds.Contains)) {
                    return false;
                }
            }

            // A category without a permission is open to everyone. A permission with no entity or
            // no mode blocks the category instead of being skipped.
            if (group.PermissionId.HasValue
                    && (group.PermissionEntity is null
                        || !group.PermissionMode.HasValue
                        || !user.HasPermission(group.PermissionEntity, group.PermissionMode, group.ContractId))) {
                return false;
            }

            // A category counts as LOTO only if it has the Configuration type and its name appears
            // in the configured LOTO names, compared without regard to case.
            var isLotoCategory = group.CategoryType == MaintenanceCategoryType.Configuration
                && !string.IsNullOrWhiteSpace(group.CategoryName)
                && lotoCategoryNames.Contains(group.CategoryName, StringComparer.OrdinalIgnoreCase);

            // An exclusion wins over the allowed set. Any scope other than LotoOnly or NonLotoOnly
            // accepts both kinds.
            return !excludedCategoryIds.Contains(group.CategoryId)
                && (allowedCategoryIds == null || allowedCategoryIds.Contains(group.CategoryId))
                && caseCategoryScope switch {
                    CaseCategoryScope.LotoOnly => isLotoCategory,
                    CaseCategoryScope.NonLotoOnly => !isLotoCategory,
                    _ => true
                };
        }

        void EndCategory() {
            if (currentGroup == null) {
                return;
            }

            if (IsAvailable(currentGroup)) {
                availableContractIds.Add(currentGroup.ContractId);
            }

            // Cleared so that a second call, such as the final flush, cannot add the same group
            // again.
            currentGroup = null;
        }
    }

    /// <summary>
    /// Returns the ids of categories usable on at least one of the contracts. A null filter means
    /// no filter. An empty includedCategoryIds, unlike a null one, returns an empty set straight
    /// away.
    /// </summary>
    public static async Task<HashSet<long>> GetAvailableManualCaseCategoryIdsAsync(
            DbContext dc,
            User user,
            IEnumerable<long> contractIds,
            IReadOnlyCollection<MaintenanceCategoryType>? categoryTypes = null,
            IReadOnlyCollection<long>? includedCategoryIds = null,
            IReadOnlyCollection<long>? excludedCategoryIds = null,
            CancellationToken ct = default) {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(user);

        // A null contractIds is treated the same as an empty one.
        var contractIdSet = (contractIds ?? []).ToHashSet();
        if (contractIdSet.Count == 0 || includedCategoryIds?.Count == 0) {
            return [];
        }

        var categoryTypeSet = categoryTypes?.ToHashSet();
        var includedCategoryIdSet = includedCategoryIds?.ToHashSet();
        var excludedCategoryIdSet = excludedCategoryIds?.ToHashSet() ?? [];
        var availableCategoryIds = new HashSet<long>();
        // Category types are bound as query parameters next to the ids, so their count goes into
        // the chunk sizes.
        var categoryTypeParameterCount = categoryTypeSet?.Count ?? 0;
        // Zero when no included ids were given. Otherwise it is half of what the shared limit
        // leaves after the types, capped at the number of included ids and never below 1.
        var includedCategoryIdChunkSize = includedCategoryIdSet is not { Count: > 0 }
                ? 0
                : Math.Min(
                    includedCategoryIdSet.Count,
                    Math.Max(1, (AppConstants.SqliteInChunkSize - categoryTypeParameterCount) / 2));
        // For example, with no included ids and 2 types this gives max(2, 16) = 16 contract ids
        // per chunk.
        var contractIdChunkSize = Math.Max(
                categoryTypeParameterCount + includedCategoryIdChunkSize,
                16);

        // The standard Enumerable.Chunk with an explicit size. Each array is turned into a set for
        // the Contains filter.
        foreach (var contractIdChunk in contractIdSet.Chunk(contractIdChunkSize).Select(static it => it.ToHashSet())) {
            ct.ThrowIfCancellationRequested();

            if (includedCategoryIdSet is { Count: > 0 }) {
                // Each included-id chunk is queried against the same contract chunk, so every
                // included id is tried with every contract.
                foreach (var includedCategoryIdChunk in includedCategoryIdSet.Chunk(categoryTypeParameterCount + contractIdChunk.Count).Select(static it => it.ToHashSet())) {
                    await AddAvailableCategoriesAsync(
                            dc,
                            user,
                            contractIdSet,
                            contractIdChunk,
                            categoryTypeSet,
                            includedCategoryIdChunk,
                            excludedCategoryIdSet,
                            availableCategoryIds,
                            ct);
                }

                // The included-id loop has already covered this contract chunk, so the unfiltered
                // call below must not run for it.
                continue;
            }

            await AddAvailableCategoriesAsync(
                    dc,
                    user,
                    contractIdSet,
                    contractIdChunk,
                    categoryTypeSet,
                    null,
                    excludedCategoryIdSet,
                    availableCategoryIds,
                    ct);
        }

        return availableCategoryIds;
    }

    /// <summary>
    /// Wraps the per-contract method for one contract. The indexer cannot miss, because that method
    /// adds an entry for every requested contract id.
    /// </summary>
    public static async Task<List<SRCategory>> GetAvailableManualCaseCategoriesAsync(
            this DbContext dc,
            User user,
            long contractId,
            IEnumerable<long?>? deviceTypeIds,
            CancellationToken ct) {
        var categories = await GetAvailableManualCaseCategoriesByContractAsync(
            dc,
            user,
            [contractId],
            deviceTypeIds,
            ct);
        return categories[contractId];
    }

    /// <summary>
    /// Returns, for each requested contract, the categories the user may use there given the
    /// selected devices. Every requested id gets a list, empty when nothing fits. Unlike the
    /// contract-id path, it applies no scope, allowed or excluded filters.
    /// </summary>
    public static async Task<Dictionary<long, List<SRCategory>>> GetAvailableManualCaseCategoriesByContractAsync(
            DbContext dc,
            User user,
            IReadOnlyCollection<long> contractIds,
            IEnumerable<long?>? deviceTypeIds,
            CancellationToken ct) {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(user);
        ArgumentNullException.ThrowIfNull(contractIds);

        // The caller's order is kept for the per-contract pass below. Duplicate ids get a single
        // entry because of TryAdd.
        var orderedContractIds = contractIds as IReadOnlyList<long> ?? contractIds.ToList();
        var categoriesByContractId = new Dictionary<long, List<SRCategory>>(orderedContractIds.Count);
        foreach (var contractId in orderedContractIds) {
            categoriesByContractId.TryAdd(contractId, []);
        }

        if (orderedContractIds.Count == 0) {
            return categoriesByContractId;
        }

        var deviceTypeIdList = deviceTypeIds?.ToList() ?? [];
        var hasUntypedDevice = deviceTypeIdList.Any(it => !it.HasValue);
        var concreteDeviceTypeIds = deviceTypeIdList.Where(it => it.HasValue).Select(it => it.Value).Distinct().ToHashSet();
        var contractIdSet = orderedContractIds as IReadOnlySet<long> ?? orderedContractIds.ToHashSet();

        // Candidate case categories are scoped by manual creation and state-machine/workflow applicability, not by device type.
        var categories = new List<SRCategory>();
        // A category linked to contracts in several chunks comes back from each of those chunks.
        // This set keeps only its first copy.
        var categoryIds = new HashSet<long>();
        foreach (var contractIdChunk in contractIdSet.Chunk()) {
            ct.ThrowIfCancellationRequested();

            // SrMachines is loaded in full, not only for the chunk, because the per-contract split
            // and IsManualCaseCategoryAvailableForContract read every link.
            var chunkCategories = await dc.Set<SRCategory>()
                .Include(it => it.Permission)
                .Include(it => it.DefaultBehaviors)
                .Include(it => it.SrMachines)
                .AsNoTrackingWithIdentityResolution()
                .Where(it => it.CreatedManually && it.Type != null
                    && it.Type != MaintenanceCategoryType.Pm
                    && it.Type != MaintenanceCategoryType.Task
                    && it.SrMachines.Any(link => link.ContractId.HasValue && contractIdChunk.Contains(link.ContractId.Value)))
                .ToListAsync(ct);

            foreach (var category in chunkCategories) {
                if (categoryIds.Add(category.Id)) {
                    categories.Add(category);
                }
            }
        }

        var categoryDeviceTypes = new List<SRCategoryDeviceType>();
        // Device-type links are needed only when some device was selected. Otherwise the lookup
        // stays empty and the device filters below are skipped.
        if ((concreteDeviceTypeIds.Count > 0 || hasUntypedDevice) && categories.Count > 0) {
            var categoryIdSet = categories.Select(it => it.Id).ToHashSet();
            foreach (var categoryIdChunk in categoryIdSet.Chunk()) {
                ct.ThrowIfCancellationRequested();

                var chunkLinks = await dc.Set<SRCategoryDeviceType>()
                    .AsNoTracking()
                    .Where(link => link.CategoryId.HasValue
                        && categoryIdChunk.Contains(link.CategoryId!.Value)
                        && link.DeviceTypeId.HasValue)
                    .ToListAsync(ct);
                categoryDeviceTypes.AddRange(chunkLinks);
            }
        }

        // A category with no typed link has no key here. The untyped-device filter relies on that.
        var deviceTypeIdsByCategoryId = categoryDeviceTypes.ToLookup(link => link.CategoryId!.Value, link => link.DeviceTypeId!.Value);

        foreach (var contractId in orderedContractIds) {
            ct.ThrowIfCancellationRequested();

            // The contract's categories are picked out in memory from the shared list by their
            // loaded machine links.
            var contractCategories = categories
                    .Where(category => category.SrMachines.Any(link => link.ContractId == contractId))
                    .ToList();
            // Worked out before the untyped filter from every category of the contract, so they
            // match the contract-wide configuration used in the contract-id path.
            var strictDeviceTypeIds = new HashSet<long>();
            var preferredDeviceTypeIds = new HashSet<long>();
            if (concreteDeviceTypeIds.Count > 0 && contractCategories.Count > 0) {
                var contractCategoryIds = contractCategories.Select(it => it.Id).ToHashSet();
                // Category-device links say which device/work-unit types a category may operate on.
                var contractCategoryDeviceTypes = categoryDeviceTypes
                        .Where(link => contractCategoryIds.Contains(link.CategoryId!.Value)
                                && concreteDeviceTypeIds.Contains(link.DeviceTypeId!.Value))
                        .ToList();
                // A link counts as strict only when Enforcement is Strict. Every other value, null
                // included, falls into the preferred set.
                strictDeviceTypeIds = contractCategoryDeviceTypes
                        .Where(link => link.Enforcement == SRCategoryDeviceTypeEnforcement.Strict)
                        .Select(link => link.DeviceTypeId!.Value)
                        .Distinct()
                        .ToHashSet();
                preferredDeviceTypeIds = contractCategoryDeviceTypes
                        .Where(link => link.Enforcement != SRCategoryDeviceTypeEnforcement.Strict)
                        .Select(link => link.DeviceTypeId!.Value)
                        .Distinct()
                        .ToHashSet();
            }

            // Drops every category that has any typed link, because a device without a type cannot
            // meet it.
            if (hasUntypedDevice) {
                contractCategories = contractCategories
                    .Where(category => !deviceTypeIdsByCategoryId.Contains(category.Id))
                    .ToList();
            }

            // The configured set is every selected type that some category of this contract links
            // to, whether strict or not.
            if (concreteDeviceTypeIds.Count > 0 && contractCategories.Count > 0) {
                var configuredDeviceTypeIds = strictDeviceTypeIds.Concat(preferredDeviceTypeIds).ToHashSet();
                contractCategories = contractCategories
                        .Where(category => IsAvailableForConfiguredDeviceTypes(
                        category.Id,
                        deviceTypeIdsByCategoryId,
                        configuredDeviceTypeIds,
                        strictDeviceTypeIds))
                        .ToList();
            }

            // The permission check runs last and per contract, because HasPermission receives the
            // contract id.
            categoriesByContractId[contractId] = contractCategories
                    .Where(category => IsManualCaseCategoryAvailableForContract(user, category, contractId))
                    .ToList();
        }

        return categoriesByContractId;
    }

    /// <summary>
    /// Manually creatable categories of the given contracts that the user may use on one of them
    /// and that fit the device type: a category linked to device types must list this type, and an
    /// unlinked one fits any device, a device without a type included.
    /// </summary>
    public static IEnumerable<SRCategory> SRCategoryForUserAndDeviceType(
            this DbContext dc,
            User user,
            HashSet<long> contractIds,
            long? deviceTypeId) => dc.Set<SRCategory>()
            .Include(it => it.Permission)
            .Include(it => it.SrMachines)
            .AsNoTrackingWithIdentityResolution()
            .Where(it => it.CreatedManually
                    && it.Type != null
                    && it.Type != MaintenanceCategoryType.Pm
                    && it.Type != MaintenanceCategoryType.Task
                    && it.SrMachines.Any(link => link.ContractId.HasValue && contractIds.Contains(link.ContractId.Value))
                    && (!dc.Set<SRCategoryDeviceType>().Any(link => link.CategoryId == it.Id && link.DeviceTypeId.HasValue)
                            || dc.Set<SRCategoryDeviceType>().Any(link => link.CategoryId == it.Id && link.DeviceTypeId == deviceTypeId)))
            .AsEnumerable()
            .Where(category => contractIds.Any(contractId => IsManualCaseCategoryAvailableForContract(user, category, contractId)));

    /// <summary>
    /// The categories among categoryIds that have a type, keyed by id; an id without a typed
    /// category has no entry.
    /// </summary>
    public static async Task<Dictionary<long, List<SRCategory>>> SRCategoriesWithType(
            this DbContext dc,
            IReadOnlyCollection<long> categoryIds,
            CancellationToken ct) {
        // Ids are deduplicated before chunking, so no id is sent twice.
        var categories = new List<SRCategory>();
        foreach (var categoryIdChunk in categoryIds.ToHashSet().Chunk()) {
            ct.ThrowIfCancellationRequested();

            categories.AddRange(await dc.Set<SRCategory>()
                .AsNoTrackingWithIdentityResolution()
                .Where(it => categoryIdChunk.Contains(it.Id) && it.Type != null)
                .ToListAsync(ct));
        }

        // Groups the loaded categories by id. Ids with no typed category never appear among the
        // keys.
        return categories.GroupBy(it => it.Id).ToDictionary(group => group.Key, group => group.ToList());
    }

    /// <summary>
    /// Decides whether one category fits the configured device types of a contract.
    /// </summary>
    private static bool IsAvailableForConfiguredDeviceTypes(
        long categoryId,
        ILookup<long, long> deviceTypeIdsByCategoryId,
        HashSet<long> configuredDeviceTypeIds,
        HashSet<long> strictDeviceTypeIds) {
        // An unlinked category gives an empty set, since the lookup yields an empty sequence for a
        // missing key.
        var categoryDeviceTypeIds = deviceTypeIdsByCategoryId[categoryId].ToHashSet();
        if (categoryDeviceTypeIds.Count == 0) {
            // Unlinked categories fit only while none of the contract's links to the selected
            // types is strict.
            return strictDeviceTypeIds.Count == 0;
        }

        // A linked category must cover every configured type. Example: configured {5,7} and
        // category links {5,7,9} gives true, while links {5} gives false. An empty configured set
        // always gives false.
        return configuredDeviceTypeIds.Count > 0
                && configuredDeviceTypeIds.All(categoryDeviceTypeIds.Contains);
    }

    /// <summary>
    /// Repeats the query's manual, type and contract filters in memory, then checks the permission
    /// for this contract. It relies on SrMachines and Permission being loaded, and every caller
    /// here includes both.
    /// </summary>
    public static bool IsManualCaseCategoryAvailableForContract(User user, SRCategory category, long contractId) => category.CreatedManually
            && category.Type is not null and not MaintenanceCategoryType.Pm and not MaintenanceCategoryType.Task
            && category.SrMachines.Any(link => link.ContractId == contractId)
            && (category.Permission is null
                || (category.Permission.Entity is not null && category.Permission.Mode is not null
                        && user.HasPermission(category.Permission.Entity, category.Permission.Mode, contractId)));

    /// <summary>
    /// Loads the candidate categories for one chunk and adds to availableCategoryIds those usable
    /// on any contract in allContractIds. Because that is the full set and not just the chunk, a
    /// category can pass through a contract from another chunk, and the result set removes repeats.
    /// </summary>
    private static async Task AddAvailableCategoriesAsync(
            DbContext dc,
            User user,
            HashSet<long> allContractIds,
            HashSet<long> contractIdChunk,
            IReadOnlySet<MaintenanceCategoryType>? categoryTypes,
            HashSet<long>? includedCategoryIdChunk,
            HashSet<long> excludedCategoryIds,
            HashSet<long> availableCategoryIds,
            CancellationToken ct) {
        var query = dc.Set<SRCategory>()
                .Include(it => it.Permission)
                .Include(it => it.SrMachines)
                .Where(it => it.CreatedManually
                        && it.Type != null
                        && it.Type != MaintenanceCategoryType.Pm
                        && it.Type != MaintenanceCategoryType.Task
                        && it.SrMachines.Any(link => link.ContractId.HasValue && contractIdChunk.Contains(link.ContractId.Value)));

        // A null or empty type set adds no type filter.
        if (categoryTypes is { Count: > 0 }) {
            query = query.Where(it => it.Type.HasValue && categoryTypes.Contains(it.Type.Value));
        }

        // A null or empty id chunk adds no id filter.
        if (includedCategoryIdChunk is { Count: > 0 }) {
            query = query.Where(it => includedCategoryIdChunk.Contains(it.Id));
        }

        var candidateCategories = await query.AsNoTrackingWithIdentityResolution().ToListAsync(ct);

        foreach (var category in candidateCategories) {
            // Exclusions are applied here in memory, not in the query, so they do not add query
            // parameters.
            if (!excludedCategoryIds.Contains(category.Id) && allContractIds.Any(it => IsManualCaseCategoryAvailableForContract(user, category, it))) {
                availableCategoryIds.Add(category.Id);
            }
        }
    }
}
