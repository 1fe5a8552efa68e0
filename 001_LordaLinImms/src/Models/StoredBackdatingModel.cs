/*
 * Pairs a backdated effective time with the time it was last saved.
 */
namespace LordaLin.Imms.Models;

public sealed record StoredBackdatingModel
{
    public DateTime EffectiveTime { get; init; }

    public DateTime LastSavedDateTime { get; init; }
}
