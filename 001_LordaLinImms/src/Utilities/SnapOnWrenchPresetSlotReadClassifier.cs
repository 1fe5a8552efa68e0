namespace LordaLin.Imms.Utilities;

/// <summary>
/// Local classification for LordaLin.SnapOn.Bridge preset-slot read outcomes.
///
/// The native bridge contract is intentionally stable and may be shared with
/// modules we are not allowed to edit. Keep the raw bridge literals and callback
/// verbs untouched; this helper only gives IMMS one place to interpret what the
/// bridge SDK literally sent us for subsequent preset-slot reads.
/// </summary>
public static class SnapOnWrenchPresetSlotReadClassifier
{
    /// <summary>
    /// These literals must match the SDK's text exactly as sent, including its spelling; correcting
    /// a word here would stop empty slots being recognised and turn them into failures.
    /// </summary>
    public const string SdkEmptySlotError = "No Preset Availabe on this index";
    public const string SdkEndOfListError = "End of preset";
    public const string SdkEmptyProtocolToken = "EMPTY";
    public const string SdkEndOfListProtocolToken = "EOL";

    /// <summary>
    /// Precedence matters: on success an EOL name wins before the emptiness check, so "EOL" never
    /// counts as an occupied preset name. On failure the empty checks run before the end-of-list
    /// checks, and any unrecognised or null message falls through to Failure.
    /// </summary>
    public static SnapOnWrenchPresetSlotReadKind Classify(bool succeeded, string? name, string? errorMessage)
    {
        if (succeeded)
        {
            if (IsEndOfListToken(name))
            {
                return SnapOnWrenchPresetSlotReadKind.EndOfList;
            }

            // A successful read with a null, blank or EMPTY name is treated as an empty slot
            // rather than an occupied one.
            return !string.IsNullOrWhiteSpace(name) && !IsEmptyToken(name)
                ? SnapOnWrenchPresetSlotReadKind.Occupied
                : SnapOnWrenchPresetSlotReadKind.Empty;
        }

        if (IsEmptySlotError(errorMessage) || IsEmptyToken(errorMessage))
        {
            return SnapOnWrenchPresetSlotReadKind.Empty;
        }

        if (IsEndOfListError(errorMessage) || IsEndOfListToken(errorMessage))
        {
            return SnapOnWrenchPresetSlotReadKind.EndOfList;
        }

        return SnapOnWrenchPresetSlotReadKind.Failure;
    }

    /// <summary>
    /// True when <paramref name="value"/> is the SDK's literal "no preset
    /// on this slot index" reason for an unsuccessful ReadPreset response.
    /// Match is literal and case-insensitive.
    /// </summary>
    private static bool IsEmptySlotError(string? value)
    {
        return Matches(value, SdkEmptySlotError);
    }

    /// <summary>
    /// True when <paramref name="value"/> is the SDK's literal primary
    /// past-the-end-of-list reason for an unsuccessful ReadPreset response.
    /// Match is literal and case-insensitive.
    /// </summary>
    private static bool IsEndOfListError(string? value)
    {
        return Matches(value, SdkEndOfListError);
    }

    /// <summary>
    /// True when <paramref name="value"/> or the unsuccessful response error
    /// message equals the SDK's literal EMPTY success-shape token.
    /// Match is literal and case-insensitive.
    /// </summary>
    private static bool IsEmptyToken(string? value)
    {
        return Matches(value, SdkEmptyProtocolToken);
    }

    /// <summary>
    /// True when <paramref name="value"/> or the unsuccessful response error
    /// message equals the SDK's literal EOL success-shape token.
    /// Match is literal and case-insensitive.
    /// </summary>
    private static bool IsEndOfListToken(string? value)
    {
        return Matches(value, SdkEndOfListProtocolToken);
    }

    /// <summary>
    /// Null or whitespace never matches; otherwise the value is trimmed and compared ordinal
    /// case-insensitively, so " eol " matches EOL.
    /// </summary>
    private static bool Matches(string? value, string expected)
    {
        return !string.IsNullOrWhiteSpace(value)
            && string.Equals(value.Trim(), expected, StringComparison.OrdinalIgnoreCase);
    }
}
