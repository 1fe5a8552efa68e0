using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Data.Queries
{
    /// <summary>
    /// Provides queries for production cell-related data.
    /// </summary>
    public static class ProductionCellQueries
    {
        /// <summary>
        /// Retrieves all drawing identifiers for all tasks within a specified production cell.
        /// </summary>
        /// <param name="productionCellId">
        /// The unique identifier of the production cell to query.
        /// </param>
        /// <param name="ct">
        /// A cancellation token that can be used to cancel the asynchronous operation.
        /// </param>
        /// <returns>
        /// A list of long values representing the drawing identifiers for all tasks in the specified production cell,
        /// or an empty list if no eligible drawing identifiers are found.
        /// </returns>
        public static Task<List<long>> GetProductionCellDrawingIdsAsync(
            this DbContext dc,
            long productionCellId,
            CancellationToken ct = default)
        {
            // The key includes the production cell, so each cell gets its own cached list. The
            // cached value is the list once the task completes, and later calls reuse it until
            // expiry.
            return SessionMemoryCache.Default
                .GetOrCreateAsync(
                    CacheKey.For(typeof(ProductionCellQueries), nameof(GetProductionCellDrawingIdsAsync), productionCellId),
                    async entry =>
                    {
                        entry.WithProlongedExpiration();

                        // This call is cached separately, so template changes stay hidden here
                        // until both entries expire.
                        var taskTemplatesIds = await dc
                            .GetProductionCellTaskTemplateIds(productionCellId, ct);

                        // With no templates, the drawing query would match nothing, so the
                        // database round trip is skipped.
                        if (taskTemplatesIds.Count == 0)
                            return [];

                        // Only open, in-progress or paused tasks count. Drawings are reached
                        // through the task's device, and a device with several assemblies can
                        // yield the same drawing, hence Distinct.
                        return await dc
                            .Set<DeviceTask>()
                            .Where(it => it.Status == TaskStatus.Open
                                || it.Status == TaskStatus.InProgress
                                || it.Status == TaskStatus.Paused)
                            .Where(it => it.TaskTemplateId.HasValue
                                && taskTemplatesIds.Contains(it.TaskTemplateId.Value))
                            .Join(dc
                                    .Set<DrawingAssembly>()
                                    .Where(it => it.DrawingId.HasValue),
                                deviceTask => deviceTask.DeviceId,
                                drawingAssembly => drawingAssembly.DeviceId,
                                (_, drawingAssembly) => drawingAssembly.DrawingId!.Value)
                            .Distinct()
                            .ToListAsync(ct);
                    });
        }

        /// <summary>
        /// Retrieves the IDs of all task templates associated with a specific production cell.
        /// </summary>
        /// <param name="productionCellId">
        /// The identifier of the production cell for which to retrieve task template IDs. Must be a valid production
        /// cell ID.
        /// </param>
        /// <param name="ct">
        /// A cancellation token that can be used to cancel the asynchronous operation.
        /// </param>
        /// <returns>
        /// A list containing the IDs of all task templates linked to the specified production cell. The list will be empty if
        /// no task templates are found.
        /// </returns>
        public static Task<List<long>> GetProductionCellTaskTemplateIds(
            this DbContext dc,
            long productionCellId,
            CancellationToken ct = default)
        {
            return SessionMemoryCache.Default
                .GetOrCreateAsync(
                    CacheKey.For(typeof(ProductionCellQueries), nameof(GetProductionCellTaskTemplateIds), productionCellId),
                    async entry =>
                    {
                        entry.WithProlongedExpiration();

                        // Templates flagged IsReference are excluded. Templates are matched by
                        // type, so every non-reference template of a linked type is returned once.
                        return await dc
                            .Set<ProductionCellTaskTemplateType>()
                            .Where(it => it.ProductionCellId == productionCellId)
                            .Join(dc
                                    .Set<DeviceTaskTemplate>()
                                    .Where(it => !it.SyncStatus.HasFlag(DataSyncStatus.IsReference)),
                                productionCellTaskTemplateType => productionCellTaskTemplateType.TaskTemplateTypeId,
                                deviceTaskTemplate => deviceTaskTemplate.TypeId,
                                (_, deviceTaskTemplate) => deviceTaskTemplate.Id)
                            .Distinct()
                            .ToListAsync(ct);
                    });
        }

        /// <summary>
        /// Retrieves the production cells the current user is assigned to: the user's production
        /// cell assignments are the only ones stored locally. Disabled cells and cells without a
        /// sync id are left out.
        /// </summary>
        public static Task<List<ProductionCell>> GetVisibleProductionCellsAsync(
            this DbContext dc,
            CancellationToken ct = default)
        {
            var assignedProductionCellIds = dc.Set<ProductionCellPerson>()
                .Where(it => it.ProductionCellId.HasValue)
                .Select(it => it.ProductionCellId!.Value);

            return dc.Set<ProductionCell>()
                .AsNoTracking()
                .Where(it => !it.Disabled && it.SyncId.HasValue && assignedProductionCellIds.Contains(it.Id))
                .ToListAsync(ct);
        }
    }
}
