using System.Globalization;

namespace LordaLin.Imms.Wpf.Utilities;

/// <summary>
/// Cultures used where a text must not follow the user's culture.
/// </summary>
public static class GlobalizationHelper
{
    public static readonly CultureInfo EnglishUnitedStates = CultureInfo.GetCultureInfo("en-US");
}
