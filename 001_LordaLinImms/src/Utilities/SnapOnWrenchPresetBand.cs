
/*
 * Turns a target torque and an optional wrench range into an alert band for a wrench preset, or
 * into an out-of-range or invalid result. BuildTorqueBand converts the range limits from the
 * wrench's native unit into the target unit and rejects targets outside them. It then rounds the
 * target to a supported precision and places the band from 90% to 104% of that rounded value. The
 * quantizer sets the final decimal places and decides whether the band fits the wrench. The result
 * carries the band together with the quantized wrench limits.
 */
namespace LordaLin.Imms.Utilities;

/// <summary>
/// Zero fields mean "not applicable" for the kind. On OutOfRange the band is zero and ClampedTarget
/// holds the violated quantized wrench limit, or zero for a non-positive target. On Invalid only
/// OriginalTarget, Unit and FailureMessage carry meaning.
/// </summary>
public sealed record SnapOnWrenchPresetBandResult(
    SnapOnWrenchPresetBandKind Kind,
    decimal MinTorque = 0m,
    decimal MaxTorque = 0m,
    SnapOnWrenchPresetBandDirection? Direction = null,
    decimal WrenchMin = 0m,
    decimal WrenchMax = 0m,
    decimal ClampedTarget = 0m,
    decimal OriginalTarget = 0m,
    SnapOnTorqueUnit Unit = SnapOnTorqueUnit.FootPound,
    string? FailureMessage = null);

public static class SnapOnWrenchPresetBand
{
    public const decimal DefaultBandFraction = 0.10m;

    public const decimal UpperAlertBandFraction = 0.04m;

    /// <summary>
    /// Fraction of the quantized wrench maximum above which the upper alert bound is cut off.
    /// </summary>
    public const decimal WrenchRangeMaxCapFraction = 1.10m;

    public static SnapOnWrenchPresetBandResult BuildTorqueBand(
        decimal target,
        SnapOnTorqueUnit targetUnit,
        SnapOnWrenchRangeInfo? range)
    {
        // A zero or negative target is reported as BelowMin only when the range has a positive
        // minimum, the target unit is a defined enum value and the native unit parses; every other
        // case is Invalid.
        if (target <= decimal.Zero)
        {
            if (range?.MinTorque is > decimal.Zero &&
                Enum.IsDefined(targetUnit) &&
                SnapOnTorqueUnitParser.TryParse(range.NativeUnit, out var rangeUnit))
            {
                return new SnapOnWrenchPresetBandResult(
                    SnapOnWrenchPresetBandKind.OutOfRange,
                    MinTorque: decimal.Zero,
                    MaxTorque: decimal.Zero,
                    Direction: SnapOnWrenchPresetBandDirection.BelowMin,
                    WrenchMin: decimal.Zero,
                    WrenchMax: decimal.Zero,
                    ClampedTarget: decimal.Zero,
                    OriginalTarget: target,
                    Unit: targetUnit);
            }

            return new SnapOnWrenchPresetBandResult(
                SnapOnWrenchPresetBandKind.Invalid,
                MinTorque: decimal.Zero,
                MaxTorque: decimal.Zero,
                Direction: null,
                WrenchMin: decimal.Zero,
                WrenchMax: decimal.Zero,
                ClampedTarget: decimal.Zero,
                OriginalTarget: target,
                Unit: targetUnit,
                FailureMessage: AppResources.BtePushExpectedTorqueInvalid);
        }

        // A limit stays null when there is no range, its native unit fails to parse, or the limit
        // is missing or not positive, which turns off that side of the range checks below.
        decimal? rangeMin = null;
        decimal? rangeMax = null;
        if (range is not null &&
            SnapOnTorqueUnitParser.TryParse(range.NativeUnit, out var nativeUnit))
        {
            if (range.MinTorque is > decimal.Zero)
            {
                rangeMin = SnapOnTorqueUnitConverter.Convert(
                    range.MinTorque.Value,
                    nativeUnit,
                    targetUnit);
            }

            if (range.MaxTorque is > decimal.Zero)
            {
                rangeMax = SnapOnTorqueUnitConverter.Convert(
                    range.MaxTorque.Value,
                    nativeUnit,
                    targetUnit);
            }
        }

        // The reported wrench limits are always rounded to two places, independent of the range's
        // unit precision used for the band itself.
        var wrenchMin = rangeMin is > decimal.Zero
            ? SnapOnWrenchTorqueQuantizer.QuantizeWrenchBound(rangeMin.Value, 2)
            : decimal.Zero;
        var wrenchMax = rangeMax is > decimal.Zero
            ? SnapOnWrenchTorqueQuantizer.QuantizeWrenchBound(rangeMax.Value, 2)
            : decimal.Zero;

        // The comparisons use the unrounded converted limits, while ClampedTarget reports the
        // rounded ones; the maximum is tested first, so it takes precedence if both checks would
        // fail.
        if (rangeMax is > decimal.Zero && target > rangeMax.Value)
        {
            return new SnapOnWrenchPresetBandResult(
                SnapOnWrenchPresetBandKind.OutOfRange,
                MinTorque: decimal.Zero,
                MaxTorque: decimal.Zero,
                Direction: SnapOnWrenchPresetBandDirection.AboveMax,
                WrenchMin: wrenchMin,
                WrenchMax: wrenchMax,
                ClampedTarget: wrenchMax,
                OriginalTarget: target,
                Unit: targetUnit);
        }

        if (rangeMin is > decimal.Zero && target < rangeMin.Value)
        {
            return new SnapOnWrenchPresetBandResult(
                SnapOnWrenchPresetBandKind.OutOfRange,
                MinTorque: decimal.Zero,
                MaxTorque: decimal.Zero,
                Direction: SnapOnWrenchPresetBandDirection.BelowMin,
                WrenchMin: wrenchMin,
                WrenchMax: wrenchMax,
                ClampedTarget: wrenchMin,
                OriginalTarget: target,
                Unit: targetUnit);
        }

        // The range's per-unit precision table is used when it has an entry for the target unit;
        // otherwise two decimal places apply.
        var maxPrecisionDecimalPlaces = range?.UnitPrecision?.TryGet(targetUnit, out var rangePrecision) == true
            ? rangePrecision
            : 2;

        var rawMin = rangeMin is > decimal.Zero
            ? SnapOnWrenchTorqueQuantizer.QuantizeWrenchMinFloor(rangeMin.Value, maxPrecisionDecimalPlaces)
            : decimal.Zero;
        // First pass: the provisional band decides how many decimal places the target needs, and
        // the target is then rounded toward a supported value. Example: target 50 with no range
        // minimum gives a band of 45 to 52.
        var rawMax = Math.Max(rawMin, target * 0.90m);
        var rawMaxUpper = target * 1.04m;
        var displayValue = SnapOnWrenchTorqueQuantizer.RoundTargetTowardSupported(
            target,
            SnapOnWrenchTorqueQuantizer.GetBandDecimalPlaces(
                rawMax,
                target,
                rawMaxUpper,
                maxPrecisionDecimalPlaces),
            rangeMax ?? decimal.Zero);
        // The band is rebuilt around the rounded target so the bounds match the displayed value; a
        // range minimum raises the lower bound, e.g. minimum 47 with target 50 gives 47 instead of
        // 45.
        rawMax = Math.Max(rawMin, displayValue * 0.90m);
        rawMaxUpper = displayValue * 1.04m;

        // Applied only when a wrench maximum is known; e.g. a wrench maximum of 20 cuts an upper
        // bound of 23 down to 22.
        if (wrenchMax > decimal.Zero)
        {
            var rangeCapUpper = wrenchMax * WrenchRangeMaxCapFraction;
            if (rawMaxUpper > rangeCapUpper)
            {
                rawMaxUpper = rangeCapUpper;
            }
        }

        // A floored range minimum above the rounded target would otherwise put the lower bound
        // over the target; this keeps lower bound <= target.
        if (rawMax > displayValue)
        {
            rawMax = displayValue;
        }

        // The quantizer rounds all three bounds and fails when they cannot be set on this wrench;
        // its outputs become MinTorque, ClampedTarget and MaxTorque in the success result.
        if (!SnapOnWrenchTorqueQuantizer.TryQuantizeBand(
                rawMax,
                displayValue,
                rawMaxUpper,
                rawMin,
                wrenchMax,
                out var alertMin,
                out var alertMax,
                out var alertMaxUpper,
                maxPrecisionDecimalPlaces,
                rangeMax ?? decimal.Zero))
        {
            return new SnapOnWrenchPresetBandResult(
                SnapOnWrenchPresetBandKind.Invalid,
                MinTorque: decimal.Zero,
                MaxTorque: decimal.Zero,
                Direction: null,
                WrenchMin: decimal.Zero,
                WrenchMax: decimal.Zero,
                ClampedTarget: decimal.Zero,
                OriginalTarget: target,
                Unit: targetUnit,
                FailureMessage: AppResources.BtePushExpectedTorqueOutsideWrenchRange);
        }

        return new SnapOnWrenchPresetBandResult(
            SnapOnWrenchPresetBandKind.Success,
            MinTorque: alertMin,
            MaxTorque: alertMaxUpper,
            Direction: null,
            WrenchMin: wrenchMin,
            WrenchMax: wrenchMax,
            ClampedTarget: alertMax,
            OriginalTarget: target,
            Unit: targetUnit);
    }
}
