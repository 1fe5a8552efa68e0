/*
 * Decides whether two candidates are the same target: kind and trimmed value must match exactly,
 * and their boxes must overlap enough or their centers must lie close together.
 */
namespace LordaLin.Imms.Utilities;

public static class CameraScannerCandidateMatcher
{
    public static bool IsSameTarget(
        CameraScannerCandidate first,
        CameraScannerCandidate second,
        double previewAspectRatio = 1)
    {
        if (first is null || second is null ||
            first.Kind != second.Kind ||
            !string.Equals(first.Value.Trim(), second.Value.Trim(), StringComparison.Ordinal))
            return false;

        // A non-positive aspect ratio falls back to 1; at 1.5 the center threshold is 0.225.
        var width = previewAspectRatio > 0 ? previewAspectRatio : 1;
        return first.Bounds.IntersectionOverUnion(second.Bounds) >= 0.35 ||
            first.Bounds.Center.DistanceTo(second.Bounds.Center, width) <= 0.15 * width;
    }
}
