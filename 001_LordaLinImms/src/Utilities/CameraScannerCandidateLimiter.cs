/*
 * Picks up to a given number of non-row candidates nearest a point. Any chosen text item whose row
 * also exists as a row candidate then brings that row candidate and its other items along. Row
 * candidates enter only through this second step, so the result can be longer than the requested
 * maximum.
 */
namespace LordaLin.Imms.Utilities;

public static class CameraScannerCandidateLimiter
{
    public static IReadOnlyList<CameraScannerCandidate> TakeClosestObjects(
        IReadOnlyList<CameraScannerCandidate>? candidates,
        int maximumObjects,
        CameraScannerPoint center)
    {
        if (candidates is null || maximumObjects <= 0)
            return [];

        var limitedObjects = candidates
            .Where(candidate => candidate.Kind != CameraScannerTargetKind.TextRow)
            .OrderBy(candidate => candidate.Bounds.Center.DistanceTo(center, 1))
            .Take(maximumObjects)
            .ToArray();
        var selectableRowIds = candidates
            .Where(candidate => candidate.Kind == CameraScannerTargetKind.TextRow && candidate.RowId is not null)
            .Select(candidate => candidate.RowId!)
            .ToHashSet(StringComparer.Ordinal);
        // An item counts only if its row was offered as a row candidate.
        var selectedRowIds = limitedObjects
            .Where(candidate =>
                candidate.Kind == CameraScannerTargetKind.TextItem &&
                candidate.RowId is not null &&
                selectableRowIds.Contains(candidate.RowId))
            .Select(candidate => candidate.RowId!)
            .ToHashSet(StringComparer.Ordinal);

        if (selectedRowIds.Count == 0)
            return limitedObjects;

        var selectedIds = limitedObjects.Select(candidate => candidate.Id).ToHashSet(StringComparer.Ordinal);
        // The Add inside the filter skips candidates already picked and drops repeated Ids. For
        // example, a limit of 2 that picks two items of row L, where L has a row candidate and a
        // third item, returns four entries.
        var missingRows = candidates.Where(candidate =>
            candidate.RowId is not null &&
            selectedRowIds.Contains(candidate.RowId) &&
            selectedIds.Add(candidate.Id));

        return limitedObjects.Concat(missingRows).ToList();
    }
}
