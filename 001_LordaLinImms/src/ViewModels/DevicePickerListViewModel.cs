using LordaLin.Imms.Actions;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using System.Diagnostics;

namespace LordaLin.Imms.ViewModels;

public class DevicePickerListViewModel : PageableItemHierarchicalPickerListViewModel
{
    private readonly ILogger logger;
    private readonly IHasUserSession hasUserSession;

    public DevicePickerListViewModel(
        IDataActionExecutor dataActionExecutor,
        IViewModelNavigator navigator,
        IAnalyticsManager analyticsManager,
        IHasUserSession hasUserSession
    )
        : base(dataActionExecutor, navigator, analyticsManager)
    {
        logger = Logging.GetLogger<DevicePickerListViewModel>();
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
    }

    private IEnumerable<Contract> Contracts
    {
        // Context must be a contract set for this cast; AreContractsSet tests that case.
        get { return (ISet<Contract>)Context; }
    }

    private bool AreContractsSet
    {
        get { return Context is ISet<Contract>; }
    }

    protected virtual HashSet<DeviceClass> DeviceClasses
    {
        // An empty set means no class restriction; subclasses override this to limit the list.
        get { return []; }
    }

    public override bool ShowSearch => true;

    protected override Task<string?> GetSelectedItemNameAsync(CancellationToken ct)
    {
        return DataActionExecutor.Run(
            (dc, ct) =>
                dc.Set<Device>()
                    .Where(it => it.Id == ParentId)
                    .Select(it => it.DisplayName ?? it.Name)
                    .FirstOrDefaultAsync(ct),
            ct
        );
    }

    protected override void ResetTree()
    {
        IdTree = null;
    }

    protected override Task<List<PickerItem>> GetPickerItemsAsync(CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();
        // A fresh item load always starts again from the first page.
        ResetPage();
        return GetPickerItemsAsync(Page, ct);
    }

    protected override Task<PickerItem> GetPickerItemAsync(PickerItem pickerItem, CancellationToken ct)
    {
        return DataActionExecutor.Run(
            async (dc, ct) =>
            {
                var stopwatch = Stopwatch.StartNew();
                var idTreeStopwatch = Stopwatch.StartNew();
                // The id tree is built once per parent and reused across items and pages until
                // ResetTree clears it, so a changed parent or search must reset it first.
                IdTree ??= await GetIdTreeAsync(dc, ParentId, ct);
                logger.LogInformation("{TypeName} GetIdTree completed. Elapsed: {Elapsed}", GetType().Name, idTreeStopwatch.Elapsed);

                ct.ThrowIfCancellationRequested();

                var deviceTypeIdToDeviceClassMap = await GetDeviceTypeIdToDeviceClassMapAsync(dc, ct);

                var response = await dc.Set<Device>()
                    .Join(
                        dc.Set<DeviceType>(),
                        device => device.TypeId,
                        deviceType => deviceType.Id,
                        (device, deviceType) => new SystemPickerDeviceRecord
                        {
                            Id = device.Id,
                            Name = device.Name,
                            DisplayName = device.DisplayName,
                            DeviceClass = deviceType.DeviceClass,
                            Children = device.Children.Where(childDevice => !childDevice.Disabled && childDevice.TypeId != null)
                                .Select(childDevice => new SystemPickerDeviceRecord
                                {
                                    Id = childDevice.Id,
                                    DeviceClass = deviceTypeIdToDeviceClassMap[childDevice.TypeId.Value]
                                })
                                .ToArray(),
                        }
                    )
                    .FirstOrDefaultAsync(it => it.Id == pickerItem.Id, ct);

                if (response is null)
                {
                    return pickerItem;
                }

                // IdTree is always assigned above, either from the query or as the empty tree when
                // the parent has no path.
                var descendantRange = IdTree!.GetDescendantRange(response.Id);

                // ! This transform doesn't check DeviceClasses or IsDisabled.
                if (
                    string.IsNullOrEmpty(SearchText)
                    || descendantRange.Count > 0
                    || ((response.Name?.StartsWith(SearchText) ?? false) || (response.DisplayName?.StartsWith(SearchText) ?? false))
                )
                {
                    var result = GetSystemPickerItem(descendantRange, response);
                    logger.LogInformation("{TypeName} GetPickerItem completed. Elapsed: {Elapsed}", GetType().Name, stopwatch.Elapsed);
                    return result;
                }

                return pickerItem;
            },
            ct
        );
    }

    protected override Task<List<PickerItem>> GetPickerItemsAsync(int page, CancellationToken ct)
    {
        return DataActionExecutor.Run((dc, ct) => GetPickerItemsForSearchAsync(dc, page, ct), ct);
    }

    protected override async Task<long?> GetParentIdAsync(long? id, CancellationToken ct)
    {
        return await GetParentIdAsync<Device>(id, ct);
    }

    protected override Task<bool> CanNavigateToIdAsync(long id, CancellationToken ct)
    {
        // Navigation is allowed only when at least one direct child has a type whose device class
        // passes the DeviceClasses filter.
        return DataActionExecutor.Run(
            (dc, ct) =>
                dc.Set<Device>()
                    .Where(it => it.ParentId == id)
                    .Join(
                        dc.Set<DeviceType>().Where(it => it.DeviceClass != null && (DeviceClasses.Count == 0 || DeviceClasses.Contains(it.DeviceClass!.Value))),
                        device => device.TypeId,
                        deviceType => deviceType.Id,
                        (device, deviceType) => device
                    )
                    .AnyAsync(ct),
            ct
        );
    }

    private PickerItem GetSystemPickerItem(IdTree.DescendantRange descendants, SystemPickerDeviceRecord device, bool forSearch = false)
    {
        var selection = GetSelectionSummary(descendants, device);

        var children = !string.IsNullOrWhiteSpace(SearchText)
            ? // ! This assumes that child entries are retrieved through direct parent relation (uses multiple queries)
              device.Children.Where(it => descendants.Contains(it.Id))
            : // ! This assumes that child entries are retrieved through recursive query (uses a single query)
              device.Children;
        // Search results carry the device's own id in the range, so only true descendants are
        // counted; a range holding just the device itself counts as 0, and a range of 5 counts as
        // 4.
        var searchDescendantCount = descendants.Count == 1 && descendants.Contains(device.Id) ? 0 : descendants.Count - 1;

        return new PickerItem(
            device.Id,
            ResolvePickerItemName(device, selection, searchDescendantCount),
            forSearch ? searchDescendantCount : children.Count(HasDeviceClass),
            // Device cannot be selected if it has descendants that can be selected, but can be selected otherwise, even if disabled.
            !IsOnlyLeafItemSelectable || (forSearch ? searchDescendantCount == 0 : !device.Children.Any(HasDeviceClass)),
            selection.IsSelected,
            selection.IsParentOnlySelected,
            selection.IsPartialSelected,
            IsSingleValue,
            false,
            forSearch ? SystemPickerDeviceRecord.GetParentString(device) : null
        );
    }

    private async Task<IQueryable<Device>?> GetHierarchyQueryAsync(DbContext dc, long? parentId, CancellationToken ct)
    {
        var deviceParentPath = parentId is not null ? await GetParentPathAsync(dc, parentId.Value, ct) : null;
        // Without a parent id or a resolvable path there is no subtree to query, so callers get
        // null and fall back to an empty tree or an empty selection.
        if (deviceParentPath is null)
        {
            return null;
        }

#if DEVICE_PATH_SQL_COPY // other version: its table Devices has a Path column and its LIKE takes brackets; here the table is Device, the path MaterializedPath_Path, and SQLite's LIKE has no brackets
        // The raw SQL narrows rows to the parent's path subtree before the LINQ filters apply;
        // brackets around the underscore make it a literal separator in the LIKE pattern rather
        // than a single-character wildcard.
        return dc.Set<Device>()
            .FromSql($@"
SELECT *
  FROM Devices
 WHERE Path LIKE {EscapeLikePattern(deviceParentPath)} || '[_]%'")
#else
        // The rows are narrowed to the parent's path subtree before the other filters apply, as the
        // other pickers do.
        return dc.Set<Device>()
            .Where(device => device.MaterializedPath != null && device.MaterializedPath.Path.StartsWith(deviceParentPath))
#endif
            .Where(device =>
                // Is the child of the device parent.
                device.ParentId == parentId
                // * Backtrace doesn't need these checks. It should be displayed independent of contracts or disabled children.
                && !device.Disabled
                && (string.IsNullOrEmpty(SearchText) || (device.Name != null && EF.Functions.Like(device.Name, $"{SearchText}%")))
            )
            // This has to go after the custom filtering, otherwise, it would raise a error
            .Join(
                dc.Set<DeviceType>().Where(it => it.DeviceClass != null && (DeviceClasses.Count == 0 || DeviceClasses.Contains(it.DeviceClass.Value))),
                device => device.TypeId,
                deviceType => deviceType.Id,
                (device, deviceType) => device
            );
    }

    /// <summary>
    /// The parent's materialized path, or null for an unknown or pathless device.
    /// </summary>
    private static Task<string?> GetParentPathAsync(DbContext dc, long parentId, CancellationToken ct)
    {
        return dc.Set<Device>()
            .Where(it => it.Id == parentId && it.MaterializedPath != null)
            .Select(it => it.MaterializedPath!.Path)
            .FirstOrDefaultAsync(ct);
    }

#if DEVICE_PATH_SQL_COPY
    /// <summary>
    /// Brackets make each LIKE wildcard in the path literal, as the '[_]' separator after it.
    /// </summary>
    private static string EscapeLikePattern(string value)
    {
        return value
            .Replace("[", "[[]")
            .Replace("%", "[%]")
            .Replace("_", "[_]");
    }
#endif

    private async Task<IdTree> GetIdTreeAsync(DbContext dc, long? parentId, CancellationToken ct)
    {
        var hierarchyQueryResult = await GetHierarchyQueryAsync(dc, parentId, ct);
        if (hierarchyQueryResult is null)
        {
            return IdTree.Empty;
        }

        var entries = await hierarchyQueryResult.Select(it => new IdTree.Entry(it.Id, it.ParentId, it.MaterializedPath!.Path)).ToArrayAsync(ct);
        return new IdTree(entries);
    }

    protected override async Task<HashSet<long>> GetSelectionIdsAsync(long? parentId, CancellationToken ct)
    {
        return await DataActionExecutor.Run(
            async (dc, ct) =>
            {
                var query = await GetHierarchyQueryAsync(dc, parentId, ct);

                return query is not null ? await query.Select(it => it.Id).ToHashSetAsync(ct) : [];
            },
            ct
        );
    }

    private async Task<List<PickerItem>> GetPickerItemsForSearchAsync(DataContext dc, int page, CancellationToken ct)
    {
        try
        {
            var action = new GetDeviceListModelsAction
            {
                DeviceId = ParentId ?? 0,
                ContractIds = AreContractsSet ? Contracts.GetIds().ToHashSet() : [],
                Page = page,
                PageSize = PageSize,
                NameSearchQuery = SearchText,
                DeviceClasses = DeviceClasses,
                IncludeParentHierarchy = true,
                HasUserSession = hasUserSession,
            };
            var deviceListDataModels = await action.Execute(dc, ct);

            // The page advances before the models are processed so the next load requests the
            // following page; a full page signals that more rows may exist.
            Page += 1;
            CanLoadMore = deviceListDataModels.Models.Count == PageSize;

            List<PickerItem> pickerItems = [];
            foreach (var model in deviceListDataModels.Models)
            {
                // Without a tree the range is default, which counts as 0, so every model is
                // skipped.
                var descendantRange = IdTree?.GetDescendantRange(model.Id) ?? default;

                // Don't include devices that don't have device classes.
                if (descendantRange.Count == 0)
                {
                    continue;
                }

                // Children may come back null from the list action, and the record conversion and
                // child counts expect a collection.
                model.Device.Children ??= [];
                var pickerItem = GetSystemPickerItem(descendantRange, model.Device.ToDeviceRecord(), true);

                pickerItems.Add(pickerItem);
                // In single-value mode an item with children gets an extra entry for its
                // sub-items, so it can be both picked and browsed.
                if (IsSingleValue && pickerItem.ChildrenCount > 0)
                {
                    pickerItems.Add(pickerItem.ItemForSubItems());
                }
            }
            return pickerItems;
        }
        finally
        {
            // The loading flag is cleared even when the action throws or is cancelled, so further
            // pages can still be requested.
            IsLoadingMore = false;
        }
    }

    private string ResolvePickerItemName(SystemPickerDeviceRecord device, SelectionSummary selection, int? childrenCount = null)
    {
        // Search passes a precomputed descendant count; browsing instead checks the loaded
        // children for a matching device class.
        bool deviceHasValidChild() => childrenCount is not null ? childrenCount > 0 : device.Children.Any(HasDeviceClass);

        // Labels are chosen in order: fully selected, then single-value (no counts), then parent
        // only, then partial with a count, e.g. 1 gives the singular entry word and 3 the plural.
        if (selection.IsSelected)
        {
            return deviceHasValidChild() ? device.ResolveName + " " + AppResources.AllEntriesBelowPlusThis : device.ResolveName;
        }

        if (IsSingleValue)
        {
            return device.ResolveName;
        }

        if (selection.IsParentOnlySelected)
        {
            return device.ResolveName + " " + AppResources.ZeroEntriesBelow;
        }

        if (selection.IsPartialSelected)
        {
            var entryStr = selection.SelectedDescendantCount == 1 ? AppResources.EntrySingular : AppResources.EntryPlural;
            // The partial label differs by whether this device itself is among the selected ids.
            return !SelectedIds.Contains(device.Id)
                ? device.ResolveName + " " + string.Format(AppResources.CountEntriesBelowExcludingThis, selection.SelectedDescendantCount, entryStr)
                : device.ResolveName + " " + string.Format(AppResources.CountEntriesBelowPlusThis, selection.SelectedDescendantCount, entryStr);
        }

        return device.ResolveName;
    }

    private bool HasDeviceClass(SystemPickerDeviceRecord device)
    {
        // A device qualifies only when it is valid, has a device class and that class is allowed
        // by DeviceClasses, empty meaning all classes.
        return IsValidItem(device) && device.DeviceClass is not null && (DeviceClasses.Count == 0 || DeviceClasses.Contains(device.DeviceClass.Value));
    }

    private async Task<Dictionary<long, DeviceClass>> GetDeviceTypeIdToDeviceClassMapAsync(DbContext dc, CancellationToken ct)
    {
        // The type-to-class map is cached per session, so types added or reclassified later are
        // not seen until the entry expires.
        return await SessionMemoryCache.Default.GetOrCreateAsync(
            CacheKey.For<DevicePickerListViewModel>(nameof(GetDeviceTypeIdToDeviceClassMapAsync)),
            entry =>
            {
                entry.WithProlongedExpiration();
                return dc.Set<DeviceType>().Where(deviceType => deviceType.DeviceClass != null).Select(deviceType => new { deviceType.Id, DeviceClass = deviceType.DeviceClass!.Value }).ToDictionaryAsync(deviceType => deviceType.Id, deviceType => deviceType.DeviceClass, ct);
            }
        );
    }
}
