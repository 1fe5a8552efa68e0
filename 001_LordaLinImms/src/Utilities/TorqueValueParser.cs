/*
 * Reads torque values and unit labels reported by the wrench. Values are parsed with the current
 * culture and must be above zero. Unit labels are trimmed, runs of spaces are collapsed and the
 * text is upper-cased, then the result is looked up in a case-insensitive alias table. Units are
 * turned back into short labels for display.
 */
using System.Globalization;
using LordaLin.Imms.Models;

namespace LordaLin.Imms.Utilities;

/// <summary>
/// Parses wrench-reported prompt values without baking locale or torque-precision
/// policy into the form controller.
/// </summary>
public static class SnapOnTorqueValueParser
{
    /// <summary>
    /// `NumberStyles.Number` allows a sign, a decimal point and group separators, so in an en-US
    /// culture "1,234.5" gives 1234.5. Null text makes `TryParse` fail with `value` 0. Zero or
    /// negative input returns false, but `value` still holds the parsed number.
    /// </summary>
    public static bool TryParsePositive(string? text, out decimal value)
    {
        return decimal.TryParse(text?.Trim(), NumberStyles.Number, CultureInfo.CurrentCulture, out value)
            && value > 0m;
    }
}

/// <summary>
/// Recognizes torque units reported directly by the wrench. This deliberately
/// maps to the wrench app/manual semantics, not the IMMS torque service's
/// generic user-facing unit naming.
/// </summary>
public static class SnapOnTorqueUnitParser
{
    /// <summary>
    /// The keys use single spaces only, because `Normalize` collapses runs of spaces before the
    /// lookup. The comparer also matches keys regardless of case.
    /// </summary>
    private static readonly Dictionary<string, SnapOnTorqueUnit> Aliases = new(StringComparer.OrdinalIgnoreCase)
    {
        ["NM"] = SnapOnTorqueUnit.NewtonMeter,
        ["N-M"] = SnapOnTorqueUnit.NewtonMeter,
        ["N.M"] = SnapOnTorqueUnit.NewtonMeter,
        ["N M"] = SnapOnTorqueUnit.NewtonMeter,
        ["N·M"] = SnapOnTorqueUnit.NewtonMeter,
        ["NEWTON METER"] = SnapOnTorqueUnit.NewtonMeter,
        ["NEWTON-METER"] = SnapOnTorqueUnit.NewtonMeter,
        ["NEWTONMETER"] = SnapOnTorqueUnit.NewtonMeter,

        ["FT-LBS"] = SnapOnTorqueUnit.FootPound,
        ["FT-LB"] = SnapOnTorqueUnit.FootPound,
        ["FT LBS"] = SnapOnTorqueUnit.FootPound,
        ["FT LB"] = SnapOnTorqueUnit.FootPound,
        ["FT.LB"] = SnapOnTorqueUnit.FootPound,
        ["FT.LBS"] = SnapOnTorqueUnit.FootPound,
        ["FTLB"] = SnapOnTorqueUnit.FootPound,
        ["FTLBS"] = SnapOnTorqueUnit.FootPound,
        ["FOOT POUND"] = SnapOnTorqueUnit.FootPound,
        ["FOOT-POUND"] = SnapOnTorqueUnit.FootPound,
        ["FOOT POUNDS"] = SnapOnTorqueUnit.FootPound,
        ["FOOT-POUNDS"] = SnapOnTorqueUnit.FootPound,

        ["IN-LBS"] = SnapOnTorqueUnit.InchPound,
        ["IN-LB"] = SnapOnTorqueUnit.InchPound,
        ["IN LBS"] = SnapOnTorqueUnit.InchPound,
        ["IN LB"] = SnapOnTorqueUnit.InchPound,
        ["IN.LB"] = SnapOnTorqueUnit.InchPound,
        ["IN.LBS"] = SnapOnTorqueUnit.InchPound,
        ["INLB"] = SnapOnTorqueUnit.InchPound,
        ["INLBS"] = SnapOnTorqueUnit.InchPound,
        ["INCH POUND"] = SnapOnTorqueUnit.InchPound,
        ["INCH-POUND"] = SnapOnTorqueUnit.InchPound,
        ["INCH POUNDS"] = SnapOnTorqueUnit.InchPound,
        ["INCH-POUNDS"] = SnapOnTorqueUnit.InchPound,

        ["KG-M"] = SnapOnTorqueUnit.KilogramMeter,
        ["KG M"] = SnapOnTorqueUnit.KilogramMeter,
        ["KGM"] = SnapOnTorqueUnit.KilogramMeter,
        ["KILOGRAM METER"] = SnapOnTorqueUnit.KilogramMeter,
        ["KILOGRAM-METER"] = SnapOnTorqueUnit.KilogramMeter,

        ["KG-CM"] = SnapOnTorqueUnit.KilogramCentimeter,
        ["KG CM"] = SnapOnTorqueUnit.KilogramCentimeter,
        ["KGCM"] = SnapOnTorqueUnit.KilogramCentimeter,
        ["KILOGRAM CENTIMETER"] = SnapOnTorqueUnit.KilogramCentimeter,
        ["KILOGRAM-CENTIMETER"] = SnapOnTorqueUnit.KilogramCentimeter,

        ["IN-OZ"] = SnapOnTorqueUnit.InchOunce,
        ["IN OZ"] = SnapOnTorqueUnit.InchOunce,
        ["INOZ"] = SnapOnTorqueUnit.InchOunce,
        ["IN.OZ"] = SnapOnTorqueUnit.InchOunce,
        ["INCH OUNCE"] = SnapOnTorqueUnit.InchOunce,
        ["INCH-OUNCE"] = SnapOnTorqueUnit.InchOunce,

        ["CNM"] = SnapOnTorqueUnit.CentiNewtonMeter,
        ["CN-M"] = SnapOnTorqueUnit.CentiNewtonMeter,
        ["C N-M"] = SnapOnTorqueUnit.CentiNewtonMeter,
        ["CENTINEWTON METER"] = SnapOnTorqueUnit.CentiNewtonMeter,
        ["CENTI-NEWTON METER"] = SnapOnTorqueUnit.CentiNewtonMeter
    };

    /// <summary>
    /// When the input is blank, `unit` comes back as `FootPound`. When the lookup misses,
    /// `TryGetValue` sets `unit` to the enum's default. In both cases the out value means nothing,
    /// so callers must check the returned bool.
    /// </summary>
    public static bool TryParse(string? rawUnit, out SnapOnTorqueUnit unit)
    {
        unit = SnapOnTorqueUnit.FootPound;
        if (string.IsNullOrWhiteSpace(rawUnit)) return false;

        // For example, " ft  lbs " becomes "FT LBS", which maps to `FootPound`.
        var normalized = Normalize(rawUnit);
        return Aliases.TryGetValue(normalized, out unit);
    }

    /// <summary>
    /// Any enum value not listed here is shown by its member name.
    /// </summary>
    public static string ToDisplayString(SnapOnTorqueUnit unit) => unit switch
    {
        SnapOnTorqueUnit.NewtonMeter => "Nm",
        SnapOnTorqueUnit.FootPound => "ft-lbs",
        SnapOnTorqueUnit.InchPound => "in-lbs",
        SnapOnTorqueUnit.KilogramMeter => "kg-m",
        SnapOnTorqueUnit.KilogramCentimeter => "kg-cm",
        SnapOnTorqueUnit.InchOunce => "in-oz",
        SnapOnTorqueUnit.CentiNewtonMeter => "cNm",
        _ => unit.ToString()
    };

    /// <summary>
    /// Only ordinary spaces are collapsed. Tabs and other whitespace inside the text are kept, so
    /// "FT\tLBS" finds no alias.
    /// </summary>
    private static string Normalize(string rawUnit)
    {
        var normalized = rawUnit.Trim();
        // A single `Replace` leaves a double space behind when a run is longer: three spaces
        // become two. The loop therefore repeats until no double space remains.
        while (normalized.Contains("  ", StringComparison.Ordinal))
            normalized = normalized.Replace("  ", " ", StringComparison.Ordinal);
        return normalized.ToUpperInvariant();
    }
}
