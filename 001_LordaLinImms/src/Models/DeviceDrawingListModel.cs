/*
 * Wraps a device's drawings and derives the details row: a singular label and that drawing's name
 * for one drawing, a plural label with the count for several, and null for none.
 */
namespace LordaLin.Imms.Models;

public sealed class DeviceDrawingListModel(IReadOnlyList<DeviceGoToDrawingItemModel> drawings)
{
    public static DeviceDrawingListModel Empty { get; } = new([]);

    /// <summary>
    /// A null argument becomes an empty list.
    /// </summary>
    public IReadOnlyList<DeviceGoToDrawingItemModel> Drawings { get; } = drawings ?? [];

    public DeviceGoToDrawingItemModel? DisplayDrawing => HasSingleDrawing ? Drawings[0] : null;

    public string? DetailsRowLabel => HasDrawings
        ? HasSingleDrawing
            ? AppResources.Drawing
            : $"{AppResources.Drawings} ({Drawings.Count})"
        : null;

    public string? DetailsRowValue => DisplayDrawing?.Name;

    public bool HasDrawings => Drawings.Count > 0;
    public bool HasSingleDrawing => Drawings.Count == 1;
    public bool HasMultipleDrawings => Drawings.Count > 1;
}
