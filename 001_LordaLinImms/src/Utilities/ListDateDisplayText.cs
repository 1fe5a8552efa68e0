namespace LordaLin.Imms.Utilities;

/// <summary>
/// Shared display formatting for list rows that show date/time and executed-in-timezone.
/// </summary>
public static class ListDateDisplayText
{
    /// <summary>
    /// Appends UTC offset for labels such as "12 Apr 2024 12:00 (UTC+1:00)".
    /// </summary>
    public static string? FormatFullText(string? dateText, string? timeZoneOffset)
    {
        if (string.IsNullOrWhiteSpace(dateText))
        {
            return dateText;
        }

        // The "not set" placeholder is shown without an offset, since a suffix on it would be
        // meaningless.
        if (dateText == AppResources.NotSet)
        {
            return dateText;
        }

        // The offset is inserted verbatim after "UTC", so it must carry its own sign. For example,
        // "+1:00" gives "12 Apr 2024 12:00 (UTC+1:00)".
        if (string.IsNullOrWhiteSpace(timeZoneOffset))
        {
            return dateText;
        }

        return $"{dateText} (UTC{timeZoneOffset})";
    }
}
