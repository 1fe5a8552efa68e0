namespace LordaLin.Imms.Utilities;

/// <summary>
/// A code or text the scanner can pick. <see cref="TargetBounds"/>, the area the reticle must
/// touch, is <see cref="Bounds"/> unless a larger one is given.
/// </summary>
public sealed record CameraScannerCandidate(
    string Id,
    string Value,
    CameraScannerTargetKind Kind,
    CameraScannerRect Bounds,
    double Confidence,
    string? RowId,
    bool IsInSelectableRow,
    CameraScannerRect TargetBounds)
{
    public CameraScannerRect TargetBounds { get; init; } = TargetBounds.Area > 0 ? TargetBounds : Bounds;
}
