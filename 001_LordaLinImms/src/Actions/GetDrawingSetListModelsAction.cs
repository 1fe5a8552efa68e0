/*
 * Builds the sorted list of drawing sets shown for a system, with each set's drawings and
 * contracts attached. Execute picks one of three drawing-set queries by UserDataLoaderType, then
 * loads drawings and contracts for all found set ids in two batched queries keyed by drawing set
 * id. Only drawings the drawing manager reports as existing are kept, and each set is wrapped in a
 * DrawingSetListModel together with the promoted drawing ids. Contract and production-cell loading
 * restrict sets to the device subtree under SystemId and share ResolveDrawingSetsAsync for the
 * joins, while sustainment loading takes every set whose root device is synchronized. The init
 * properties are read inside Execute, so they must be set before it runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Models.QueryModels;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Utilities.DataLoader;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions;

/// <summary>
/// Both the per-set drawing lists and the production-cell emptiness check ask drawingManager
/// whether a drawing exists, by its SyncId.
/// </summary>
public sealed class GetDrawingSetListModelsAction(
    IDrawingManager drawingManager) : IDataAction<ICollection<DrawingSetListModel>>
{
    private readonly ILogger logger = Logging.GetLogger<GetDrawingSetListModelsAction>();
    /// <summary>
    /// Failing here surfaces a missing manager at construction rather than at the first Exists call
    /// deep inside a query.
    /// </summary>
    private readonly IDrawingManager drawingManager = drawingManager ?? throw new ArgumentNullException(nameof(drawingManager));
    private const string TypeName = nameof(GetDrawingSetListModelsAction);

    #region params
    /// <summary>
    /// Device id whose materialized path roots the subtree searched by contract and production-cell
    /// loading; sustainment loading ignores it.
    /// </summary>
    public long SystemId { get; init; }
    /// <summary>
    /// Contract and ProductionCell select their own resolvers; every other value falls through to
    /// sustainment loading.
    /// </summary>
    public Utilities.DataLoader.DataLoaderType UserDataLoaderType { get; init; }
    /// <summary>
    /// Only used to collect promoted drawing ids, and only when the loader type passes
    /// IsContractLoadingType; it never filters which sets are returned.
    /// </summary>
    public long? ProductionCellId { get; init; }
    #endregion

    #region ResolveProjectContracts
    /// <summary>
    /// Runs the selected set query, then the promotion lookup, then the drawings and contracts
    /// maps, and merges them in memory; the result is either a List sorted promoted-first or an
    /// empty ImmutableArray.
    /// </summary>
    public async Task<ICollection<DrawingSetListModel>> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        var totalStartTimestamp = Stopwatch.GetTimestamp();
        logger.LogInformation("Executing {TypeName} ...", TypeName);

        try
        {
            // Each branch awaits its own query, so only one resolver touches the context per call.
            var drawingSetListQueryModels = UserDataLoaderType switch
            {
                Utilities.DataLoader.DataLoaderType.Contract => await ResolveProductionDrawingSetsAsync(dc, ct),
                Utilities.DataLoader.DataLoaderType.ProductionCell => await ResolveProductionCellDrawingSetsAsync(dc, ct),
                _ => await ResolveSustainmentDrawingSetsAsync(dc, ct)
            };

            // Returning here skips the promotion lookup and both map queries when there is nothing
            // to decorate.
            if (drawingSetListQueryModels.Count == 0)
            {
                logger.LogInformation("{Typename} no drawings sets found", TypeName);
                logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}",
                    TypeName,
                    Utilities.StopwatchUtils.GetElapsedTime(totalStartTimestamp));

                return ImmutableArray<DrawingSetListModel>.Empty;
            }

            // This can happen if device and/or location is dirty and remote update is pending.
            // Didn't want to assert sync status either in the case that device and/or location
            // is perpetually dirty. Most likely scenario: device or location sync status might
            // be DataSyncStatus.Pending, waiting for user intervention to start remote updates and 
            // sync statuses will not be promoted to DataSyncStatus.Synchronized, creating the 
            // opportunity for drawings not be picked up during the filter. 

            var promotedDrawingIds = new HashSet<long>();

            if (ProductionCellId.HasValue && UserDataLoaderType.IsContractLoadingType())
            {
                var contractDrawingIds = await ProductionCellQueries
                    .GetProductionCellDrawingIdsAsync(dc, ProductionCellId.Value, ct);

                promotedDrawingIds.UnionWith(contractDrawingIds);
            }

            // A HashSet keeps the id list passed into the two map queries free of duplicates.
            var drawingSetIds = drawingSetListQueryModels.Select(it => it.Id).ToHashSet();

            // Sets that have no rows in either map are still kept; GetOrDefault below gives them
            // an empty drawing or contract list.
            var drawingSetIdToDrawingsMap = await GetDrawingSetIdToDrawingsMapAsync(dc, drawingSetIds, ct);
            var drawingSetIdToContractsMap = await GetDrawingSetIdToContractsAsync(dc, drawingSetIds, ct);

            var result = new List<DrawingSetListModel>(drawingSetListQueryModels.Count);

            result.AddRange(drawingSetListQueryModels.Select(drawingSetListQueryModel =>
            {
                // Database rows are filtered by the manager; for example, a set with three stored
                // drawings, one of whose SyncId the manager does not know, ends up with two.
                drawingSetListQueryModel.Drawings = drawingSetIdToDrawingsMap
                    .GetOrDefault(drawingSetListQueryModel.Id, [])
                    .Where(model => drawingManager.Exists(model.SyncId))
                    .ToList();
                // The default list is created per call, so sets without contracts never share one
                // list instance.
                drawingSetListQueryModel.Contracts = drawingSetIdToContractsMap.GetOrDefault(drawingSetListQueryModel.Id, new List<Contract>());

                return new DrawingSetListModel(drawingSetListQueryModel, promotedDrawingIds);
            })
            .OrderByDescending(it => it.IsPromotedDrawingSet)
            .ThenBy(it => it.Name));

            logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}",
                TypeName,
                Utilities.StopwatchUtils.GetElapsedTime(totalStartTimestamp));

            return result;
        }
        catch (Exception ex)
        {
            // Any exception, including OperationCanceledException from ct, is reported and turned
            // into an empty result, so callers see the same value as when no sets are found.
            CrashHelper.TrackError(ex);
            return ImmutableArray<DrawingSetListModel>.Empty;
        }
    }

    /// <summary>
    /// Sustainment query: every drawing set joined to its location and to its root device, with
    /// inner joins dropping sets whose location is missing or whose root device lacks a SyncId, is
    /// not Synchronized, or has a blank materialized path.
    /// </summary>
    static Task<List<DrawingSetListQueryModel>> ResolveSustainmentDrawingSetsAsync(DataContext dc, CancellationToken ct)
    {
        return dc.Set<DrawingSet>()
            .Join(
                dc.Set<Location>(),
                drawingSet => drawingSet.LocationId,
                location => location.Id,
                (drawingSet, location) => new DrawingSetListQueryModel
                {
                    Id = drawingSet.Id,
                    Name = drawingSet.Name,
                    LocationId = location.Id,
                    LocationName = location.Name,
                    LocationMaterializedPath = location.MaterializedPath.Path ?? string.Empty,
                    RootDeviceId = drawingSet.RootDeviceId!.Value,
                })
            .Join(
                dc.Set<Device>()
                    .Where(device => device.SyncId.HasValue
                                     && device.SyncStatus == DataSyncStatus.Synchronized
                                     && device.MaterializedPath.Path != null
                                     && device.MaterializedPath.Path.Trim() != string.Empty),
                model => model.RootDeviceId,
                device => device.Id,
                (model, device) => new DrawingSetListQueryModel
                {
                    Id = model.Id,
                    Name = model.Name,
                    LocationId = model.LocationId,
                    LocationName = model.LocationName,
                    LocationMaterializedPath = model.LocationMaterializedPath,
                    RootDeviceId = model.RootDeviceId,
                    RootDeviceSyncId = device.SyncId!.Value
                }).ToListAsync(ct);
    }

    /// <summary>
    /// Contract loading: sets whose root device is SystemId itself, or lies under its materialized
    /// path and is enabled and named.
    /// </summary>
    async Task<List<DrawingSetListQueryModel>> ResolveProductionDrawingSetsAsync(DataContext dc, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        // Looks up the path of SystemId; a missing device yields null and is handled by the blank
        // check below.
        var parentMaterializedPath = await dc.Set<Device>()
            .Where(it => it.Id == SystemId)
            .Select(it => it.MaterializedPath.Path)
            .FirstOrDefaultAsync(ct);

        // Without a parent path the prefix match below would be meaningless, so no sets are
        // returned.
        if (string.IsNullOrWhiteSpace(parentMaterializedPath))
        {
            return [];
        }

        // StartsWith is a plain string prefix match on the path, so the SystemId device and its
        // descendants both pass; the name and disabled checks apply only to descendants.
        var queryable = dc.Set<DrawingSet>()
            .Where(drawingSet => drawingSet.RootDeviceId.HasValue
                                 && (drawingSet.RootDevice.Id == SystemId
                                     || (drawingSet.RootDevice.MaterializedPath.Path!.StartsWith(parentMaterializedPath)
                                         && !drawingSet.RootDevice.Disabled
                                         && !string.IsNullOrEmpty(drawingSet.RootDevice.Name))));

        return await ResolveDrawingSetsAsync(dc, queryable, ct);
    }

    /// <summary>
    /// Production-cell loading: the same subtree query as contract loading, followed by removing
    /// sets whose synchronized drawings all fail the manager's Exists check.
    /// </summary>
    async Task<List<DrawingSetListQueryModel>> ResolveProductionCellDrawingSetsAsync(DataContext dc, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();
        var parentMaterializedPath = await dc.Set<Device>()
            .Where(it => it.Id == SystemId)
            .Select(it => it.MaterializedPath.Path)
            .FirstOrDefaultAsync(ct);

        if (string.IsNullOrWhiteSpace(parentMaterializedPath))
        {
            // SystemId is logged under the ProductionCellId placeholder here.
            logger.LogWarning("Production cell {ProductionCellId} has no materialized path", SystemId);
            return [];
        }

        var queryable = dc.Set<DrawingSet>()
            .Where(drawingSet => drawingSet.RootDeviceId.HasValue
                                 && (drawingSet.RootDevice.Id == SystemId
                                     || (drawingSet.RootDevice.MaterializedPath.Path!.StartsWith(parentMaterializedPath)
                                         && !drawingSet.RootDevice.Disabled
                                         && !string.IsNullOrEmpty(drawingSet.RootDevice.Name))));

        var drawingSetListQueryModels = await ResolveDrawingSetsAsync(dc, queryable, ct);

        if (drawingSetListQueryModels.Count == 0)
        {
            return drawingSetListQueryModels;
        }

        var drawingSetIds = drawingSetListQueryModels.Select(it => it.Id).ToHashSet();

        // Only drawings with a SyncId, a set id and Synchronized status are loaded, grouped into
        // set id to SyncId lists.
        var drawingSetIdToDrawingSyncIdsMap = await dc.Set<Drawing>()
            .Where(drawing => drawing.SyncId.HasValue
                               && drawing.DrawingSetId.HasValue
                               && drawing.SyncStatus == DataSyncStatus.Synchronized
                               && drawingSetIds.Contains(drawing.DrawingSetId.Value))
            .Select(drawing => new
            {
                DrawingSetId = drawing.DrawingSetId!.Value,
                SyncId = drawing.SyncId!.Value,
            })
            .GroupBy(x => x.DrawingSetId)
            .ToDictionaryAsync(grouping => grouping.Key, grouping => grouping.Select(x => x.SyncId).ToList(), ct);

        var emptyDrawingSetIdsToRemove = new HashSet<long>();

        // A set is dropped once none of its listed SyncIds exists in the manager; the inner loop
        // stops at the first one found. Sets with no synchronized drawings at all have no entry in
        // the map, so they are kept.
        foreach (var kvp in drawingSetIdToDrawingSyncIdsMap)
        {
            var hasSyncedDrawings = false;

            foreach (var drawingSyncId in kvp.Value)
            {
                if (drawingManager.Exists(drawingSyncId))
                {
                    hasSyncedDrawings = true;
                    break;
                }
            }

            if (!hasSyncedDrawings)
            {
                emptyDrawingSetIdsToRemove.Add(kvp.Key);
            }
        }

        // The original list is returned unchanged when nothing is removed, avoiding a copy.
        return emptyDrawingSetIdsToRemove.Count == 0 ? drawingSetListQueryModels
            : drawingSetListQueryModels.Where(model => !emptyDrawingSetIdsToRemove.Contains(model.Id)).ToList();
    }

    /// <summary>
    /// Shared projection for contract and production-cell loading: inner joins to location and root
    /// device, so sets lacking either are dropped; unlike sustainment loading, the root device's
    /// sync status is not checked.
    /// </summary>
    static Task<List<DrawingSetListQueryModel>> ResolveDrawingSetsAsync(
        DataContext dc,
        IQueryable<DrawingSet> queryable,
        CancellationToken ct)
    {
        return queryable
            .Join(
                dc.Set<Location>(),
                drawingSet => drawingSet.LocationId,
                location => location.Id,
                (drawingSet, location) => new DrawingSetListQueryModel
                {
                    Id = drawingSet.Id,
                    Name = drawingSet.Name,
                    LocationId = location.Id,
                    LocationName = location.Name,
                    LocationMaterializedPath = location.MaterializedPath.Path ?? string.Empty,
                    RootDeviceId = drawingSet.RootDeviceId!.Value,
                })
            .Join(
                dc.Set<Device>()
                    .Where(device => device.SyncId.HasValue
                                     && device.MaterializedPath.Path != null
                                     && device.MaterializedPath.Path.Trim() != string.Empty),
                model => model.RootDeviceId,
                device => device.Id,
                (model, device) => new DrawingSetListQueryModel
                {
                    Id = model.Id,
                    Name = model.Name,
                    LocationId = model.LocationId,
                    LocationName = model.LocationName,
                    LocationMaterializedPath = model.LocationMaterializedPath,
                    RootDeviceId = model.RootDeviceId,
                    RootDeviceSyncId = device.SyncId!.Value
                }).ToListAsync(ct);
    }
    #endregion

    #region map resolvers
    /// <summary>
    /// Maps each set id to its contracts through the DrawingSetContract link rows; sets without
    /// links get no entry.
    /// </summary>
    static Task<Dictionary<long, List<Contract>>> GetDrawingSetIdToContractsAsync(
        DataContext dc,
        HashSet<long> drawingSetIds,
        CancellationToken ct)
    {
        return dc.Set<DrawingSetContract>()
            .Where(dsc => drawingSetIds.Contains(dsc.DrawingSetId))
            .Join(
                dc.Set<Contract>(),
                drawingSetContract => drawingSetContract.ContractId,
                contract => contract.Id,
                (drawingSetContract, contract) => new { drawingSetContract.DrawingSetId, Contract = contract })
            .GroupBy(x => x.DrawingSetId)
            .ToDictionaryAsync(grouping => grouping.Key,
                grouping => grouping.Select(x => x.Contract).ToList(),
                ct);
    }

    /// <summary>
    /// Maps each set id to its drawing rows with file digest and location details; sync status is
    /// not checked here, so Execute filters afterwards via the drawing manager.
    /// </summary>
    static Task<Dictionary<long, List<DrawingListQueryModel>>> GetDrawingSetIdToDrawingsMapAsync(DataContext dc, HashSet<long> drawingSetIds, CancellationToken ct)
    {
        // Drawings need a SyncId, location and set id; the inner joins then drop drawings without
        // file metadata or a matching location, and a null digest becomes an empty byte array.
        return dc.Set<Drawing>()
            .Where(drawing => drawing.SyncId.HasValue
                              && drawing.LocationId.HasValue
                              && drawing.DrawingSetId.HasValue
                              && drawingSetIds.Contains(drawing.DrawingSetId.Value))
            .Join(
                dc.Set<FileMetaData>(),
                drawing => drawing.FileMetaDataId,
                fileMetaData => fileMetaData.Id,
                (drawing, fileMetaData) => new DrawingListQueryModel
                {
                    Id = drawing.Id,
                    SyncId = drawing.SyncId!.Value,
                    Name = drawing.Name,
                    DrawingSetId = drawing.DrawingSetId!.Value,
                    LocationId = drawing.LocationId!.Value,
                    Digest = fileMetaData.Digest ?? Array.Empty<byte>(),
                    Created = drawing.Created,
                    LastUpdated = drawing.Updated
                })
            .Join(
                dc.Set<Location>(),
                model => model.LocationId,
                location => location.Id,
                (model, location) => new DrawingListQueryModel
                {
                    Id = model.Id,
                    SyncId = model.SyncId,
                    Name = model.Name,
                    DrawingSetId = model.DrawingSetId,
                    LocationId = model.LocationId,
                    LocationName = location.Name,
                    LocationMaterializedPath = location.MaterializedPath.Path ?? string.Empty,
                    Digest = model.Digest,
                    Created = model.Created,
                    LastUpdated = model.LastUpdated,
                })
            .GroupBy(model => model.DrawingSetId)
            .ToDictionaryAsync(grouping => grouping.Key, grouping => grouping.ToList(), ct);
    }
    #endregion
}
