/*
 * Builds a drawing set row from its query model. It copies the set's id, name and location, and
 * turns the set's drawings into items ordered promoted first and then by name. It also finds a
 * drawing by id and tests location by materialized path.
 */
using LordaLin.Imms.Models.QueryModels;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Models;

public sealed class DrawingSetListModel : SetListModelBase
{
    public override IModelWithTypeMarker.Type TypeMarker => IModelWithTypeMarker.Type.Drawing;

    public long LocationId { get; }

    public string LocationName { get; }

    public string LocationPath { get; }

    
     /// <summary>
     /// True only when promotedDrawingIds holds at least one id and at least one kept drawing is
     /// promoted; a null or empty set gives false.
     /// </summary>
     public bool IsPromotedDrawingSet { get; }

    /// <summary>
    /// Drawings with a blank or whitespace location path are dropped before ordering, so they never
    /// become items.
    /// </summary>
    public DrawingSetListModel(
        DrawingSetListQueryModel drawingSetListQueryModel,
        HashSet<long>? promotedDrawingIds)
    {
        ArgumentNullException.ThrowIfNull(drawingSetListQueryModel);

        Id = drawingSetListQueryModel.Id;
        Name = drawingSetListQueryModel.Name;

        LocationId = drawingSetListQueryModel.LocationId;
        LocationName = drawingSetListQueryModel.LocationName;
        LocationPath = drawingSetListQueryModel.LocationMaterializedPath;

        // Order by promoted drawings first (if any), then by name
        var items = drawingSetListQueryModel.Drawings
            .Where(drawingListQueryModel =>
                !string.IsNullOrWhiteSpace(drawingListQueryModel.LocationMaterializedPath))
            .Select(
                drawingListQueryModel => new DrawingListItemModel(drawingListQueryModel, drawingSetListQueryModel,
                    promotedDrawingIds))
            .OrderByDescending(drawingListItemModel => drawingListItemModel.IsPromotedDrawing)
            .ThenBy(drawingListItemModel => drawingListItemModel.Name)
            .ToArray();

        // Determine whether any drawing in this set is promoted (useful to UI)
        IsPromotedDrawingSet = promotedDrawingIds is not null &&
                               promotedDrawingIds.Count > 0 &&
                               items.Any(drawingListItemModel => drawingListItemModel.IsPromotedDrawing);

        SetItemModels(items);
    }

    /// <summary>
    /// Only items of type DrawingListItemModel are searched; null is returned when none has the id.
    /// </summary>
    public DrawingListItemModel? GetDrawing(long drawingId) =>
        SetListItemModels.Items.OfType<DrawingListItemModel>()
            .FirstOrDefault(it => it.Id == drawingId);

    /// <summary>
    /// When excludeChildLocations is false, a drawing matches if its path starts with the
    /// location's path, so drawings in child locations count. When it is true, only an exact
    /// ordinal match counts. For example, a drawing path "/a/b/c" matches location "/a/b" only when
    /// children are included.
    /// </summary>
    public bool IsLocatedIn(LocationListModel location, bool excludeChildLocations)
    {
        return SetListItemModels.Items.OfType<DrawingListItemModel>().Any(d =>
            d.LocationPath is not null &&
            (d.LocationPath.StartsWith(location.MaterializedPath) && !excludeChildLocations
             || d.LocationPath.Equals(location.MaterializedPath, StringComparison.Ordinal)));
    }
}
