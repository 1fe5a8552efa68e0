/*
 * Classifies the last peak torque reading against an expected target torque as None, Void,
 * Accepted, AcceptedWithReview or rework-required under or over. The list overload takes only the
 * final record and passes its peak and unit to the scalar overload. The scalar overload parses the
 * recorded unit, converts the peak into the target's unit and compares it with bands around the
 * target. A second type pairs a missing-torque decision with an optional manual reading and the
 * matching completion comment.
 */
using LordaLin.Imms.Models;

namespace LordaLin.Imms.Utilities;

public static class BteLastTorqueEvaluator
{
    public static BteLastTorqueEvaluation? Evaluate(
        IReadOnlyList<SnapOnTorqueRecord>? records,
        SnapOnExpectedTorqueSelection target,
        SnapOnWrenchRangeInfo? wrenchRange = null)
    {
        // Returns null for a null or empty list, a null last record or a last record without a
        // peak; earlier records are never examined.
        if (records is not { Count: > 0 } ||
            records[^1]?.PeakTorque is not { } peak)
        {
            return null;
        }

        return Evaluate(peak, records[^1].TorqueUnit, target, wrenchRange);
    }

    public static BteLastTorqueEvaluation Evaluate(
        decimal peak,
        string? torqueUnit,
        SnapOnExpectedTorqueSelection target,
        SnapOnWrenchRangeInfo? wrenchRange = null)
    {
        var recordedUnitKnown = SnapOnTorqueUnitParser.TryParse(torqueUnit, out var recordedUnit);
        // A unit the parser rejects is shown as given but trimmed, or as empty when null.
        var displayUnit = recordedUnitKnown
            ? SnapOnTorqueUnitParser.ToDisplayString(recordedUnit)
            : torqueUnit?.Trim() ?? string.Empty;
        if (target is null || target.Kind == SnapOnExpectedTorqueSelectionKind.Absent)
        {
            // With no target, the status is None, the target value is 0 and the target unit is
            // null.
            return new(peak, displayUnit, BteLastTorqueStatus.None, 0M, null);
        }

        var targetDisplayUnit = SnapOnTorqueUnitParser.ToDisplayString(target.Unit);
        // Conversion needs a parsed unit, so an unknown unit gives Void, as do a blocked target
        // and a peak or target of zero or less.
        if (!recordedUnitKnown ||
            target.Kind == SnapOnExpectedTorqueSelectionKind.Blocked ||
            peak <= 0M ||
            target.Value <= 0M)
        {
            return new(peak, displayUnit, BteLastTorqueStatus.Void, target.Value, targetDisplayUnit);
        }

        var convertedPeak = SnapOnTorqueUnitConverter.Convert(peak, recordedUnit, target.Unit);
        // Decimal precision comes from the wrench's setting for the target unit, and falls back to
        // 2 when the range, its map or that unit's entry is missing.
        var precision = wrenchRange?.UnitPrecision is { } unitPrecision &&
            unitPrecision.TryGet(target.Unit, out var configuredPrecision)
                ? configuredPrecision
                : 2;
        var allowedDecimalPlaces = SnapOnWrenchTorqueQuantizer.GetAllowedDecimalPlaces(target.Value, precision);
        if (convertedPeak < target.Value)
        {
            // A reading just under target is accepted with review when both round to the same
            // value at the wrench's allowed decimal places; otherwise it needs rework (under).
            var status = Math.Round(convertedPeak, allowedDecimalPlaces, MidpointRounding.AwayFromZero) ==
                Math.Round(target.Value, allowedDecimalPlaces, MidpointRounding.AwayFromZero)
                    ? BteLastTorqueStatus.AcceptedWithReview
                    : BteLastTorqueStatus.ReworkRequiredUnder;
            // The result keeps the raw peak in its recorded unit, not the converted value used for
            // the comparison.
            return new(peak, displayUnit, status, target.Value, targetDisplayUnit);
        }

        // Accepted covers the target up to 3% above it. Example: target 50 passes readings from 50 to
        // 51.5.
        var maximum = target.Value * 1.03M;
        if (convertedPeak <= maximum)
        {
            return new(peak, displayUnit, BteLastTorqueStatus.Accepted, target.Value, targetDisplayUnit);
        }

        // Above 103% of target, a reading up to 106% is still accepted with review; beyond that it
        // needs rework (over). Example: target 50 is Accepted up to 51.5, AcceptedWithReview up to 53, ReworkRequiredOver above.
        var withinUpperTolerance = convertedPeak <= target.Value * 1.06M;
        return new(
            peak,
            displayUnit,
            withinUpperTolerance ? BteLastTorqueStatus.AcceptedWithReview : BteLastTorqueStatus.ReworkRequiredOver,
            target.Value,
            targetDisplayUnit);
    }
}

public readonly record struct BteMissingTorqueResult(
    BteMissingTorqueDecision Decision,
    SnapOnManualActualTorque? ManualActual = null)
{
    /// <summary>
    /// Only CompleteAnyway and ManualEntry have a comment text; every other decision yields null.
    /// </summary>
    public string? CompletionComment => Decision switch
    {
        BteMissingTorqueDecision.CompleteAnyway => AppResources.BteManualTorqueCompletionComment,
        BteMissingTorqueDecision.ManualEntry => AppResources.BteManualTorqueEntryCompletionComment,
        _ => null,
    };
}
