namespace LordaLin.Imms.Utilities;

/// <summary>
/// Shared quantization for Snap-on wrench SDK torque targets and tolerance bands.
/// All values are in the SDK's configured Torque Unit, matching LCD and API readings.
/// </summary>
public static class SnapOnWrenchTorqueQuantizer
{
    /// <summary>The Snap-on iTorque LCD displays at most 5 numeric characters per torque reading.</summary>
    public const int MaxProtocolCharacters = 5;

    /// <summary>Default wrench SDK unit decimal precision when calibration and config omit it.</summary>
    public const int DefaultUnitDecimalPlaces = 2;

    /// <summary>
    /// Maximum decimals for which the floored value still fits the protocol character limit.
    /// </summary>
    public static int GetAllowedDecimalPlaces(decimal value, int unitDecimalPlaces = DefaultUnitDecimalPlaces)
    {
        // Caps the decimal places at 3 and then at the magnitude tier. For example, 12.345 allows
        // at most 2 decimals and 150 allows at most 1.
        var decimalPlaces = Math.Clamp(unitDecimalPlaces, 0, 3);
        decimalPlaces = Math.Min(decimalPlaces, GetMagnitudeDecimalLimit(value));

        // Drops one decimal at a time until the floored magnitude fits the display. The sign is
        // ignored, so a negative value is checked by its magnitude alone.
        while (decimalPlaces > 0 && !FitsProtocolCharacterLimit(Floor(Math.Abs(value), decimalPlaces)))
            decimalPlaces--;

        return decimalPlaces;
    }

    /// <summary>
    /// Uses the same decimal depth as the target when min/max share that whole-unit tier; otherwise lower depth.
    /// </summary>
    public static int GetBandDecimalPlaces(
        decimal minTorque,
        decimal targetTorque,
        decimal maxTorque,
        int unitDecimalPlaces = DefaultUnitDecimalPlaces)
    {
        // Every value in the band must share one depth, so the smallest magnitude limit among min,
        // target and max wins. For example, min 9.5 and max 105 give 1 decimal.
        var decimalPlaces = Math.Clamp(unitDecimalPlaces, 0, 3);
        decimalPlaces = Math.Min(decimalPlaces, GetMagnitudeDecimalLimit(minTorque));
        decimalPlaces = Math.Min(decimalPlaces, GetMagnitudeDecimalLimit(targetTorque));
        decimalPlaces = Math.Min(decimalPlaces, GetMagnitudeDecimalLimit(maxTorque));

        // Reduce precision until floored min/max and rounded target fit the display.
        while (decimalPlaces > 0 &&
               (!FitsProtocolCharacterLimit(Floor(Math.Abs(minTorque), decimalPlaces)) ||
                !FitsProtocolCharacterLimit(Round(Math.Abs(targetTorque), decimalPlaces)) ||
                !FitsProtocolCharacterLimit(Floor(Math.Abs(maxTorque), decimalPlaces))))
        {
            decimalPlaces--;
        }

        return decimalPlaces;
    }

    /// <summary>
    /// For example, Floor(12.349, 2) gives 1234.9, floors to 1234 and returns 12.34. Negative
    /// values floor away from zero.
    /// </summary>
    public static decimal Floor(decimal value, int decimalPlaces)
    {
        var scale = GetScale(decimalPlaces);
        return Math.Floor(value * scale) / scale;
    }

    public static decimal Ceiling(decimal value, int decimalPlaces)
    {
        var scale = GetScale(decimalPlaces);
        return Math.Ceiling(value * scale) / scale;
    }

    /// <summary>
    /// Uses banker's rounding, so Round(2.345, 2) is 2.34 and not 2.35.
    /// </summary>
    public static decimal Round(decimal value, int decimalPlaces) =>
        Math.Round(value, decimalPlaces, MidpointRounding.ToEven);

    /// <summary>
    /// Prefer a target at or above calibration (ceiling), without exceeding the tool limit when one is known.
    /// </summary>
    public static decimal RoundTargetTowardSupported(decimal target, int decimalPlaces, decimal toolMax)
    {
        // The tool limit only applies when it is positive. A zero or negative toolMax always takes
        // the ceiling.
        var upper = Ceiling(target, decimalPlaces);
        if (toolMax > decimal.Zero && upper > toolMax)
            return Floor(target, decimalPlaces);
        return upper;
    }

    /// <summary>
    /// Round a torque limit for the wire using allowed decimals (same rules as target band, minus target bias).
    /// </summary>
    public static decimal QuantizeWrenchBound(decimal value, int decimalPlaces = DefaultUnitDecimalPlaces)
    {
        var places = GetAllowedDecimalPlaces(value, decimalPlaces);
        return Round(value, places);
    }

    /// <summary>Ceiling QC/API minimum at allowed precision (callers may still clamp to tool minimum).</summary>
    public static decimal QuantizeWrenchMinFloor(decimal value, int unitDecimalPlaces = DefaultUnitDecimalPlaces)
    {
        var places = GetAllowedDecimalPlaces(value, unitDecimalPlaces);
        // The value is rounded to the unit precision first, so noise from float input cannot push
        // the ceiling up a whole quantum. For example, 5.0000001 at 2 places becomes 5.00, not
        // 5.01.
        return Ceiling(Round(value, Math.Clamp(unitDecimalPlaces, 0, 3)), places);
    }

    /// <summary>
    /// Adds 10% headroom above the wrench rating. For example, wrenchMax 80 gives a cap of 88.0.
    /// </summary>
    public static decimal ComputeSdkMaxTorqueCap(decimal wrenchMax, int decimalPlaces) =>
        Round(wrenchMax + (wrenchMax * 0.1m), decimalPlaces);

    /// <summary>
    /// Produces SDK-safe min, target, and max from raw field values.
    /// Fixes fractional overflow before rounding and keeps target strictly inside the band.
    /// </summary>
    public static bool TryQuantizeBand(
        decimal minTorque,
        decimal targetTorque,
        decimal maxTorque,
        decimal wrenchMin,
        decimal wrenchMax,
        out decimal quantizedMin,
        out decimal quantizedTarget,
        out decimal quantizedMax,
        int unitDecimalPlaces = DefaultUnitDecimalPlaces,
        decimal targetToolMax = 0m)
    {
        quantizedMin = default;
        quantizedTarget = default;
        quantizedMax = default;

        // A zero or negative target or max can never form a valid band. The min is not checked
        // here and may be zero.
        if (targetTorque <= decimal.Zero || maxTorque <= decimal.Zero)
            return false;

        var decimalPlaces = GetBandDecimalPlaces(minTorque, targetTorque, maxTorque, unitDecimalPlaces);
        var quantum = GetQuantum(decimalPlaces);

        // A zero wrenchMax means no rating is known, so no cap is applied.
        var sdkCap = wrenchMax > decimal.Zero
            ? ComputeSdkMaxTorqueCap(wrenchMax, decimalPlaces)
            : (decimal?)null;

        var cappedMax = maxTorque;
        if (sdkCap is > decimal.Zero && cappedMax > sdkCap.Value)
            cappedMax = sdkCap.Value;

        // The max is floored so the band never grows past the raw limit. The second cap check
        // covers the case where the floor still lands above the cap.
        quantizedMax = Floor(cappedMax, decimalPlaces);
        if (sdkCap is > decimal.Zero && quantizedMax > sdkCap.Value)
            quantizedMax = sdkCap.Value;

        // The min is ceiled so the band never widens below the raw limit. A known wrench minimum
        // then lifts it.
        quantizedMin = Ceiling(minTorque, decimalPlaces);
        if (wrenchMin > decimal.Zero)
        {
            var minFloor = Round(wrenchMin, decimalPlaces);
            if (quantizedMin < minFloor)
                quantizedMin = minFloor;
        }

        var targetCap = targetToolMax > decimal.Zero ? targetToolMax : wrenchMax;
        quantizedTarget = RoundTargetTowardSupported(targetTorque, decimalPlaces, targetCap);

        // The target takes priority over the min, so the min is pulled down to meet the target.
        if (quantizedMin > quantizedTarget)
            quantizedMin = quantizedTarget;

        // The target must stay strictly below the max. For example, target 10.00 with max 10.00
        // moves the max to 10.01, unless that would pass the cap, in which case the target drops
        // to 9.99.
        if (quantizedMax <= quantizedTarget)
        {
            var withGap = quantizedTarget + quantum;
            if (sdkCap is > decimal.Zero && withGap > sdkCap.Value)
            {
                quantizedTarget = quantizedMax - quantum;
                if (quantizedTarget < quantizedMin)
                    return false;
            }
            else
            {
                quantizedMax = withGap;
            }
        }

        if (quantizedTarget < quantizedMin)
            quantizedTarget = quantizedMin;

        // This runs after the target is lifted to the min, so a min at or above the max shows up
        // in the final check below.
        if (quantizedTarget >= quantizedMax)
            quantizedTarget = quantizedMax - quantum;

        if (quantizedMin > quantizedTarget || quantizedTarget >= quantizedMax || quantizedMax <= quantizedMin)
            return false;

        // The last gate is the display width, since the SDK rejects readings longer than 5
        // characters.
        return FitsProtocolCharacterLimit(quantizedMin) &&
               FitsProtocolCharacterLimit(quantizedTarget) &&
               FitsProtocolCharacterLimit(quantizedMax);
    }

    /// <summary>Format for logs and adapter calls using minimal culture-specific decimals.</summary>
    public static string Format(decimal value) =>
        value.ToString("0.####", CultureInfo.CurrentCulture);

    /// <summary>
    /// Measures the current-culture double text, so a decimal separator and a minus sign both
    /// count. For example, "1234.5" has 6 characters and does not fit.
    /// </summary>
    public static bool FitsProtocolCharacterLimit(decimal value) =>
        Convert.ToDouble(value).ToString(CultureInfo.CurrentCulture).Length <= MaxProtocolCharacters;

    private static int GetMagnitudeDecimalLimit(decimal value)
    {
        var magnitude = Math.Abs(value);
        if (magnitude < 10m) return 3;
        if (magnitude < 100m) return 2;
        if (magnitude < 1000m) return 1;
        return 0;
    }

    private static decimal GetScale(int decimalPlaces)
    {
        var scale = 1m;
        for (var i = 0; i < decimalPlaces; i++)
            scale *= 10m;
        return scale;
    }

    /// <summary>
    /// One step at the given depth. For example, 2 places gives 0.01 and 0 places gives 1.
    /// </summary>
    private static decimal GetQuantum(int decimalPlaces) =>
        decimalPlaces > 0 ? 1m / GetScale(decimalPlaces) : 1m;
}
