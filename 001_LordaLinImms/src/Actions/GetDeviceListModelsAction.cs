/*
 * Builds the device list a screen or export needs: one query with the fixed and filter conditions,
 * an optional page of it, the full rows for that page, and each device's root system name. Execute
 * drives every step. It first loads the parent device and the location subtree ids, because the
 * query built in GenerateDeviceQueryForCountAsync reads both, through the parent argument and the
 * locationHierarchyIds field. With an export configuration it returns exportable items and stops.
 * Otherwise it adds status colors and details and, for an unpaged call or the first page, a
 * summary comparing matches against the total count. Elapsed time is logged after each step.
 */
using System.Diagnostics;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Diagnostics;

namespace LordaLin.Imms.Actions;

public class GetDeviceListModelsAction : DeviceListAction, IDataAction<DeviceListDataModel>, IPageable
{
    private const string TypeName = nameof(GetDeviceListModelsAction);
    private readonly ILogger logger = Logging.GetLogger<GetDeviceListModelsAction>();

    /// <summary>
    /// Largest number of ids that ResolveDevicesAsync binds into one Contains query; larger id sets
    /// are split into chunks of this size.
    /// </summary>
    private const int MaxSqliteParametersPerCommand = 900;

    public int Page { get; init; }

    public int PageSize { get; init; }

    public HashSet<long> ProductionCellTaskTemplateIds { get; init; } = [];

    public HashSet<long> ContractIds { get; init; } = [];

    public HashSet<long> LocationIds { get; init; } = [];

    public HashSet<long> StateIds { get; init; } = [];

    public HashSet<long> TypeIds { get; init; } = [];

    public HashSet<long> SystemIds { get; init; } = [];

    public HashSet<DeviceClass> DeviceClasses { get; init; } = [];

    public bool IncludeParentHierarchy { get; init; }

    public string? NameSearchQuery { get; init; }

    public string? TypeSearchQuery { get; init; }
    
    public string? StatusSearchQuery { get; init; }
    
    public string? TopSystemSearchQuery { get; init; }

    /// <summary>
    /// Set by Execute before the query is built and read by the LocationIds filter, so one instance
    /// keeps state between the two and reflects only its last Execute call.
    /// </summary>
    private HashSet<long> locationHierarchyIds = [];
    
    public ExportConfiguration? ExportConfig { get; init; }

    /// <summary>
    /// Rejects a null context and an already cancelled token before any work is done; the order of
    /// the later steps matters because the query captures parent and locationHierarchyIds.
    /// </summary>
    public async Task<DeviceListDataModel> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ct.ThrowIfCancellationRequested();
        
        long totalWatchStartTimestamp = Stopwatch.GetTimestamp();
        logger.LogInformation("Executing {TypeName} ...", TypeName);
        
        Device? parent = null;
        // A DeviceId of zero means no parent, so every enabled device with a state is a candidate;
        // a non-zero id restricts the list to that device's descendants.
        if (DeviceId != 0)
        {
            parent = await GetDeviceAsync(dc, DeviceId, ct);
            if (parent is null)
            {
                // An unknown parent gives an empty result with empty id, model and exportable
                // lists and no summary.
                return new DeviceListDataModel { DeviceIds = [], Models = [], ExportableModels = [] };
            }
        }
        
        long stepWatchStartTimestamp = Stopwatch.GetTimestamp();
        logger.LogInformation("{TypeName} device ids resolved. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(stepWatchStartTimestamp));
        stepWatchStartTimestamp = Stopwatch.GetTimestamp();

        // Runs only when locations are selected; otherwise locationHierarchyIds stays empty and
        // the location filter is not applied.
        if (LocationIds.Any())
        {
            locationHierarchyIds = await GetLocationIdsAsync(dc, ct);
            
            logger.LogInformation("{TypeName} location ids resolved. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(stepWatchStartTimestamp));
            stepWatchStartTimestamp = Stopwatch.GetTimestamp();   
        }
        
        IQueryable<Device> baseQuery = await GenerateDeviceQueryForCountAsync(dc, parent, false, ct);

        IPageable pageable = this;

        HashSet<long>? allDeviceIds = null;
        // The full id set is loaded only when unpaged or on page 0, so on later pages DeviceIds in
        // the result is null and no summary is built.
        if (!pageable.IsPaged || pageable.Page == 0)
        {
            allDeviceIds = await baseQuery.Select(it => it.Id).ToHashSetAsync(ct);
            logger.LogInformation("{TypeName} {Count} device ids resolved. Elapsed: {Elapsed}", TypeName, allDeviceIds.Count, StopwatchUtils.GetElapsedTime(stepWatchStartTimestamp));
            stepWatchStartTimestamp = Stopwatch.GetTimestamp();
        }

        // Sorts by DisplayName, falling back to Name, then by Id, so Skip and Take give stable
        // pages even when names repeat.
        IQueryable<Device> pagedQuery = baseQuery
            .OrderBy(it => it.DisplayName ?? it.Name)
            .ThenBy(it => it.Id);
        if (pageable.IsPaged)
        {
            pagedQuery = pagedQuery
                .Skip(pageable.Offset)
                .Take(pageable.PageSize);
        }

        // Only the page's ids are read here; ResolveDevicesAsync then loads the full rows with
        // their related data.
        HashSet<long> pagedDeviceIds = await pagedQuery.Select(it => it.Id).ToHashSetAsync(ct);
        Device[] devices = await ResolveDevicesAsync(dc, pagedDeviceIds, ct);
        logger.LogInformation("{TypeName} {Count} devices loaded. Elapsed: {Elapsed}", TypeName, devices.Length, StopwatchUtils.GetElapsedTime(stepWatchStartTimestamp));
        stepWatchStartTimestamp = Stopwatch.GetTimestamp();

        // Keys are the first 17 characters of each device's materialized path, matched below
        // against the same prefix of every device.
        Dictionary<string, string> rootSystemMap = await GetDevicesRootSystemsAsync(dc, devices, ct);
        
        // The export branch skips colors, descriptions and the summary, returning an empty Models
        // list and exportable items sorted by ResolveName.
        if (ExportConfig is not null)
        {
            List<DeviceExportableItemModel> exportableModels = new(devices.Length);
            foreach (Device device in devices)
            {
                // A root system missing from the map gives an empty name instead of failing.
                string rootSystemPath = device.MaterializedPath.Path[..17];
                string rootSystemName = rootSystemMap.GetOrDefault(rootSystemPath, string.Empty);
                exportableModels.Add(new DeviceExportableItemModel(device, rootSystemName));
            }

            logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));
            return new DeviceListDataModel
            {
                DeviceIds = allDeviceIds,
                Models = [],
                ExportableModels = exportableModels.OrderBy(it => it.ResolveName).ToList()
            };
        }

        // The two boolean arguments are passed exactly as written; a device missing from the
        // returned map gets int.MaxValue as its color and the N/A text as its details.
        IDictionary<long, (int Color, string Description)> deviceColorsAndDescriptions = await GetColorsAndDescriptionsAsync(dc, devices, false, true, ct);
        logger.LogInformation("{TypeName} device color description map resolved. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(stepWatchStartTimestamp));
        stepWatchStartTimestamp = Stopwatch.GetTimestamp();

        List<DeviceListModel> models = new(devices.Length);
        foreach (Device device in devices)
        {
            (int color, string description) = deviceColorsAndDescriptions.GetOrDefault(device.Id, (int.MaxValue, AppResources.NSlashA));
            // When a device's whole path equals this prefix, the device is its own root, so its
            // TopSystemName is left empty.
            string currentRootSystemPath = device.MaterializedPath.Path[..17];
            string currentRootSystemName = rootSystemMap.GetOrDefault(currentRootSystemPath, string.Empty);
            
            models.Add(new DeviceListModel(device)
            {
                Details = description,
                StatusColor = color,
                TopSystemName = device.MaterializedPath.Path == currentRootSystemPath ? string.Empty : currentRootSystemName
            });
        }

        DeviceListDataModel dataModel = new() 
        {
            DeviceIds = allDeviceIds,
            Models = models
        };

        if (!pageable.IsPaged || pageable.Page == 0)
        {
            // allDeviceIds is non-null here because this branch matches the one that loaded it
            // above.
            dataModel.SummaryBarModel = await ResolveSummaryAsync(dc, parent, allDeviceIds!.Count, ct);
            logger.LogInformation("{TypeName} total device count resolved. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(stepWatchStartTimestamp));
        }
        
        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));
        
        return dataModel;
    }

    /// <summary>
    /// Up to the limit, one query loads the devices with type, state, location path, parent and
    /// asset model manufacturer and sorts them in the database; larger sets go to the chunked
    /// loader.
    /// </summary>
    private async Task<Device[]> ResolveDevicesAsync(DbContext dc, ISet<long> deviceIds, CancellationToken ct)
    {
        if (deviceIds.Count <= MaxSqliteParametersPerCommand)
        {
            IQueryable<Device> directQuery = dc.Set<Device>()
                .AsNoTracking()
                .Include(it => it.Type)
                .Include(it => it.State)
                .Include(it => it.Location)
                .ThenInclude(it => it!.MaterializedPath)
                .Include(it => it.Parent)
                .Include(it => it.Asset!.Model!.Manufacturer)
                .Where(it => deviceIds.Contains(it.Id))
                .OrderBy(it => it.DisplayName ?? it.Name)
                .ThenBy(it => it.Id);

            // Custom field values are added only for a CSV export that asks for them, both here
            // and in the chunked path.
            if (ExportConfig is CsvExportConfiguration { IncludeCustomFields: true })
            {
                directQuery = directQuery.GetCustomFieldValues();
            }

            return await directQuery.ToArrayAsync(ct);
        }

        return await ResolveExportDevicesInChunksAsync(dc, deviceIds, ct);
    }

    /// <summary>
    /// Runs one query per chunk so no Contains list exceeds the limit, then sorts all rows in
    /// memory because per-chunk database ordering would not give a global order.
    /// </summary>
    private async Task<Device[]> ResolveExportDevicesInChunksAsync(DbContext dc, ISet<long> deviceIds, CancellationToken ct)
    {
        List<Device> devices = new(deviceIds.Count);

        foreach (IReadOnlyList<long> chunk in ChunkDeviceIds(deviceIds, MaxSqliteParametersPerCommand))
        {
            // Checked between chunks so a cancelled request stops before the next round trip.
            ct.ThrowIfCancellationRequested();

            IQueryable<Device> chunkQuery = dc.Set<Device>()
                .AsNoTracking()
                .Include(it => it.Type)
                .Include(it => it.State)
                .Include(it => it.Location)
                .ThenInclude(it => it!.MaterializedPath)
                .Include(it => it.Parent)
                .Include(it => it.Asset!.Model!.Manufacturer)
                .Where(it => chunk.Contains(it.Id));

            if (ExportConfig is CsvExportConfiguration { IncludeCustomFields: true })
            {
                chunkQuery = chunkQuery.GetCustomFieldValues();
            }

            devices.AddRange(await chunkQuery.ToListAsync(ct));
        }

        // CompareDeviceSortOrder orders by DisplayName, then Name, then empty string, ignoring
        // case, and has no Id tie-break, unlike the single-query path.
        devices.Sort(CompareDeviceSortOrder);
        return [.. devices];
    }

    private static int CompareDeviceSortOrder(Device left, Device right)
    {
        string leftKey = left.DisplayName ?? left.Name ?? string.Empty;
        string rightKey = right.DisplayName ?? right.Name ?? string.Empty;
        return StringComparer.OrdinalIgnoreCase.Compare(leftKey, rightKey);
    }

    /// <summary>
    /// Splits the set into lists of at most chunkSize ids in the set's enumeration order; for
    /// example 2000 ids with a size of 900 give chunks of 900, 900 and 200.
    /// </summary>
    private static IEnumerable<IReadOnlyList<long>> ChunkDeviceIds(ISet<long> deviceIds, int chunkSize)
    {
        // A size below 1 throws on the first enumeration, not at the call, because this is an
        // iterator method.
        ArgumentOutOfRangeException.ThrowIfLessThan(chunkSize, 1);

        List<long> chunk = new(chunkSize);
        foreach (long id in deviceIds)
        {
            chunk.Add(id);
            if (chunk.Count < chunkSize)
            {
                continue;
            }

            yield return chunk;
            // A new list is started after each yield so chunks already handed out are never
            // changed by later additions.
            chunk = new List<long>(chunkSize);
        }

        // Emits the final partial chunk; an empty set yields no chunks.
        if (chunk.Count > 0)
        {
            yield return chunk;
        }
    }

    /// <summary>
    /// The total uses only the fixed conditions: enabled, with a state, under the parent and of the
    /// selected device classes. For example a total of 120 with 45 matches reports 75 hidden by
    /// filters.
    /// </summary>
    private async Task<EntityListSummaryBarModel> ResolveSummaryAsync(DbContext dc, Device? parent, int matchingItemsCount, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        var musterCertificatesCount = await (await GenerateDeviceQueryForCountAsync(dc, parent, forTotalCount: true, ct)).CountAsync(ct);
        
        return new EntityListSummaryBarModel
        {
            EntityNamePlural = AppResources.Devices,
            ShownItemsCount = matchingItemsCount,
            HiddenByFiltersItemsCount = musterCertificatesCount - matchingItemsCount,
            HideOpenCountInfo = true
        };
    }

    /// <summary>
    /// With forTotalCount set, the query stops after the fixed conditions; otherwise the user
    /// filters and then the system-path match are added.
    /// </summary>
    private async Task<IQueryable<Device>> GenerateDeviceQueryForCountAsync(DbContext dc, Device? parent, bool forTotalCount, CancellationToken ct)
    {
        // The parent's own row is excluded by Id, so only true descendants whose path starts with
        // the parent's path remain.
        IQueryable<Device> query = dc.Set<Device>()
            .AsNoTracking()
            .Where(it => !it.Disabled && it.StateId != null && (parent == null || (parent.Id != it.Id && it.MaterializedPath.Path.StartsWith(parent.MaterializedPath.Path))));

        if (DeviceClasses.Count > 0)
        {
            // Devices whose type has no device class are dropped whenever any class is selected.
            query = query.Where(it => it.Type.DeviceClass != null && DeviceClasses.Contains(it.Type.DeviceClass.Value));
        }

        if (forTotalCount)
        {
            return query;
        }

        query = await AddFilterQueryPredicatesAsync(dc, query, ct);
        
        query = await AddMatchingQueryPredicatesAsync(dc, query, ct);

        return query;
    }

    /// <summary>
    /// Each non-empty filter adds one Where, so all active filters must hold together, while values
    /// within a single filter may match any of them.
    /// </summary>
    private async Task<IQueryable<Device>> AddFilterQueryPredicatesAsync(DbContext dc, IQueryable<Device> query, CancellationToken ct)
    {
        if (DeviceIds.Count > 0)
        {
            query = query.Where(it => DeviceIds.Contains(it.Id));
        }

        if (ProductionCellTaskTemplateIds.Count > 0)
        {
            // As the production cell's task and asset lists: devices with an open, in-progress or paused task of the cell's templates.
            query = query.Where(it => it.DeviceTasks.Any(t => t.TaskTemplateId.HasValue && ProductionCellTaskTemplateIds.Contains(t.TaskTemplateId.Value) &&
                                                              (t.Status == TaskStatus.Open || t.Status == TaskStatus.InProgress || t.Status == TaskStatus.Paused)));
        }

        if (ContractIds.Count > 0)
        {
            query = query.Where(it => it.Contracts.Any(c => ContractIds.Contains(c.ContractId)));
        }

        if (StateIds.Count > 0)
        {
            query = query.Where(it => it.StateId.HasValue && StateIds.Contains(it.StateId.Value));
        }

        if (TypeIds.Count > 0)
        {
            query = query.Where(it => it.TypeId.HasValue && TypeIds.Contains(it.TypeId.Value));
        }

        if (LocationIds.Count > 0)
        {
            // The selected locations with every location beneath them (resolved in Execute).
            query = query.Where(it => it.LocationId.HasValue && locationHierarchyIds.Contains(it.LocationId.Value));
        }

        if (SystemIds.Count > 0)
        {
            // A selected system keeps itself and every device beneath it.
            HashSet<string> systemPaths = await dc.Set<Device>()
                .AsNoTracking()
                .Where(it => SystemIds.Contains(it.Id) && it.MaterializedPath.Path != null)
                .Select(it => it.MaterializedPath.Path)
                .ToHashSetAsync(ct);
            // Prefix matching on the materialized path keeps the selected system and its whole
            // subtree.
            query = query.Where(it => systemPaths.Any(k => it.MaterializedPath.Path.StartsWith(k)));
        }

        if (!string.IsNullOrWhiteSpace(NameSearchQuery))
        {
            // Wraps the text in % wildcards, so the search matches anywhere in Name or
            // DisplayName.
            query = query.Where(it => EF.Functions.Like(it.Name, string.Format("%{0}%", NameSearchQuery)) || EF.Functions.Like(it.DisplayName!, string.Format("%{0}%", NameSearchQuery)));
        }

        if (!string.IsNullOrWhiteSpace(TypeSearchQuery))
        {
            query = query.Where(it => EF.Functions.Like(it.Type.Name, string.Format("%{0}%", TypeSearchQuery)));
        }
        
        if (!string.IsNullOrWhiteSpace(StatusSearchQuery))
        {
            query = query.Where(it => EF.Functions.Like(it.State.Name, string.Format("%{0}%", StatusSearchQuery)));
        }
        
        if (!string.IsNullOrWhiteSpace(TopSystemSearchQuery))
        {
            // Looks up enabled System-class devices with no parent whose name or display name
            // contains the text, then keeps the devices under any of their paths.
            HashSet<string> topSystemMaterializedPaths = await dc.Set<Device>()
                .AsNoTracking()
                .Join(dc.Set<DeviceType>().Where(deviceType => deviceType.DeviceClass == DeviceClass.System),
                    device => device.TypeId,
                    deviceType => deviceType.Id,
                    (device, _) => device)
                .Where(it => !it.Disabled && it.MaterializedPath.Path != null && it.ParentId == null &&
                             (EF.Functions.Like(it.Name, string.Format("%{0}%", TopSystemSearchQuery)) || EF.Functions.Like(it.DisplayName, string.Format("%{0}%", TopSystemSearchQuery))))
                .Select(it => it.MaterializedPath.Path)
                .ToHashSetAsync(ct);

            if (topSystemMaterializedPaths.Count == 0)
            {
                // No matching top system means no device can match, so the query is made to return
                // nothing.
                query = query.Where(_ => false);
            }
            else
            {
                query = query.Where(it => topSystemMaterializedPaths.Any(k => it.MaterializedPath.Path.StartsWith(k)));
            }
        }
        
        return query;
    }

    /// <summary>
    /// Keeps only devices whose path starts with the path of an enabled System-class device that
    /// has a parent; without any such system the result is empty.
    /// </summary>
    private async Task<IQueryable<Device>> AddMatchingQueryPredicatesAsync(DbContext dc, IQueryable<Device> query, CancellationToken ct)
    {
        HashSet<string> systemPaths = await dc.Set<Device>()
            .AsNoTracking()
            .Join(dc.Set<DeviceType>().Where(deviceType => deviceType.DeviceClass == DeviceClass.System),
                device => device.TypeId,
                deviceType => deviceType.Id,
                (device, _) => device)
            .Where(it => !it.Disabled && it.MaterializedPath.Path != null && it.ParentId != null)
            .Select(it => it.MaterializedPath.Path)
            .ToHashSetAsync(ct);

        if (systemPaths.Count == 0)
        {
            return query.Where(_ => false);
        }
        
        return query.Where(it => systemPaths.Any(k => it.MaterializedPath.Path.StartsWith(k)));
    }

    /// <summary>
    /// Expands the selected locations to their subtrees: a location is kept when its path starts
    /// with any selected location's path, so the selected locations are included.
    /// </summary>
    private async Task<HashSet<long>> GetLocationIdsAsync(DbContext dc, CancellationToken ct)
    {
        // This query stays unexecuted and is used as a subquery inside the next one, so both run
        // as a single database round trip.
        IQueryable<string> locationPathListQuery = dc.Set<Location>()
            .Where(it => it.MaterializedPath != null && LocationIds.Contains(it.Id))
            .Select(it => it.MaterializedPath!.Path);

        return await dc.Set<Location>()
            .Where(it => it.MaterializedPath != null && locationPathListQuery.Any(p => it.MaterializedPath!.Path.StartsWith(p)))
            .Select(it => it.Id)
            .ToHashSetAsync(ct);
    }

    /// <summary>
    /// Maps each distinct 17-character path prefix of the given devices to the DisplayName or Name
    /// of the device whose full path equals that prefix.
    /// </summary>
    private static async Task<Dictionary<string, string>> GetDevicesRootSystemsAsync(DataContext dc, ICollection<Device> devices, CancellationToken ct)
    {
        // Skips the database call when there are no devices.
        if (devices.Count == 0)
        {
            return [];
        }
        
        HashSet<string> rootSystemMaterializedPaths = devices.Select(it => it.MaterializedPath.Path[..17]).ToHashSet();

        // Prefixes with no device of exactly that path are absent from the map, and callers fall
        // back to an empty name.
        Dictionary<string, string> rootSystemMap = await dc.Set<Device>()
            .AsNoTracking()
            .Where(it => rootSystemMaterializedPaths.Contains(it.MaterializedPath!.Path))
            .Select(it => new {
                Path = it.MaterializedPath!.Path,
                Name = it.DisplayName ?? it.Name
            })
            .ToDictionaryAsync(it => it.Path, it => it.Name, ct);

        return rootSystemMap;
    }
}
