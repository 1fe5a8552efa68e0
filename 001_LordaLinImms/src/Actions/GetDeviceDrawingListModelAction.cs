/*
 * Builds the list of drawings in which a device appears as an assembly, with the drawing chosen by
 * the parent container flagged. One query joins drawings to the device's assemblies and projects
 * list items. A second query gathers the sync ids of every drawing in the sets those items belong
 * to, keyed by set id. Each item is then given the list for its own set. Both queries read
 * untracked entities from the same context, one after the other.
 */
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Actions
{
    /// <summary>
    /// Returns the drawings that belong to a drawing set and hold an
    /// assembly of the device, ordered by name. The drawing that
    /// <see cref="DeviceContainer.DrawingId"/> points at is marked as
    /// selected. Each item also carries the sync ids of all drawings in its
    /// drawing set, ordered by name.
    /// </summary>
    public sealed class GetDeviceDrawingListModelAction : IDataAction<DeviceDrawingListModel>
    {
        /// <summary>
        /// Ids of zero or below skip all querying.
        /// </summary>
        private readonly long _deviceId;
        /// <summary>
        /// Only its DrawingId is read, inside the first query, to decide which item is selected.
        /// </summary>
        private readonly DeviceContainer _parentDeviceContainer;

        public GetDeviceDrawingListModelAction(long deviceId, DeviceContainer parentDeviceContainer)
        {
            _deviceId = deviceId;
            _parentDeviceContainer = parentDeviceContainer;
        }

        public async Task<DeviceDrawingListModel> Execute(DataContext dc, CancellationToken ct = default)
        {
            ArgumentNullException.ThrowIfNull(dc, nameof(dc));
            ct.ThrowIfCancellationRequested();

            // No query runs for a non-positive id, and the same Empty model is returned as when
            // nothing matches.
            if (_deviceId <= 0)
                return DeviceDrawingListModel.Empty;

            // The inner join drops drawings outside any set and assemblies lacking a device or
            // drawing id. Distinct merges a drawing that holds several assemblies of the device,
            // so two assemblies on drawing 7 yield one item. The ordering comes after Distinct, so
            // the name order holds in the result.
            var usedDrawings = await (from drawing in dc.Set<Drawing>().AsNoTracking()
                                      join assembly in dc.Set<DrawingAssembly>().AsNoTracking()
                                                         .Where(it => it.DeviceId.HasValue && it.DrawingId.HasValue)
                                          on drawing.Id equals assembly.DrawingId.Value
                                      where drawing.DrawingSetId.HasValue
                                        && assembly.DeviceId.Value == _deviceId
                                      select new
                                      {
                                          drawing.Id,
                                          DrawingSetId = drawing.DrawingSetId.Value,
                                          drawing.SyncId,
                                          drawing.Name,
                                          IsSelected = _parentDeviceContainer.DrawingId == drawing.Id
                                      })
                                     .Distinct()
                                     .OrderBy(it => it.Name)
                                     .Select(it => new DeviceGoToDrawingItemModel
                                     {
                                         Id = it.Id,
                                         DrawingSetId = it.DrawingSetId,
                                         SyncId = it.SyncId,
                                         Name = it.Name,
                                         IsSelected = it.IsSelected
                                     })
                                     .ToListAsync(ct);

            if (usedDrawings.Count == 0)
                return DeviceDrawingListModel.Empty;

            // Several items can share a set, so the ids are deduplicated before they become the
            // filter of the second query.
            var setIds = usedDrawings.Select(d => d.DrawingSetId).ToHashSet();
            var setDrawings = await GetDrawingInSetSyncIdsAsync(dc, setIds, ct);

            foreach (var d in usedDrawings)
            {
                // A set whose drawings all lack a sync id has no dictionary key, so its items get
                // an empty list instead of null.
                d.DrawingInSetSyncIds = setDrawings.GetValueOrDefault(d.DrawingSetId, new List<long>());
            }

            return new DeviceDrawingListModel(usedDrawings);
        }

        /// <summary>
        /// Drawings without a sync id are left out, so a set's list can be shorter than its drawing
        /// count.
        /// </summary>
        private static Task<Dictionary<long, List<long>>> GetDrawingInSetSyncIdsAsync(DataContext dc,
            IEnumerable<long> drawingSetIds,
            CancellationToken ct)
        {
            return (from it in dc.Set<Drawing>().AsNoTracking()
                    where it.DrawingSetId.HasValue
                      && drawingSetIds.Contains(it.DrawingSetId.Value)
                      && it.SyncId.HasValue
                    select new
                    {
                        DrawingSetId = it.DrawingSetId.Value,
                        it.Name,
                        SyncId = it.SyncId.Value
                    })
                   .GroupBy(it => it.DrawingSetId)
                   .ToDictionaryAsync(it => it.Key,
                                      it => it.OrderBy(d => d.Name)
                                              .Select(d => d.SyncId)
                                              .ToList(),
                                      ct);
        }
    }
}
