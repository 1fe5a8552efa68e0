using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities.SplnxLoader;

namespace LordaLin.Imms.Actions;

/// <summary>
/// Provides logic to resolve a drawing's list of devices.
/// </summary>
internal static partial class DrawingDeviceResolver
{
    /// <summary>
    /// Flattened projection of a device, shared by the assembly join and the document fallback so
    /// both return the same shape.
    /// </summary>
    public sealed class DeviceModel
    {
        public required long Id { get; init; }
        public required long? SyncId { get; init; }
        public required string Name { get; init; }
        public required string? DisplayName { get; init; }
        public required string? MaterializedPath { get; init; }
        /// <summary>
        /// Holds only the IDs of direct children, not the child devices themselves.
        /// </summary>
        public required ISet<long> Children { get; init; }
    }

    /// <summary>
    /// Prefers devices linked through this drawing's assemblies and falls back to the root device's
    /// subtree only when that join returns nothing.
    /// </summary>
    public static async Task<List<DeviceModel>> GetDevicesAsync(DbContext dc, DrawingModel drawingModel, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(drawingModel);

        // Both IDs are required up front: SyncId scopes the assembly query and RootDeviceId seeds
        // the fallback.
        if (drawingModel.RootDeviceId is null)
        {
            throw new InvalidOperationException(nameof(drawingModel.RootDeviceId));
        }
        if (drawingModel.SyncId is null)
        {
            throw new InvalidOperationException(nameof(drawingModel.SyncId));
        }

        // Note: filtering to devices that have one or more assemblies in this drawing tends to
        // always create a very large in-memory problem (it returns more rows than you'd think it
        // would).
        var devices = await dc.Set<DrawingAssembly>()
            .Where(it => it.Drawing.SyncId == drawingModel.SyncId.Value                     // in a narrow scope (drawing)
                      && it.Name != null && it.DeviceId != null)                            // that have a valid Name and DeviceId
            .Join(dc.Set<Device>(), p => p.DeviceId, q => q.Id, (p, q) => new DeviceModel() // so we can load that device
            {
                Id   = q.Id,
                SyncId = q.SyncId,
                Name = q.Name,
                DisplayName = q.DisplayName,
                MaterializedPath = q.MaterializedPath != null ? q.MaterializedPath.Path : null,
                Children = q.Children.Select(c => c.Id).ToHashSet()
            })
            .ToListAsync(ct);
        // Any linked device at all is taken as the full answer; the fallback never merges with
        // these rows.
        if (devices.Count > 0)
        {
            return devices;
        }

        // There are no assembly entities which directly reference loaded devices... attempt a
        // last-ditch effort to load them anyway if we have a valid SPLNX document in the
        // drawing model.
        var root = await GetDeviceAsync(dc, drawingModel.RootDeviceId.Value, ct);
        return await GetDocumentFallbackDevicesAsync(dc, drawingModel, root, ct);
    }

    /// <summary>
    /// Returns an empty list when the root is missing or has no materialized path, since the
    /// subtree query cannot be scoped without one.
    /// </summary>
    internal static async Task<List<DeviceModel>> GetDocumentFallbackDevicesAsync(DbContext dc, DrawingModel drawingModel, Device? root, CancellationToken ct)
    {
        if (root is null)
        {
            return [];
        }
        if (string.IsNullOrWhiteSpace(root.MaterializedPath?.Path))
        {
            return [];
        }

        var deviceCount = drawingModel.IsFloorPlan ? await GetFloorPlanDeviceCount(dc, drawingModel, root, ct) : 0;

        IQueryable<Device>? query;
        // Floor plans with 1500 or fewer subtree devices use the subtree query, and so does any
        // drawing without a document; for example, a floor plan with 1600 devices and a document
        // goes to the one-line query instead.
        if (drawingModel.IsFloorPlan && deviceCount <= AppConstants.MaximumFloorPlanDevices
            || drawingModel.SplnxDocument is null)
        {
            query = GetFloorPlanDevicesQuery(dc, drawingModel, root);
        }
        else
        {
            // A document without assemblies gives nothing to match against, so the result is empty
            // rather than the whole subtree.
            if (drawingModel.SplnxDocument.Assemblies is null)
            {
                return [];
            }
            query = GetOneLineDevicesQuery(dc, root, drawingModel.SplnxDocument.Assemblies);
        }
        return await query
            .Select(it => new DeviceModel()
            {
                Id = it.Id,
                SyncId = it.SyncId,
                Name = it.Name,
                DisplayName = it.DisplayName,
                MaterializedPath = it.MaterializedPath.Path,
                Children = it.Children.Select(c => c.Id).ToHashSet()
            })
            .ToListAsync(ct);
    }

    private static Task<Device?> GetDeviceAsync(DbContext dc, long deviceId, CancellationToken ct)
    {
        return dc.Set<Device>()
            .FirstOrDefaultAsync(it => it.Id == deviceId, ct);
    }

    /// <summary>
    /// Leaves out link points and components, and drops untyped devices because the type test
    /// requires a type.
    /// </summary>
    private static IQueryable<Device> GetFloorPlanDevicesQuery(DbContext dc, DrawingModel drawingModel, Device root)
    {
        IQueryable<Device> query = dc.Set<Device>()
            .GetChildren(root)
            .Where(it => it.Type != null
                      && it.Type.DeviceClass != DeviceClass.LinkPoint
                      && it.Type.DeviceClass != DeviceClass.Component);

        // The location filter applies only when the drawing has a location; otherwise the whole
        // subtree is kept.
        if (drawingModel.Location is not null)
        {
            query = query.FilterByLocation(drawingModel.Location, includeChildren: true);
        }

        return query;
    }

    /// <summary>
    /// The devices under the root whose names are among the document's assembly names, matched by
    /// name as GetDrawingModelAction matches devices to assemblies.
    /// </summary>
    private static IQueryable<Device> GetOneLineDevicesQuery(DbContext dc, Device root, Assemblies assemblies)
    {
        var assemblyNames = assemblies.Select(it => it.ResolveName).ToHashSet();

        return dc.Set<Device>()
            .GetChildren(root)
            .Where(it => assemblyNames.Contains(it.Name));
    }

    /// <summary>
    /// Uses the same query as the floor plan listing, so the 1500 threshold compares against
    /// exactly the rows that query would return.
    /// </summary>
    private static Task<int> GetFloorPlanDeviceCount(DbContext dc, DrawingModel drawingModel, Device root, CancellationToken ct)
    {
        return GetFloorPlanDevicesQuery(dc, drawingModel, root)
            .CountAsync(ct);
    }
}
