/*
 * Builds the device list rows for a drawing, for the subtree under one parent device, or for an
 * explicit id list; when an export configuration is set, it builds exportable items instead.
 * Execute first resolves the candidate ids, then optionally computes filter segments and narrows
 * the ids to one segment. It then loads the devices ordered by DisplayName, falling back to Name,
 * using one query for small id lists or chunked sort-key loading with an in-memory sort for large
 * ones. On later pages, an ordered id list from page zero can be passed in
 * OrderedFilteredDeviceIds; the page is then sliced from that list and no resolving or filtering
 * is repeated.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions;

public sealed partial class GetDrawingDeviceListModelsAction : DeviceListAction, IDataAction<DeviceListDataModel>, IPageable
{
    private const string TypeName = nameof(GetDrawingDeviceListModelsAction);

    private readonly ILogger logger = Diagnostics.Logging.GetLogger<GetDrawingDeviceListModelsAction>();

    /// <summary>
    /// Holds only the id and the text to order by, so the large-list path can sort every candidate
    /// without loading full entities.
    /// </summary>
    private readonly record struct DeviceSortKey(long Id, string SortKey);

    public bool ShowCases { get; init; } = true;

    public bool ShowType { get; set; }

    public bool IsProductionUser { get; init; } = true;

    public DrawingModel? DrawingModel { get; init; }

    public long LocationId { get; init; }

    public int Page { get; init; }

    public int PageSize { get; init; }

    public bool CalculateSegments { get; init; }

    public Segment? Segment { get; init; }

    public IReadOnlyList<long>? OrderedFilteredDeviceIds { get; init; }

    public string? SearchQuery { get; init; }

    public ExportConfiguration? ExportConfig { get; init; }

    #region Initialize object

    public GetDrawingDeviceListModelsAction()
    {
    }

    #endregion

    #region Execute

    /// <summary>
    /// Executes GetDrawingDeviceListModels request.
    /// </summary>
    /// <param name="ct">The cancellation token.</param>
    /// <returns>Task for the asynchronous operation.</returns>
    public async Task<DeviceListDataModel> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc, nameof(dc));

        var totalWatchStartTimestamp = System.Diagnostics.Stopwatch.GetTimestamp();

        logger.LogInformation("Executing {TypeName} ...", TypeName);

        // The cast reaches IsPaged and Offset, which this class does not declare itself.
        var pageable = this as IPageable;
        // Page zero and unpaged requests always recompute the ordered list. The cached list is
        // used only on a later page of a paged request, and only when one was supplied.
        var useOrderedFilteredDeviceIds = pageable.IsPaged
            && pageable.Page > 0
            && OrderedFilteredDeviceIds is not null;
        string? parentName = null;
        Device? parent = null;

        // The parent name becomes each row's RootName. With no drawing and no explicit ids, a
        // production user needs an existing DeviceId, otherwise the result is empty. A
        // non-production user leaves parent null, and GetDeviceIdsAsync then lists devices without
        // a subtree restriction.
        if (DrawingModel != null)
        {
            parentName = DrawingModel.Name;
        }
        else if (!DeviceIds.Any() && IsProductionUser)
        {
            if (DeviceId == 0)
            {
                return DeviceListDataModel.Empty();
            }

            parent = await DeviceAction.GetDeviceAsync(dc, DeviceId, ct);

            if (parent is null)
            {
                return DeviceListDataModel.Empty();
            }

            parentName = parent.ResolveName;
        }

        List<long>? deviceIds = null;

        // On the cached-list path deviceIds stays null; every later use of it is reached only when
        // this flag is false.
        if (!useOrderedFilteredDeviceIds)
        {
            deviceIds = await GetDeviceIdsAsync(dc, parent, ct);

            if (!deviceIds.Any())
            {
                return DeviceListDataModel.Empty();
            }
        }

        DeviceListFilterSegmentsModel? segmentsModel = null;

        // Segments are computed only on page zero or unpaged requests, which can never take the
        // cached-list path, so deviceIds is non-null here.
        if (CalculateSegments && (!pageable.IsPaged || pageable.Page == 0))
        {
            segmentsModel = await GetSegmentsAsync(dc, deviceIds!, ct);
        }

        // The chosen segment replaces the candidate ids. An empty result here reports
        // hasTotalDevices, unlike the earlier empty returns.
        if (!useOrderedFilteredDeviceIds && Segment is not null)
        {
            // Use GetDeviceListFilterSegmentDevicesAction
            var segmentDevicesAction = new GetDeviceListFilterSegmentDevicesAction
            {
                HasUserSession = HasUserSession,
                UserId = UserId,
                DeviceIds = [.. deviceIds!],
                WorkActivity = WorkActivity,
                Segment = Segment
            };

            deviceIds = await segmentDevicesAction.Execute(dc, ct);

            if (deviceIds.Count == 0)
            {
                logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName,
                    Utilities.StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));

                return DeviceListDataModel.Empty(hasTotalDevices: true);
            }
        }

        string? locationMaterializedPath = null;

        // For a single location, get its materialized path.
        if (!useOrderedFilteredDeviceIds && LocationId != 0)
        {
            // Yields null for an unknown location; ApplyFilterPredicates ignores a blank path, so
            // no location filter is applied then.
            locationMaterializedPath = await GetLocationMaterializedPathAsync(dc, ct);
        }

        // The device Type is loaded when it is shown in the details column or when exporting.
        var includeType = ShowType || ExportConfig is not null;
        List<long>? filteredDeviceIds = null;
        bool? canLoadMore = null;
        List<Device> devices;

        if (useOrderedFilteredDeviceIds)
        {
            var pagedIds = OrderedFilteredDeviceIds!
                .Skip(pageable.Offset)
                .Take(pageable.PageSize)
                .ToList();

            // For example, with 45 cached ids, Offset 40 and PageSize 20, only 5 ids are taken and
            // 45 < 45 is false, so no more pages remain.
            canLoadMore = pageable.Offset + pagedIds.Count < OrderedFilteredDeviceIds!.Count;
            devices = await LoadDevicesInChunksAsync(dc, pagedIds, includeType, ct);
            // Chunked loads come back in database order, so this restores the order of the id
            // list; ids with no matching device simply drop out.
            SortDevicesByIdOrder(devices, pagedIds);
        }
        else if (deviceIds!.Count <= AppConstants.SqliteInChunkSize)
        {
            // Small lists fit one IN clause, so filtering, ordering and paging all run in the
            // database.
            var query = GetDevicesQuery(dc, deviceIds!, locationMaterializedPath, includeType);

            if (!pageable.IsPaged || pageable.Page == 0)
            {
                // The full ordered id list is captured before paging so page zero can return it
                // for later cached-list requests.
                filteredDeviceIds = await query.Select(it => it!.Id).ToListAsync(ct);
            }

            if (pageable.IsPaged)
            {
                query = query.Skip(pageable.Offset).Take(pageable.PageSize);
            }

            devices = await query.ToListAsync(ct);
        }
        else
        {
            // Large lists load only id and sort key per chunk, with filters applied. They are then
            // sorted in memory without case, and the entities are fetched only for the page.
            var sortKeys = await LoadDeviceSortKeysInChunksAsync(dc, deviceIds!, locationMaterializedPath, ct);
            sortKeys.Sort((a, b) => string.Compare(a.SortKey, b.SortKey, StringComparison.OrdinalIgnoreCase));
            filteredDeviceIds = [.. sortKeys.Select(it => it.Id)];
            var pagedIds = pageable.IsPaged
                ? filteredDeviceIds.Skip(pageable.Offset).Take(pageable.PageSize).ToList()
                : filteredDeviceIds;
            devices = await LoadDevicesInChunksAsync(dc, pagedIds, includeType, ct);
            SortDevicesByIdOrder(devices, pagedIds);
        }

        // Left empty when cases are hidden, so every lookup falls back to zero open cases.
        var deviceOpenCaseCounts = new Dictionary<long, int>();

        if (ShowCases)
        {
            deviceOpenCaseCounts = await DeviceAction.ResolveOpenProblemCasesCountAsync(dc, devices.GetIds(), ct);
        }

        if (ExportConfig is not null)
        {
            var rootSystemNames = await GetDevicesRootSystemsAsync(dc, devices, ct);

            var exportableModels = new List<DeviceExportableItemModel>(devices.Count);

            foreach (var device in devices)
            {
                // The first 17 characters of the device's path are its key into the root-system
                // names; an unmatched key yields an empty name.
                var rootSystemPath = device.MaterializedPath.Path.Substring(0, 17);
                var rootSystemName = rootSystemNames.GetOrDefault(rootSystemPath, string.Empty);
                exportableModels.Add(new DeviceExportableItemModel(device, rootSystemName));
            }

            logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName,
                Utilities.StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));

            // Exports carry no list rows, only exportable items ordered by ResolveName plus the
            // filtered ids, which are null on the cached-list path.
            return new DeviceListDataModel
            {
                DeviceIds = filteredDeviceIds,
                HasTotalDevices = true,
                Models = [],
                ExportableModels = [.. exportableModels.OrderBy(it => it.ResolveName)]
            };
        }

        var stepWatchStartTimestamp = System.Diagnostics.Stopwatch.GetTimestamp();

        var deviceColorDescriptionMap = await GetColorsAndDescriptionsAsync(dc, devices, true, true, ct);

        logger.LogInformation("{TypeName} deviceColorDescriptionMap created. Elapsed: {Elapsed}", TypeName,
            Utilities.StopwatchUtils.GetElapsedTime(stepWatchStartTimestamp));

        var models = new List<DeviceListModel>(devices.Count);

        foreach (var device in devices)
        {
            // A device missing from the map gets int.MaxValue as its color and the not-available
            // text as its description.
            var (StatusColor, Description) = deviceColorDescriptionMap
                .GetOrDefault(device.Id, (int.MaxValue, AppResources.NSlashA));

            models.Add(new DeviceListModel(device)
            {
                StatusColor = StatusColor,
                Details = ShowType ? (device.Type?.Name ?? AppResources.NSlashA) : Description,
                HasOpenCases = ShowCases && deviceOpenCaseCounts.GetOrDefault(device.Id, 0) > 0,
                RootName = parentName ?? AppResources.AllSystemsInternal
            });
        }

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName,
            Utilities.StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));

        return new DeviceListDataModel
        {
            DeviceIds = (!pageable.IsPaged || pageable.Page == 0) ? filteredDeviceIds : null,
            HasTotalDevices = true,
            CanLoadMore = canLoadMore,
            Models = models,
            SegmentsModel = segmentsModel
        };
    }

    /// <summary>
    /// Base entity query without change tracking, loading State and the location's path. Exports
    /// also load Parent and the asset model's manufacturer, and CSV exports with
    /// IncludeCustomFields also apply GetCustomFieldValues.
    /// </summary>
    private IQueryable<Device> BuildDeviceEntityQuery(
        DbContext dc,
        bool includeType)
    {
        var queryByIds = dc.Set<Device>()
            .Include(it => it.State)
            .Include(it => it.Location).ThenInclude(it => it!.MaterializedPath)
            .AsNoTracking();

        if (includeType)
        {
            queryByIds = queryByIds.Include(it => it.Type);
        }

        if (ExportConfig is not null)
        {
            queryByIds = queryByIds
                .Include(it => it.Parent)
                .Include(it => it.Asset!.Model!.Manufacturer);

            if (ExportConfig is CsvExportConfiguration csvConfig && csvConfig.IncludeCustomFields)
            {
                queryByIds = queryByIds.GetCustomFieldValues();
            }
        }

        return queryByIds;
    }

    /// <summary>
    /// The search keeps devices whose Name or DisplayName contains the query through LIKE; the
    /// location filter keeps devices whose location path starts with the given path.
    /// </summary>
    private IQueryable<Device> ApplyFilterPredicates(IQueryable<Device> query, string? locationMaterializedPath)
    {
        if (!string.IsNullOrWhiteSpace(SearchQuery))
        {
            query = query.Where(it =>
                EF.Functions.Like(it.Name, $"%{SearchQuery}%") ||
                EF.Functions.Like(it.DisplayName, $"%{SearchQuery}%"));
        }

        if (!string.IsNullOrWhiteSpace(locationMaterializedPath))
        {
            query = query.Where(it => it.Location!.MaterializedPath!.Path.StartsWith(locationMaterializedPath));
        }

        return query;
    }

    /// <summary>
    /// One query for an id list that fits a single IN clause: the filtered devices, ordered in the
    /// database by the key the chunked path sorts on in memory.
    /// </summary>
    private IQueryable<Device> GetDevicesQuery(DbContext dc, List<long> deviceIds, string? locationMaterializedPath, bool includeType)
        => ApplyFilterPredicates(BuildDeviceEntityQuery(dc, includeType).Where(it => deviceIds.Contains(it.Id)), locationMaterializedPath)
            .OrderBy(it => it.DisplayName ?? it.Name);

    /// <summary>
    /// Ids are de-duplicated across chunks through seen.Add. For example, with ids [1, 2, 1] and a
    /// chunk size of 2, the second chunk [1] filters to empty and is skipped without a query.
    /// </summary>
    private async Task<List<DeviceSortKey>> LoadDeviceSortKeysInChunksAsync(
        DbContext dc,
        List<long> deviceIds,
        string? locationMaterializedPath,
        CancellationToken ct)
    {
        var results = new List<DeviceSortKey>(deviceIds.Count);
        var seen = new HashSet<long>(deviceIds.Count);

        foreach (var chunk in deviceIds.Chunk(AppConstants.SqliteInChunkSize))
        {
            ct.ThrowIfCancellationRequested();

            var chunkSet = chunk.Where(seen.Add).ToHashSet();

            if (chunkSet.Count == 0)
            {
                continue;
            }

            var chunkQuery = ApplyFilterPredicates(
                dc.Set<Device>().AsNoTracking().Where(it => chunkSet.Contains(it.Id)),
                locationMaterializedPath);

            results.AddRange((await chunkQuery
                .Select(it => new DeviceSortKey(it.Id, it.DisplayName ?? it.Name))
                .ToListAsync(ct)));
        }

        return results;
    }

    /// <summary>
    /// Loads entities chunk by chunk so each IN clause stays within AppConstants.SqliteInChunkSize;
    /// the results come back in database order, not input order.
    /// </summary>
    private async Task<List<Device>> LoadDevicesInChunksAsync(
        DbContext dc,
        List<long> deviceIds,
        bool includeType,
        CancellationToken ct)
    {
        if (deviceIds.Count == 0)
        {
            return [];
        }

        var results = new List<Device>(deviceIds.Count);

        foreach (var chunk in deviceIds.Chunk(AppConstants.SqliteInChunkSize))
        {
            ct.ThrowIfCancellationRequested();

            var chunkSet = chunk.ToHashSet();

            var chunkQuery = BuildDeviceEntityQuery(dc, includeType)
                .Where(it => chunkSet.Contains(it.Id));

            results.AddRange(await chunkQuery.ToListAsync(ct));
        }

        return results;
    }

    /// <summary>
    /// Every device's id must appear in orderedIds, or the index lookup throws; the devices here
    /// are always loaded from that same list. For a repeated id, its last position wins.
    /// </summary>
    private static void SortDevicesByIdOrder(List<Device> devices, IReadOnlyList<long> orderedIds)
    {
        var orderIndex = new Dictionary<long, int>(orderedIds.Count);

        for (var i = 0; i < orderedIds.Count; i++)
        {
            orderIndex[orderedIds[i]] = i;
        }

        devices.Sort((a, b) => orderIndex[a.Id].CompareTo(orderIndex[b.Id]));
    }

    /// <summary>
    /// Explicit DeviceIds take precedence, then the drawing's devices, then a database query.
    /// </summary>
    private async Task<List<long>> GetDeviceIdsAsync(DbContext dc, Device? parent, CancellationToken ct)
    {
        if (DeviceIds.Any())
        {
            return DeviceIds;
        }

        if (DrawingModel is not null)
        {
            return [.. DrawingModel.Devices.Select(it => it.Id)];
        }

        if (parent is null && IsProductionUser)
        {
            // For production users, Execute has already returned early whenever no parent was
            // found.
            throw new ArgumentNullException(nameof(parent));
        }

        // The inner join drops devices whose TypeId matches no type. Disabled devices, devices
        // without a state and LinkPoint-class devices are excluded. Production users get the
        // parent's path-prefix subtree without the parent itself; other users get all devices
        // matching these rules.
        return await dc.Set<Device>().Join(
            dc.Set<DeviceType>(), device => device.TypeId, deviceType => deviceType.Id,
            (device, deviceType) => new { Device = device, deviceType.DeviceClass })
            .Where(it =>
                (!IsProductionUser || it.Device.Id != parent!.Id) &&
                !it.Device.Disabled &&
                it.Device.StateId.HasValue &&
                it.DeviceClass != DeviceClass.LinkPoint &&
                (!IsProductionUser || it.Device.MaterializedPath!.Path.StartsWith(parent!.MaterializedPath!.Path)))
            .Select(it => it.Device.Id)
            .ToListAsync(ct);
    }

    /// <summary>
    /// Forwards the session, user and work activity so that segments are computed for the same
    /// context as the list.
    /// </summary>
    private Task<DeviceListFilterSegmentsModel> GetSegmentsAsync(DataContext dc, IEnumerable<long> deviceIds, CancellationToken ct)
    {
        var action = new GetDeviceListFilterSegmentsAction
        {
            HasUserSession = HasUserSession,
            UserId = UserId,
            DeviceIds = [.. deviceIds],
            WorkActivity = WorkActivity
        };

        return action.Execute(dc, ct);
    }

    private Task<string?> GetLocationMaterializedPathAsync(DbContext dc, CancellationToken ct)
    {
        return dc.Set<Location>()
            .Where(it => it.Id == LocationId).Select(it => it.MaterializedPath!.Path)
            .FirstOrDefaultAsync(ct);
    }

    /// <summary>
    /// Keys each root system's name by its path, using "DisplayName (Name)" when a display name
    /// exists and Name otherwise.
    /// </summary>
    private static async Task<IDictionary<string, string>> GetDevicesRootSystemsAsync(DbContext dc, IEnumerable<Device> devices, CancellationToken ct)
    {
        var rootSystemMaterializedPaths = devices.Select(it => it.MaterializedPath!.Path.Substring(
            0, 17)).ToHashSet();

        var rootSystems = await dc.Set<Device>()
            .Where(it => rootSystemMaterializedPaths.Contains(it.MaterializedPath!.Path))
            .Select(it => new
            {
                it.MaterializedPath!.Path,
                it.DisplayName,
                it.Name
            })
            .AsNoTracking()
            .ToListAsync(ct);

        return rootSystems
            .ToDictionary(it => it.Path, it => string.IsNullOrWhiteSpace(it.DisplayName) ? it.Name : $"{it.DisplayName} ({it.Name})");
    }

    #endregion
}
