/*
 * Recognizes torque-management settings from text: marker words anywhere in a task description,
 * fixed field display names, and dynamic expected-torque field names whose leading words name a
 * conductor type. Markers must stand as whole tokens, and fixed names must match whole strings
 * ignoring case. Dynamic names yield a prefix that ConductorTypeMatchesExpectedTorquePrefix
 * compares with a row's conductor-type value.
 */
namespace LordaLin.Imms.Utilities;

/// <summary>
/// Task-description markers and task-template field display names used for torque management.
/// </summary>
public static class TorqueManagementConfiguration
{
    /// <summary>
    /// Markers may appear anywhere in a description, but count only when no letter, digit or
    /// underscore is joined to them on either side.
    /// </summary>
    public const string BteTorqueEnabledMarker = "BTE_TORQUE_ENABLED";
    public const string UtilizeTerminationUiMarker = "UTILIZE_TERMINATION_UI";
    public const string DisplayChildrenTasksMarker = "DISPLAY_CHILDREN_TASKS";

    /// <summary>
    /// Field names are compared as whole strings, ignoring only case; surrounding spaces are not
    /// trimmed, so "Set Number " does not match.
    /// </summary>
    public const string ConductorTypeFieldName = "Conductor Type";
    public const string SetNumberFieldName = "Set Number";
    public const string BarPositionFieldName = "Bar Position";
    public const string PhaseLandingTypeFieldName = "Phase Landing Type";
    public const string GroundLandingTypeFieldName = "Ground Landing Type";
    public const string NeutralLandingTypeFieldName = "Neutral Landing Type";
    public const string RecordedTorqueValueFieldName = "Recorded Torque Value";
    public const string TorqueWrenchRawDataFieldName = "Torque Wrench Raw Data";
    public const string TorqueWrenchSerialNumberFieldName = "Torque Wrench Serial Number";
    public const string TorqueReportFieldName = "Torque Report";
    public const string TorqueToolCalibrateDueDateFieldName = "Torque Tool Calibrate Due Date";
    public const string TorqueToolManufacturerFieldName = "Torque Tool Manufacturer";
    public const string TorqueToolModelFieldName = "Torque Tool Model";
    public const string TorqueToolSerialNumberFieldName = "Torque Tool Serial Number";
    /// <summary>
    /// The units suffix ends in "Units", so a units field never ends with the plain value suffix,
    /// and no single name is accepted by both lookups.
    /// </summary>
    public const string ExpectedTorqueValueFieldSuffix = "Expected Torque Value";
    public const string ExpectedTorqueValueUnitsFieldSuffix = "Expected Torque Value Units";

    public static bool IsBteTorqueEnabled(string? description) =>
        HasMarker(description, BteTorqueEnabledMarker);

    public static bool UsesTerminationUi(string? description) =>
        HasMarker(description, UtilizeTerminationUiMarker);

    public static bool DisplaysChildrenTasks(string? description) =>
        HasMarker(description, DisplayChildrenTasksMarker);

    public static bool IsConductorTypeField(string? fieldName) =>
        HasExactFieldName(fieldName, ConductorTypeFieldName);

    public static bool IsSetNumberField(string? fieldName) =>
        HasExactFieldName(fieldName, SetNumberFieldName);

    public static bool IsBarPositionField(string? fieldName) =>
        HasExactFieldName(fieldName, BarPositionFieldName);

    public static bool IsPhaseLandingTypeField(string? fieldName) =>
        HasExactFieldName(fieldName, PhaseLandingTypeFieldName);

    public static bool IsGroundLandingTypeField(string? fieldName) =>
        HasExactFieldName(fieldName, GroundLandingTypeFieldName);

    public static bool IsNeutralLandingTypeField(string? fieldName) =>
        HasExactFieldName(fieldName, NeutralLandingTypeFieldName);

    public static bool IsRecordedTorqueValueField(string? fieldName) =>
        HasExactFieldName(fieldName, RecordedTorqueValueFieldName);

    public static bool IsTorqueWrenchRawDataField(string? fieldName) =>
        HasExactFieldName(fieldName, TorqueWrenchRawDataFieldName);

    public static bool IsTorqueWrenchSerialNumberField(string? fieldName) =>
        HasExactFieldName(fieldName, TorqueWrenchSerialNumberFieldName);

    public static bool IsTorqueReportField(string? fieldName) =>
        HasExactFieldName(fieldName, TorqueReportFieldName);

    public static bool IsTorqueToolCalibrateDueDateField(string? fieldName) =>
        HasExactFieldName(fieldName, TorqueToolCalibrateDueDateFieldName);

    public static bool IsTorqueToolManufacturerField(string? fieldName) =>
        HasExactFieldName(fieldName, TorqueToolManufacturerFieldName);

    public static bool IsTorqueToolModelField(string? fieldName) =>
        HasExactFieldName(fieldName, TorqueToolModelFieldName);

    public static bool IsTorqueToolSerialNumberField(string? fieldName) =>
        HasExactFieldName(fieldName, TorqueToolSerialNumberFieldName);

    /// <summary>
    /// Recognizes a dynamic expected-torque field such as "Joint Expected Torque Value" and
    /// returns the conductor-type prefix ("Joint") when matched, or null otherwise.
    /// </summary>
    public static bool TryGetExpectedTorqueValuePrefix(string? fieldName, out string? prefix) =>
        TryGetExpectedTorquePrefix(fieldName, ExpectedTorqueValueFieldSuffix, out prefix);

    /// <summary>
    /// For example, "Joint Expected Torque Value Units" yields true with the prefix "Joint".
    /// </summary>
    public static bool TryGetExpectedTorqueValueUnitsPrefix(string? fieldName, out string? prefix) =>
        TryGetExpectedTorquePrefix(fieldName, ExpectedTorqueValueUnitsFieldSuffix, out prefix);
    
    /// <summary>
    /// Reports whether the conductor-type value bound to a row targets the given expected-torque
    /// prefix (e.g. "Joint"). Matching is case-insensitive and whitespace-trimmed, and tolerates
    /// values that end with the prefix when the character before it is not a letter or digit.
    /// </summary>
    public static bool ConductorTypeMatchesExpectedTorquePrefix(string? conductorType, string? prefix)
    {
        // A blank prefix or a blank conductor type never matches, not even another blank value.
        if (string.IsNullOrWhiteSpace(prefix) || string.IsNullOrWhiteSpace(conductorType))
        {
            return false;
        }

        var trimmedType = conductorType.Trim();
        var trimmedPrefix = prefix.Trim();

        if (string.Equals(trimmedType, trimmedPrefix, StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        // For "Copper Joint" against "joint", the check looks at index 12 - 5 - 1 = 6, which is a
        // space, so it matches; "Midjoint" fails because 'd' comes before the prefix. Only letters
        // and digits block a match here, whereas marker matching also treats '_' as joined.
        return trimmedType.Length > trimmedPrefix.Length
               && trimmedType.EndsWith(trimmedPrefix, StringComparison.OrdinalIgnoreCase)
               && !char.IsLetterOrDigit(trimmedType[trimmedType.Length - trimmedPrefix.Length - 1]);
    }

    private static bool HasMarker(string? description, string marker)
    {
        if (string.IsNullOrEmpty(description))
        {
            return false;
        }

        // Each occurrence is tried in turn, so an embedded one such as X_BTE_TORQUE_ENABLED does
        // not stop a later standalone one in the same description from matching.
        var index = description.IndexOf(marker, StringComparison.OrdinalIgnoreCase);
        while (index >= 0)
        {
            var previousIndex = index - 1;
            var nextIndex = index + marker.Length;
            var previousIsBoundary = previousIndex < 0 || !IsIdentifierCharacter(description[previousIndex]);
            var nextIsBoundary = nextIndex >= description.Length || !IsIdentifierCharacter(description[nextIndex]);

            if (previousIsBoundary && nextIsBoundary)
            {
                return true;
            }

            index = description.IndexOf(marker, nextIndex, StringComparison.OrdinalIgnoreCase);
        }

        return false;
    }

    /// <summary>
    /// Underscore counts as part of a token, so a marker inside a longer underscore-joined name is
    /// not taken as present.
    /// </summary>
    private static bool IsIdentifierCharacter(char character) =>
        char.IsLetterOrDigit(character) || character == '_';

    /// <summary>
    /// A null field name compares unequal to every constant and gives false.
    /// </summary>
    private static bool HasExactFieldName(string? fieldName, string expectedFieldName) =>
        string.Equals(fieldName, expectedFieldName, StringComparison.OrdinalIgnoreCase);

    private static bool TryGetExpectedTorquePrefix(string? fieldName, string suffix, out string? prefix)
    {
        prefix = null;

        // The name is not trimmed before EndsWith, so trailing whitespace after the suffix leaves
        // it unmatched.
        if (string.IsNullOrWhiteSpace(fieldName) ||
            !fieldName.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        // For "Joint Expected Torque Value" (27 characters) the prefix length is 6 and character 5
        // is a space, so the prefix is "Joint"; "JointExpected Torque Value" fails because 't'
        // comes right before the suffix.
        var prefixLength = fieldName.Length - suffix.Length;
        if (prefixLength > 0 && !char.IsWhiteSpace(fieldName[prefixLength - 1]))
        {
            return false;
        }

        // A name that is exactly the suffix gives length 0, skips the space check, and returns
        // true with an empty prefix.
        prefix = fieldName[..prefixLength].Trim();
        return true;
    }
}
