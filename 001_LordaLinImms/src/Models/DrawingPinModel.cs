using System.Drawing;

namespace LordaLin.Imms.Models;

using Color = System.Drawing.Color;

/// <summary>
/// Base for pins placed on a drawing; subclasses fix the entity type and may override the colour.
/// </summary>
public abstract class DrawingPinModel
{
    public abstract DrawingObjectType EntityType { get; }

    /// <summary>
    /// The entity id is fixed at construction so a pin cannot be moved to another entity later.
    /// </summary>
    protected DrawingPinModel(long entityId) => EntityId = entityId;

    /// <summary>
    /// Identifier of the entity the pin belongs to.
    /// </summary>
    public long EntityId { get; }

    /// <summary>
    /// Zero is the default for a pin not yet stored.
    /// </summary>
    public long DrawingPinId { get; set; }

    public long DrawingId { get; set; }

    /// <summary>
    /// Drawing pin X coordinate.
    /// </summary>
    public float X { get; set; }

    /// <summary>
    /// Drawing pin Y coordinate.
    /// </summary>
    public float Y { get; set; }

    /// <summary>
    /// The display name.
    /// </summary>
    public string? DisplayName { get; set; }

    /// <summary>
    /// Gets the background ARGB color.
    /// </summary>
    public virtual int BackgroundArgbColor => Color.Red.ToArgb();
}
