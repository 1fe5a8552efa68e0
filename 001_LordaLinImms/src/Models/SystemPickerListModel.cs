/*
 * Row in a system picker, carrying a hierarchy level, a path, selection flags and a drawing-count
 * label.
 */
using JetBrains.Annotations;

namespace LordaLin.Imms.Models;

public class SystemPickerListModel
{
    public long Id { get; set; }
    public long? SyncId { get; set; }
    public string? Name { get; set; }
    public int DrawingCount { get; set; }
    public int Level { get; set; }
    public string? SystemPath { get; set; }
    public bool IsSelected { get; set; }
    public bool IsSelectable { get; set; }

    /// <summary>
    /// Zero and one use fixed resource strings; other counts, such as 5, give "5 " followed by the
    /// Drawings resource.
    /// </summary>
    [UsedImplicitly]
    public string GetDrawingCountText()
    {
        return DrawingCount switch
        {
            0 => AppResources.NoDrawings,
            1 => AppResources.NumberOneDrawing,
            _ => $"{DrawingCount} {AppResources.Drawings}"
        };
    }
}
