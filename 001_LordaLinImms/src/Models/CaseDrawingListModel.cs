/*
 * Wraps a fixed list of drawings for a case and derives what a single summary row shows: one
 * drawing shows its name and thumbnail, and several show a counted label instead. Item thumbnails
 * are reactive, so they can be filled in after the list is built.
 */
namespace LordaLin.Imms.Models;

#region

using Client;
using ReactiveUI.SourceGenerators;
using Utilities;

#endregion

/// <summary> This model object represents a drawing associated with a service request. </summary>
public sealed class CaseDrawingListModel : BaseShouldReloadModel
{
    public CaseDrawingListModel(
        IReadOnlyList<CaseDrawingListItemModel> drawings)
    {
        // A null list becomes empty, so the Count-based properties never throw; the header can be
        // fixed here because Drawings never changes afterwards.
        Drawings = drawings ?? [];
        SectionHeader = $"{AppResources.Drawings} ({Drawings.Count})";
    }

    public IReadOnlyList<CaseDrawingListItemModel> Drawings { get; }

    public string SectionHeader { get; }

    public CaseDrawingListItemModel DisplayDrawing => HasMultipleDrawings ? null : Drawings.FirstOrDefault();

    /// <summary>
    /// With three drawings this is the label "Drawings (3)" in the resource text, with one it is
    /// that drawing's name, and with none it is null.
    /// </summary>
    public string DisplayRowTitle => HasMultipleDrawings ? DetailsRowLabel : DetailsRowValue;

    public string DetailsRowLabel => !HasDrawings
        ? null
        : HasSingleDrawing
            ? AppResources.Drawing
            : $"{AppResources.Drawings} ({Drawings.Count})";

    public string DetailsRowValue => DisplayDrawing?.Name;

    public bool ShowsDisplayRowThumbnail => DisplayDrawing is not null;

    public bool HasDrawings => Drawings.Count > 0;

    public bool HasSingleDrawing => Drawings.Count == 1;

    public bool HasMultipleDrawings => Drawings.Count > 1;

    public static CaseDrawingListModel Empty { get; } = new([]);
}

public sealed partial class CaseDrawingListItemModel : ReactiveObject
{
    [Reactive] private byte[] thumbnail;

    public required long DrawingId { get; init; }

    public required long? DrawingSyncId { get; init; }

    public required string Name { get; init; }
}
