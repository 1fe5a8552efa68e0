/*
 * Exercises the Utilities task decorators, one cost calculation and the camera scanner's matching,
 * selection and text-candidate building, each test on its own small inputs with no started
 * program. The task tests count runs through a captured counter and hold the first run open with a
 * TaskCompletionSource, so a decorated call can be observed while another is still running.
 */
using LordaLin.Imms.Utilities;
using Xunit;

namespace LordaLin.Imms.Tests;

public class RulesTests
{
    [Fact]
    public async System.Threading.Tasks.Task SynchronizedTaskNoWait_SkipsCallsWhileARunIsInProgress()
    {
        var runs = 0;
        var gate = new TaskCompletionSource();
        Func<CancellationToken, System.Threading.Tasks.Task> save = async _ => { runs++; await gate.Task; };
        var decorated = save.SynchronizedTaskNoWait();

        // The first call stays pending on the gate, so the second call arrives while a run is in
        // progress and comes back already completed without running the delegate again.
        var first = decorated(default);
        var second = decorated(default);
        Assert.True(second.IsCompleted);
        Assert.Equal(1, runs);

        // Releasing the gate lets the first run finish; the call after it starts a fresh run,
        // which brings the count to 2.
        gate.SetResult();
        await first;
        await decorated(default);
        Assert.Equal(2, runs);

        // A failed run frees the gate for the next call.
        Func<CancellationToken, System.Threading.Tasks.Task> failing = _ => throw new InvalidOperationException();
        var decoratedFailing = failing.SynchronizedTaskNoWait();
        // Both calls must throw: if the failed run kept the gate closed, the second call would
        // return a completed task instead of rethrowing.
        await Assert.ThrowsAsync<InvalidOperationException>(() => decoratedFailing(default));
        await Assert.ThrowsAsync<InvalidOperationException>(() => decoratedFailing(default));
    }

    [Fact]
    public async System.Threading.Tasks.Task MemoizeTask_ReusesTheTaskAndRetriesAfterAFailure()
    {
        var runs = 0;
        // Throws on the first run only (++runs is 1), then returns true, so the test sees one
        // failure followed by successes.
        Func<CancellationToken, Task<bool>> open = _ => System.Threading.Tasks.Task.FromResult(++runs == 1 ? throw new InvalidOperationException() : true);
        var decorated = open.MemoizeTask();

        await Assert.ThrowsAsync<InvalidOperationException>(() => decorated(default));
        // The failed task is not kept: this call runs the delegate again (runs becomes 2), and the
        // next call reuses its result, leaving runs at 2.
        Assert.True(await decorated(default));
        Assert.True(await decorated(default));
        Assert.Equal(2, runs);
    }

    [Fact]
    public void ResourceUsageCost_KeepsAFractionalPerSkuAmount()
    {
        // A catalogue item priced 10.00 per SKU of half a unit: three units cost 60.00.
        var usage = new LordaLin.Imms.Models.ResourceUsageUpdateModel { ResourceAmount = 3 };
        // The expected 60 comes from 3 ÷ 0.5 = 6 SKUs at 10 each.
        usage.SetAssetModel(new LordaLin.Imms.Data.Entities.AssetModel { Id = 1, AvgPrice = new() { Amount = 10m }, PerSKUAmount = 0.5m });

        Assert.Equal(60m, usage.CostAmount);
    }

    /// <summary>
    /// Every candidate carries the id "id", which is the id the selection test passes to
    /// SelectCandidate.
    /// </summary>
    static CameraScannerCandidate Candidate(string value, CameraScannerRect bounds, CameraScannerTargetKind kind = CameraScannerTargetKind.Barcode) =>
        new("id", value, kind, bounds, 1, null, false, default);

    [Fact]
    public void CameraScannerCandidateMatcher_MatchesSameTextByOverlapOrNearCentre()
    {
        var target = Candidate("ABC", new CameraScannerRect(0.1, 0.1, 0.2, 0.1));

        // Surrounding spaces in the text and a shift of 0.02 along the first coordinate, which
        // keeps the boxes overlapping, still count as the same target.
        Assert.True(CameraScannerCandidateMatcher.IsSameTarget(target, Candidate(" ABC ", new CameraScannerRect(0.12, 0.1, 0.2, 0.1))));
        // No overlap, but the centre moved less than 15% of the width.
        Assert.True(CameraScannerCandidateMatcher.IsSameTarget(target, Candidate("ABC", new CameraScannerRect(0.1, 0.21, 0.2, 0.1))));
        Assert.False(CameraScannerCandidateMatcher.IsSameTarget(target, Candidate("ABC", new CameraScannerRect(0.6, 0.6, 0.2, 0.1))));
        // Same box but different text, and below, same text and box but a different kind: neither
        // is the same target.
        Assert.False(CameraScannerCandidateMatcher.IsSameTarget(target, Candidate("ABD", new CameraScannerRect(0.1, 0.1, 0.2, 0.1))));
        Assert.False(CameraScannerCandidateMatcher.IsSameTarget(target, Candidate("ABC", new CameraScannerRect(0.1, 0.1, 0.2, 0.1), CameraScannerTargetKind.TextItem)));
    }

    [Fact]
    public void CameraScannerSelectionEngine_AfterInvalidate_StillTakesATap()
    {
        var engine = new CameraScannerSelectionEngine();
        engine.Reset(CameraScannerMode.Barcode, 1);
        var frame = new CameraScannerFrame(TimeSpan.Zero, 1, CameraScannerMode.Barcode, 1, [Candidate("ABC", new CameraScannerRect(0.1, 0.1, 0.2, 0.1))]);

        // Invalidate clears the tracking; the session stays open.
        engine.Invalidate();

        // SelectCandidate finds the frame's candidate by the id "id" and returns it as the
        // selection.
        Assert.Equal("ABC", engine.SelectCandidate(frame, "id").Selection?.Value);
    }

    [Fact]
    public void CameraScannerTextCandidateBuilder_OffersARowOnlyForHorizontalLines()
    {
        var row = new CameraScannerRect(0.1, 0.1, 0.6, 0.1);
        CameraScannerTextItem[] horizontal =
        [
            new("PUMP", new CameraScannerRect(0.1, 0.1, 0.2, 0.1), 0.9),
            new("-", new CameraScannerRect(0.32, 0.1, 0.05, 0.1), 0.8),
            new("12", new CameraScannerRect(0.4, 0.1, 0.2, 0.1), 0.7),
            new("X", new CameraScannerRect(0.65, 0.1, 0.05, 0.1), 0.3),
        ];

        // The last argument is the row's box, which the row candidate keeps as its target bounds.
        var candidates = CameraScannerTextCandidateBuilder.Build("line", horizontal, row);

        // Punctuation and low-confidence items never become item targets.
        Assert.Equal(["PUMP", "12"], candidates.Where(it => it.Kind == CameraScannerTargetKind.TextItem).Select(it => it.Value));
        var rowCandidate = Assert.Single(candidates, it => it.Kind == CameraScannerTargetKind.TextRow);
        Assert.Equal("PUMP - 12", rowCandidate.Value);
        // 0.7 is the lowest confidence among the three items the row text joins.
        Assert.Equal(0.7, rowCandidate.Confidence);
        Assert.Equal(row, rowCandidate.TargetBounds);

        CameraScannerTextItem[] vertical =
        [
            new("PUMP", new CameraScannerRect(0.1, 0.1, 0.1, 0.2), 0.9),
            new("12", new CameraScannerRect(0.1, 0.4, 0.1, 0.2), 0.9),
        ];
        // These items are stacked vertically rather than side by side, so text items may come out
        // but no row candidate does.
        Assert.DoesNotContain(CameraScannerTextCandidateBuilder.Build("line", vertical, row), it => it.Kind == CameraScannerTargetKind.TextRow);
    }
}
