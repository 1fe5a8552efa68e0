/*
 * Decides which detected code or text the user picks from a live camera preview: by holding the
 * reticle on it (dwell), by an automatic stability timer when exactly one code is visible, or by
 * tapping it. Reset sets the mode and generation, and ProcessFrame and SelectCandidate ignore
 * frames from any other generation or mode. Each frame is filtered to eligible candidates, updates
 * the crowded-scene suppression, and is then matched against the reticle, the dwelling target, or
 * a lone automatic target. Timing state lives in the trackedTarget record, which each frame
 * replaces with a new copy. Complete latches completion, so every later call returns None until
 * Reset.
 */
namespace LordaLin.Imms.Utilities;

using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Platform-independent tracking and selection state for a live camera scanner generation.
/// </summary>
public sealed class CameraScannerSelectionEngine
{
    private CameraScannerMode mode;
    private long generation;
    /// <summary>
    /// The candidate being timed, or null; its method separates dwell timing from automatic timing.
    /// </summary>
    private TrackedTarget? trackedTarget;
    /// <summary>
    /// Set only by Complete and cleared only by Reset; Invalidate leaves it as it is.
    /// </summary>
    private bool completed;
    private bool automaticSelectionSuppressed;
    /// <summary>
    /// Timestamp of the first empty frame seen while suppressed; used to measure how long the
    /// preview has stayed empty.
    /// </summary>
    private TimeSpan? emptySceneSince;

    /// <summary>
    /// Whether automatic selection is suppressed until the physical preview momentarily becomes empty.
    /// </summary>
    public bool IsAutomaticSelectionSuppressed => automaticSelectionSuppressed;

    /// <summary>
    /// Starts a new platform analyzer generation.
    /// </summary>
    public void Reset(CameraScannerMode selectedMode, long selectedGeneration, bool preserveAutomaticSelectionSuppression = false)
    {
        mode = selectedMode;
        generation = selectedGeneration;
        trackedTarget = null;
        completed = false;

        // Keeping suppression across a restart stops a scene that was crowded before the restart
        // from being picked automatically right after it.
        if (!preserveAutomaticSelectionSuppression)
        {
            automaticSelectionSuppressed = false;
        }

        emptySceneSince = null;
    }

    /// <summary>
    /// Moves automatic tracking to the live generation while retaining stability across a slight preview restart.
    /// </summary>
    public void ContinueWithGeneration(CameraScannerMode selectedMode, long selectedGeneration)
    {
        // Progress is kept only while the session is open and the mode is unchanged; trackedTarget
        // is left as it is, so dwell time carries over to the new generation.
        if (completed || selectedMode != mode)
        {
            return;
        }

        generation = selectedGeneration;
    }

    /// <summary>
    /// Clears transient tracking without closing the scanner session.
    /// </summary>
    public void Invalidate()
    {
        // Mode, generation and completion are untouched, so later frames of the same generation
        // still count.
        trackedTarget = null;
        automaticSelectionSuppressed = false;
        emptySceneSince = null;
    }

    /// <summary>
    /// Processes one analyzer frame and reticle location.
    /// </summary>
    public CameraScannerDecision ProcessFrame(CameraScannerFrame frame, CameraScannerPoint reticle)
    {
        ArgumentNullException.ThrowIfNull(frame);
        // Frames from a stale generation, from another mode, or after completion produce no
        // decision and change no state.
        if (completed || frame.Generation != generation || frame.Mode != mode)
        {
            return CameraScannerDecision.None;
        }

        // The aspect ratio feeds distance, matching and release-radius checks; a value of zero or
        // less falls back to 1.
        previewAspectRatio = frame.PreviewAspectRatio > 0 ? frame.PreviewAspectRatio : 1;
        var candidates = GetEligibleCandidates(frame);
        // Suppression is updated before any target is chosen, so a crowded frame blocks automatic
        // selection in that same frame.
        UpdateAutomaticSelectionState(candidates, frame.Timestamp);
        var dwellingTarget = GetReticleTarget(candidates, reticle);
        if (dwellingTarget is not null)
        {
            // A text item inside a selectable row uses its own dwell constant; every other reticle
            // target uses the general dwell time.
            var requiredDuration = dwellingTarget.Kind == CameraScannerTargetKind.TextItem && dwellingTarget.IsInSelectableRow
                ? AppConstants.CameraScannerTextItemInRowDwell
                : AppConstants.CameraScannerTargetDwell;
            return TrackCandidate(dwellingTarget, frame.Timestamp, requiredDuration, CameraScannerCompletionMethod.Dwell, CameraScannerCandidateVisibility.GetVisibleCandidates(candidates, dwellingTarget.Id).Count);
        }

        // A dwell target that has left the reticle is held through the grace period instead of
        // handing control to automatic selection.
        if (trackedTarget?.Method == CameraScannerCompletionMethod.Dwell)
        {
            return HandleMissingTarget(candidates, frame.Timestamp, reticle);
        }

        if (automaticSelectionSuppressed)
        {
            // Automatic progress is discarded while suppressed; dwell progress is never cleared
            // here.
            if (trackedTarget?.Method == CameraScannerCompletionMethod.SingleCodeAutomatic)
            {
                trackedTarget = null;
            }

            return CameraScannerDecision.None;
        }

        var automaticTarget = GetSingleAutomaticTarget(candidates);
        if (automaticTarget is null)
        {
            return HandleMissingTarget(candidates, frame.Timestamp, reticle);
        }

        var stableDuration = automaticTarget.Kind == CameraScannerTargetKind.TextItem
            ? AppConstants.CameraScannerSingleTextStability
            : AppConstants.CameraScannerSingleBarcodeStability;

        var decision = TrackCandidate(automaticTarget, frame.Timestamp, stableDuration, CameraScannerCompletionMethod.SingleCodeAutomatic, CameraScannerCandidateVisibility.GetVisibleCandidates(candidates, automaticTarget.Id).Count);
        // Automatic tracking reports nothing while acquiring or counting; only a finished
        // selection is returned.
        if (decision.Selection is not null)
        {
            return decision;
        }

        return CameraScannerDecision.None;
    }

    /// <summary>
    /// Selects an on-screen candidate immediately.
    /// </summary>
    public CameraScannerDecision SelectCandidate(CameraScannerFrame frame, string candidateId)
    {
        ArgumentNullException.ThrowIfNull(frame);
        // A tap skips dwell timing and suppression, but still needs the same generation, the same
        // mode and a non-blank id.
        if (completed || frame.Generation != generation || frame.Mode != mode || string.IsNullOrWhiteSpace(candidateId))
        {
            return CameraScannerDecision.None;
        }

        var eligibleCandidates = GetEligibleCandidates(frame);

        // If ids repeat, the first eligible candidate with that id wins.
        var candidate = eligibleCandidates
            .FirstOrDefault(candidate => candidate.Id == candidateId);
        if (candidate is not null)
        {
            return Complete(candidate, CameraScannerCompletionMethod.Tap, CameraScannerCandidateVisibility.GetVisibleCandidates(eligibleCandidates, candidate.Id).Count);
        }

        return CameraScannerDecision.None;
    }

    private IReadOnlyList<CameraScannerCandidate> GetEligibleCandidates(CameraScannerFrame frame)
    {
        // A null candidate list becomes an empty array. Text needs a confidence of at least 0.5;
        // barcodes skip that check.
        return frame.Candidates?
                   .Where(candidate =>
                       candidate is not null &&
                       !string.IsNullOrWhiteSpace(candidate.Id) &&
                       !string.IsNullOrWhiteSpace(candidate.Value) &&
                       candidate.Bounds.Area > 0 &&
                       IsCandidateForMode(candidate) &&
                       (candidate.Kind is CameraScannerTargetKind.Barcode || candidate.Confidence >= 0.5))
                   .ToArray()
               ?? [];
    }

    private bool IsCandidateForMode(CameraScannerCandidate candidate)
    {
        // Barcode mode accepts only barcodes; any other mode accepts text items and text rows.
        return mode == CameraScannerMode.Barcode
            ? candidate.Kind == CameraScannerTargetKind.Barcode
            : candidate.Kind is CameraScannerTargetKind.TextItem or CameraScannerTargetKind.TextRow;
    }

    private void UpdateAutomaticSelectionState(IReadOnlyList<CameraScannerCandidate> candidates, TimeSpan timestamp)
    {
        // Text rows do not count toward crowding. Two barcodes in one frame suppress automatic
        // selection and restart the empty-scene timer.
        if (candidates.Count(candidate => candidate.Kind is CameraScannerTargetKind.Barcode or CameraScannerTargetKind.TextItem) > 1)
        {
            automaticSelectionSuppressed = true;
            emptySceneSince = null;
            return;
        }

        if (!automaticSelectionSuppressed)
        {
            emptySceneSince = null;
            return;
        }

        // An empty frame starts the timer only once. A non-empty frame with no running timer
        // leaves suppression on.
        if (candidates.Count == 0)
        {
            emptySceneSince ??= timestamp;
        }
        else if (emptySceneSince is null)
        {
            return;
        }

        // With grace G and the first empty frame at t=1s, a non-empty frame before 1s+G restarts
        // the wait, while any frame at or after 1s+G lifts suppression.
        if (timestamp - emptySceneSince.Value < AppConstants.CameraScannerCandidateGrace)
        {
            if (candidates.Count > 0)
            {
                emptySceneSince = null;
            }

            return;
        }

        automaticSelectionSuppressed = false;
        emptySceneSince = null;
    }

    private CameraScannerDecision TrackCandidate(
        CameraScannerCandidate candidate,
        TimeSpan timestamp,
        TimeSpan requiredDuration,
        CameraScannerCompletionMethod method,
        int visibleCandidateCount)
    {
        // A target that has been missing longer than the grace period is dropped, so it is
        // acquired again from zero.
        if (trackedTarget?.IsMissing == true && timestamp - trackedTarget.LastSeen > AppConstants.CameraScannerCandidateGrace)
        {
            trackedTarget = null;
        }

        var currentTarget = trackedTarget;
        // A different target or a different method restarts timing in Acquiring with progress 0.
        if (currentTarget is null || !IsSameTrackedCandidate(currentTarget, candidate, method))
        {
            trackedTarget = new TrackedTarget(candidate, timestamp, timestamp, requiredDuration, method, false);
            return new CameraScannerDecision(CameraScannerTargetState.Acquiring, candidate.Id, 0);
        }

        // The required time only grows, so a target that moves between the two dwell constants
        // keeps the longer one.
        requiredDuration = currentTarget.RequiredDuration > requiredDuration ? currentTarget.RequiredDuration : requiredDuration;
        // Only absence beyond the credit interval is charged. With LastSeen at 2.0s, now 2.5s and
        // an interval of 0.2s, StableSince moves 0.3s later, but only if the target was marked
        // missing.
        var missingDuration = timestamp - currentTarget.LastSeen - AppConstants.CameraScannerMaximumDwellCreditInterval;
        var stableSince = currentTarget.IsMissing && missingDuration > TimeSpan.Zero
            ? currentTarget.StableSince + missingDuration
            : currentTarget.StableSince;

        trackedTarget = currentTarget with
        {
            Candidate = candidate,
            StableSince = stableSince,
            LastSeen = timestamp,
            RequiredDuration = requiredDuration,
            IsMissing = false
        };

        // Elapsed time runs from the possibly shifted StableSince to this frame.
        var progress = GetProgress(timestamp - trackedTarget.StableSince, requiredDuration);
        if (progress < 1)
        {
            return new CameraScannerDecision(CameraScannerTargetState.Dwelling, candidate.Id, progress);
        }

        return Complete(candidate, method, visibleCandidateCount);
    }

    private CameraScannerDecision HandleMissingTarget(IReadOnlyList<CameraScannerCandidate> candidates, TimeSpan timestamp, CameraScannerPoint reticle)
    {
        if (trackedTarget is null)
        {
            return CameraScannerDecision.None;
        }

        // A released dwell target is dropped at once instead of waiting out the grace period.
        if (trackedTarget.Method == CameraScannerCompletionMethod.Dwell && IsTrackedTargetReleased(candidates, reticle))
        {
            trackedTarget = null;
            return CameraScannerDecision.None;
        }

        if (timestamp - trackedTarget.LastSeen > AppConstants.CameraScannerCandidateGrace)
        {
            trackedTarget = null;
            return CameraScannerDecision.None;
        }

        // While missing, dwell progress stays frozen at LastSeen minus StableSince.
        trackedTarget = trackedTarget with { IsMissing = true };

        // An automatic target that is missing shows no progress.
        if (trackedTarget.Method != CameraScannerCompletionMethod.Dwell)
        {
            return CameraScannerDecision.None;
        }

        return new CameraScannerDecision(
            CameraScannerTargetState.Dwelling,
            trackedTarget.Candidate.Id,
            GetProgress(trackedTarget.LastSeen - trackedTarget.StableSince, trackedTarget.RequiredDuration));
    }

    private static double GetProgress(TimeSpan elapsed, TimeSpan requiredDuration)
    {
        // A required time of zero or less counts as already satisfied.
        if (requiredDuration <= TimeSpan.Zero)
        {
            return 1;
        }

        // For example, 300ms of a 600ms requirement gives 0.5; negative elapsed time clamps to 0.
        return Math.Clamp(elapsed.TotalMilliseconds / requiredDuration.TotalMilliseconds, 0, 1);
    }

    private bool IsTrackedTargetReleased(IReadOnlyList<CameraScannerCandidate> candidates, CameraScannerPoint reticle)
    {
        // This runs only after GetReticleTarget found nothing under the reticle. A matching row
        // that is still visible counts as released, while a row that vanished waits out the grace
        // period.
        if (trackedTarget!.Candidate.Kind == CameraScannerTargetKind.TextRow)
        {
            return candidates.Any(candidate => IsSameTrackedCandidate(trackedTarget, candidate, CameraScannerCompletionMethod.Dwell));
        }

        // Any other target is released when the reticle leaves its release radius, or rests on
        // another drawn candidate that does not match it.
        return !IsWithinTrackedTargetReleaseArea(trackedTarget.Candidate.TargetBounds, reticle) ||
               candidates.Any(candidate =>
                   IsDrawnFor(trackedTarget, candidate) &&
                   candidate.TargetBounds.Contains(reticle) &&
                   !IsSameTrackedCandidate(trackedTarget, candidate, CameraScannerCompletionMethod.Dwell));
    }

    private bool IsSameTrackedCandidate(TrackedTarget currentTarget, CameraScannerCandidate candidate, CameraScannerCompletionMethod method)
    {
        // A candidate counts as the same target only under the same method; the matcher uses the
        // current aspect ratio.
        return currentTarget.Method == method && CameraScannerCandidateMatcher.IsSameTarget(currentTarget.Candidate, candidate, previewAspectRatio);
    }

    private static CameraScannerCandidate? GetSingleAutomaticTarget(IReadOnlyList<CameraScannerCandidate> candidates)
    {
        // Two matches are enough to tell one code from several, and any visible text row blocks
        // automatic selection.
        var codeCandidates = candidates
            .Where(candidate => candidate.Kind is CameraScannerTargetKind.Barcode or CameraScannerTargetKind.TextItem)
            .Take(2)
            .ToArray();
        if (codeCandidates.Length != 1 || candidates.Any(candidate => candidate.Kind == CameraScannerTargetKind.TextRow))
        {
            return null;
        }

        return codeCandidates[0];
    }

    private CameraScannerCandidate? GetReticleTarget(IReadOnlyList<CameraScannerCandidate> candidates, CameraScannerPoint reticle)
    {
        // Rows are considered only while dwelling on text, and only rows with the tracked target's
        // RowId that contain the reticle.
        var visibleRowId = trackedTarget is { Method: CameraScannerCompletionMethod.Dwell, Candidate.Kind: CameraScannerTargetKind.TextItem or CameraScannerTargetKind.TextRow }
            ? trackedTarget.Candidate.RowId
            : null;
        var textRowCandidate = GetUniqueTarget(
            candidates.Where(candidate =>
                candidate.Kind == CameraScannerTargetKind.TextRow &&
                visibleRowId != null &&
                candidate.RowId == visibleRowId &&
                candidate.TargetBounds.Contains(reticle)),
            candidate => candidate.TargetBounds.Center.DistanceTo(reticle));
        if (textRowCandidate is not null)
        {
            return textRowCandidate;
        }

        // The tracked code or item is kept first, so the reticle drifting near a neighbour does
        // not restart dwell timing.
        if (trackedTarget is { Method: CameraScannerCompletionMethod.Dwell, Candidate.Kind: CameraScannerTargetKind.Barcode or CameraScannerTargetKind.TextItem } currentTarget)
        {
            var sameTarget = candidates
                .Where(candidate => IsSameTrackedCandidate(currentTarget, candidate, CameraScannerCompletionMethod.Dwell))
                .OrderBy(candidate => currentTarget.Candidate.Bounds.Center.DistanceTo(candidate.Bounds.Center))
                .FirstOrDefault();
            if (sameTarget is not null && KeepsTrackedTarget(currentTarget, sameTarget, candidates, reticle))
            {
                return sameTarget;
            }
        }

        // Otherwise the nearest non-row candidate under the reticle is used, unless another one is
        // nearly as close.
        return GetUniqueTarget(
            candidates.Where(candidate => candidate.Kind != CameraScannerTargetKind.TextRow && candidate.TargetBounds.Contains(reticle)),
            candidate => candidate.TargetBounds.Center.DistanceTo(reticle));
    }

    private bool KeepsTrackedTarget(
        TrackedTarget currentTarget,
        CameraScannerCandidate currentCandidate,
        IReadOnlyList<CameraScannerCandidate> candidates,
        CameraScannerPoint reticle)
    {
        if (currentCandidate.TargetBounds.Contains(reticle))
        {
            return true;
        }

        // Outside its bounds, the target is kept only while it is not missing and the reticle
        // stays within its release radius.
        if (currentTarget.IsMissing || !IsWithinTrackedTargetReleaseArea(currentCandidate.TargetBounds, reticle))
        {
            return false;
        }

        // Even then, another drawn candidate under the reticle takes over.
        return !candidates.Any(candidate =>
            candidate.Id != currentCandidate.Id &&
            IsDrawnFor(currentTarget, candidate) &&
            candidate.TargetBounds.Contains(reticle));
    }

    private static bool IsDrawnFor(TrackedTarget currentTarget, CameraScannerCandidate candidate)
    {
        // Rows compete only when they are the tracked target's own row; every non-row candidate
        // counts.
        return candidate.Kind != CameraScannerTargetKind.TextRow ||
               candidate.RowId != null && candidate.RowId == currentTarget.Candidate.RowId;
    }

    private bool IsWithinTrackedTargetReleaseArea(CameraScannerRect bounds, CameraScannerPoint reticle)
    {
        // The radius is twice the larger of the aspect-scaled width and the height, capped at
        // 0.25. A width of 0.05 at aspect 2 with a height of 0.08 gives 0.2; a width of 0.2 gives
        // 0.8, capped to 0.25.
        var releaseRadius = Math.Min(Math.Max(bounds.Width * previewAspectRatio, bounds.Height) * 2, 0.25);
        return bounds.Center.DistanceTo(reticle, previewAspectRatio) <= releaseRadius;
    }

    private CameraScannerCandidate? GetUniqueTarget(
        IEnumerable<CameraScannerCandidate> candidates,
        Func<CameraScannerCandidate, double> distanceSelector)
    {
        var nearestCandidates = candidates
            .OrderBy(distanceSelector)
            .Take(2)
            .ToArray();
        // Nothing in range yields null.
        if (nearestCandidates.Length == 0)
        {
            return null;
        }

        if (nearestCandidates.Length == 1)
        {
            return nearestCandidates[0];
        }

        var nearestDistance = distanceSelector(nearestCandidates[0]);
        // The result must be clear: distances 0.10 and 0.12 pick the first, while 0.10 and 0.11
        // differ by under 0.015 and give null.
        if (distanceSelector(nearestCandidates[1]) - nearestDistance > 0.015)
        {
            return nearestCandidates[0];
        }

        return null;
    }

    private CameraScannerDecision Complete(CameraScannerCandidate candidate, CameraScannerCompletionMethod method, int visibleCandidateCount)
    {
        // Completion is latched before the result is built; the selected value is trimmed.
        completed = true;
        var selection = new CameraScannerSelection(candidate.Value.Trim(), candidate.Kind, method, visibleCandidateCount);

        return new CameraScannerDecision(CameraScannerTargetState.Succeeded, candidate.Id, 1, selection);
    }

    /// <summary>
    /// Written by ProcessFrame only; SelectCandidate uses whatever value the last processed frame
    /// left.
    /// </summary>
    private double previewAspectRatio = 1;

    /// <summary>
    /// StableSince marks when counted time began, LastSeen the last frame that showed the target,
    /// and IsMissing that it was absent on a later frame.
    /// </summary>
    private sealed record TrackedTarget(
        CameraScannerCandidate Candidate,
        TimeSpan StableSince,
        TimeSpan LastSeen,
        TimeSpan RequiredDuration,
        CameraScannerCompletionMethod Method,
        bool IsMissing);
}
