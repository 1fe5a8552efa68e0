/*
 * Converts decimals to int with a range check and formats them as currency, picking a culture by
 * ISO currency code from a map of specific cultures built lazily and then cached in a static
 * field.
 */
using LordaLin.Imms.Diagnostics;

namespace LordaLin.Imms.Utilities;

public static class DecimalExtensions
{
    public static bool TryConvertToInt32(this decimal @decimal, out int @int)
    {
        @int = 0;

        // A value just past a bound, such as int.MaxValue plus 0.4, is rejected here rather than
        // rounded into range.
        if (@decimal < int.MinValue || @decimal > int.MaxValue)
        {
            return false;
        }

        // Convert.ToInt32 rounds to the nearest integer with ties to even, so 2.5 gives 2 and 3.5
        // gives 4.
        @int = Convert.ToInt32(@decimal);
        return true;
    }

    private static Dictionary<string, System.Globalization.CultureInfo>? cultureByInternationalCurrency;

    public static string FormatCurrency(this decimal @decimal, string currencyCode)
    {
        try
        {
            // Built only while the field is null; when several cultures share a currency, the
            // first one listed is kept; lookups ignore case.
            cultureByInternationalCurrency ??= System.Globalization
                .CultureInfo
                .GetCultures(System.Globalization.CultureTypes.SpecificCultures)
                .Select(culture => new
                {
                    culture,
                    ISOCurrencySymbol = new System.Globalization.RegionInfo(culture.Name).ISOCurrencySymbol
                })
                .GroupBy(it => it.ISOCurrencySymbol)
                .ToDictionary(it => it.Key, it => it.First().culture, StringComparer.OrdinalIgnoreCase);
        }
        catch (Exception ex)
        {
            // A failure leaves the map null, so this call falls back to plain formatting and a
            // later call tries the build again.
            ExceptionHandler.OnIgnoredException(ex);
        }

        // An unknown code or a missing map gives a fixed two-decimal number followed by the code,
        // such as "12.50 XYZ".
        return cultureByInternationalCurrency?.TryGetValue(currencyCode, out System.Globalization.CultureInfo? culture) != true
            ? $"{@decimal:0.00} {currencyCode}"
            : @decimal.ToString("C", culture);
    }
}
