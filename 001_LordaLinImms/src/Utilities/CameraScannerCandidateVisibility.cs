/*
 * Hides every row candidate except the one sharing a row with the targeted candidate, while other
 * kinds stay visible.
 */
namespace LordaLin.Imms.Utilities;

public static class CameraScannerCandidateVisibility
{
    public static IReadOnlyList<CameraScannerCandidate> GetVisibleCandidates(
        IReadOnlyList<CameraScannerCandidate>? candidates,
        string? targetCandidateId)
    {
        if (candidates is null)
            return [];

        // An unmatched target id, or a target without a row, leaves no row visible.
        var targetRowId = candidates.FirstOrDefault(candidate => candidate.Id == targetCandidateId)?.RowId;
        return candidates
            .Where(candidate => candidate.Kind != CameraScannerTargetKind.TextRow ||
                (targetRowId is not null && candidate.RowId == targetRowId))
            .ToArray();
    }
}
