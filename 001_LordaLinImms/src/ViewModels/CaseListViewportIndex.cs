/*
 * A spatial index that answers which cases have drawing pins inside a rectangle. Rebuild keeps
 * only cases with a pin coordinate and sorts them into two arrays, one by X and one by Y. It then
 * publishes both arrays as an immutable snapshot with the next generation number. Readers take the
 * current snapshot through a volatile read without locking, so a query running during a rebuild
 * sees either the old set or the new one in full. GetCases uses binary search to narrow each axis
 * to a band, scans the narrower band, and returns the matches in their original input order.
 */
using LordaLin.Imms.Models;
using SkiaSharp;

namespace LordaLin.Imms.ViewModels;

internal sealed class CaseListViewportIndex
{
    /// <summary>
    /// Only Rebuild takes this lock. It stops two rebuilds from reading the same generation and
    /// publishing the same number.
    /// </summary>
    private readonly Lock snapshotLock = new();
    /// <summary>
    /// Generation 0 with no cases, so queries before the first Rebuild return empty and the first
    /// Rebuild publishes generation 1.
    /// </summary>
    private Snapshot snapshot = new([], [], 0);

    public int Generation => Volatile.Read(in snapshot).Generation;

    public void Rebuild(IEnumerable<CaseListModel> caseModels)
    {
        ArgumentNullException.ThrowIfNull(caseModels);

        var indexedCases = new List<IndexedCase>();
        // Counts every input, pinned or not, so it records each case's position in the full
        // sequence. For inputs [A pinned, B unpinned, C pinned], A gets 0 and C gets 2.
        var sourceIndex = 0;
        foreach (var caseModel in caseModels)
        {
            if (caseModel.DrawingPinCoordinate is { } coordinate)
                indexedCases.Add(new IndexedCase(caseModel, coordinate, sourceIndex));

            sourceIndex++;
        }

        // Both arrays hold the same entries and are sorted outside the lock, so only the publish
        // step is serialized. Ties may land in any order, and GetCases re-sorts its output by
        // SourceIndex.
        var casesByX = indexedCases.ToArray();
        var casesByY = indexedCases.ToArray();
        Array.Sort(casesByX, (left, right) => left.Coordinate.X.CompareTo(right.Coordinate.X));
        Array.Sort(casesByY, (left, right) => left.Coordinate.Y.CompareTo(right.Coordinate.Y));

        lock (snapshotLock)
        {
            var nextSnapshot = new Snapshot(casesByX, casesByY, snapshot.Generation + 1);
            // Rebuild never changes the arrays after this point, which is why readers can use them
            // without the lock.
            Volatile.Write(ref snapshot, nextSnapshot);
        }
    }

    public IReadOnlyList<CaseListModel> GetCases(SKRect viewport) => GetCases(viewport, out _);

    public IReadOnlyList<CaseListModel> GetCases(SKRect viewport, out int generation)
    {
        var currentSnapshot = Volatile.Read(ref snapshot);
        generation = currentSnapshot.Generation;

        var casesByX = currentSnapshot.CasesByX;
        var casesByY = currentSnapshot.CasesByY;
        // Both arrays have the same length, so checking one is enough.
        if (casesByX.Length == 0)
            return ArraySegment<CaseListModel>.Empty;

        // Taking the min and max of each axis gives ascending bounds for the band search even when
        // the rectangle's edges are reversed.
        var left = Math.Min(viewport.Left, viewport.Right);
        var right = Math.Max(viewport.Left, viewport.Right);
        var top = Math.Min(viewport.Top, viewport.Bottom);
        var bottom = Math.Max(viewport.Top, viewport.Bottom);

        // Each band is inclusive at both ends: from the first coordinate not below the low edge up
        // to, but not including, the first coordinate above the high edge. With X values [1,3,3,5]
        // and left = right = 3, xStart is 1 and xEndExclusive is 3, which selects the two entries
        // at 3.
        var xStart = FindLowerBound(casesByX, left, useXCoordinate: true);
        var xEndExclusive = FindUpperBound(casesByX, right, useXCoordinate: true);
        var yStart = FindLowerBound(casesByY, top, useXCoordinate: false);
        var yEndExclusive = FindUpperBound(casesByY, bottom, useXCoordinate: false);

        // Use the smaller coordinate band as the candidate stream, then verify the full rectangle.
        ReadOnlySpan<IndexedCase> viewportCandidates = xEndExclusive - xStart <= yEndExclusive - yStart
            ? casesByX.AsSpan(xStart, xEndExclusive - xStart)
            : casesByY.AsSpan(yStart, yEndExclusive - yStart);

        var matching = new List<IndexedCase>(viewportCandidates.Length);
        foreach (var candidate in viewportCandidates)
        {
            // The band only narrows one axis, so the candidate is checked against the other axis
            // here. The final result follows SKRect.Contains, not the inclusive band bounds.
            if (viewport.Contains(candidate.Coordinate))
                matching.Add(candidate);
        }

        // Puts matches back in the order they had in the sequence passed to Rebuild.
        matching.Sort((leftCase, rightCase) => leftCase.SourceIndex.CompareTo(rightCase.SourceIndex));

        var visibleCases = new List<CaseListModel>(matching.Count);
        foreach (var matchingCase in matching)
            visibleCases.Add(matchingCase.Model);

        return visibleCases;
    }

    /// <summary>
    /// Returns the first index whose coordinate is not less than value, or the array length if
    /// every coordinate is smaller. The array must be sorted on the same axis that useXCoordinate
    /// selects.
    /// </summary>
    private static int FindLowerBound(IndexedCase[] indexedCases, float value, bool useXCoordinate)
    {
        var low = 0;
        var high = indexedCases.Length;
        while (low < high)
        {
            var middle = low + ((high - low) / 2);
            var coordinate = useXCoordinate
                ? indexedCases[middle].Coordinate.X
                : indexedCases[middle].Coordinate.Y;
            if (coordinate.CompareTo(value) < 0)
                low = middle + 1;
            else
                high = middle;
        }

        return low;
    }

    /// <summary>
    /// Returns the first index whose coordinate is greater than value, so entries equal to value
    /// fall inside the range.
    /// </summary>
    private static int FindUpperBound(IndexedCase[] indexedCases, float value, bool useXCoordinate)
    {
        var low = 0;
        var high = indexedCases.Length;
        while (low < high)
        {
            var middle = low + ((high - low) / 2);
            var coordinate = useXCoordinate
                ? indexedCases[middle].Coordinate.X
                : indexedCases[middle].Coordinate.Y;
            if (coordinate.CompareTo(value) <= 0)
                low = middle + 1;
            else
                high = middle;
        }

        return low;
    }

    private readonly record struct IndexedCase(CaseListModel Model, SKPoint Coordinate, int SourceIndex);

    private sealed record Snapshot(IndexedCase[] CasesByX, IndexedCase[] CasesByY, int Generation);
}
