/*
 * Queued edit of a drawing, keyed by the drawing's server ID.
 */
namespace LordaLin.Imms.Actions;

public sealed class EditDrawingSnapshot : DrawingUpdateSnapshot
{
    public long DrawingId { get; set; }
    public override string Description => $"Edit Drawing: {Action?.Name} with ID: {DrawingId}";
}
