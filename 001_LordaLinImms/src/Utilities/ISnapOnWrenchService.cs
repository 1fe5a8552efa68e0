/*
 * Defines the immutable result types and event payloads for a wrench service. A snapshot groups
 * identity, calibration, range, an optional offline queued torque count and its read time.
 * Operation results pair a success flag with a message, and torque alert results add one status
 * entry per alert setting. Event args carry connection state changes and torque records, each with
 * an error value.
 */
using System.Collections.Immutable;

namespace LordaLin.Imms.Utilities;

public sealed record SnapOnWrenchSnapshot(
    SnapOnWrenchIdentityInfo Identity,
    SnapOnWrenchCalibrationInfo Calibration,
    SnapOnWrenchRangeInfo Range,
    int? OfflineQueuedTorqueCount,
    DateTimeOffset ReadAt);

/// <summary>
/// IsComplete is stored separately from Result, so a read can return a snapshot together with a
/// flag about whether it was complete.
/// </summary>
public sealed record SnapOnWrenchConnectionProfileReadResult(
    SnapOnWrenchSnapshot Snapshot,
    SnapOnWrenchOperationResult Result,
    bool IsComplete);

public sealed record SnapOnWrenchPresetSlot(
    int PresetId,
    string Name)
{
    /// <summary>
    /// Null or whitespace names are checked first, so Trim never runs on null; after trimming,
    /// "EOL" or "EMPTY" in any case, such as " empty ", counts as a free slot, while "Bolt A"
    /// counts as occupied.
    /// </summary>
    public bool IsOccupied =>
        !string.IsNullOrWhiteSpace(Name) &&
        !string.Equals(Name.Trim(), "EOL", StringComparison.OrdinalIgnoreCase) &&
        !string.Equals(Name.Trim(), "EMPTY", StringComparison.OrdinalIgnoreCase);
}

public sealed record SnapOnWrenchOperationResult(
    bool Succeeded,
    string Message)
{
    public static SnapOnWrenchOperationResult Success(string message) =>
        new(true, message);

    public static SnapOnWrenchOperationResult Failure(string message) =>
        new(false, message);
}

public sealed record SnapOnTorqueAlertSettingResult(
    SnapOnTorqueAlertSetting Setting,
    SnapOnTorqueAlertSettingStatus Status,
    string? Message);

public sealed record SnapOnTorqueAlertConfigurationResult(
    SnapOnTorqueAlertConfigurationStatus Status,
    IReadOnlyList<SnapOnTorqueAlertSettingResult> Settings,
    string Message)
{
    /// <summary>
    /// Used only by Failed, for the placeholder entries it builds when no per-setting list is
    /// passed.
    /// </summary>
    private const string NotAttemptedMessage =
        "Not attempted because torque alert configuration failed before this setting started.";

    /// <summary>
    /// Reports GreenLed, TargetBeep and Vibration as configured, with no per-setting message.
    /// </summary>
    public static SnapOnTorqueAlertConfigurationResult Configured(string message = "Torque alerts configured.") =>
        new(
            SnapOnTorqueAlertConfigurationStatus.Configured,
            [
                new SnapOnTorqueAlertSettingResult(SnapOnTorqueAlertSetting.GreenLed, SnapOnTorqueAlertSettingStatus.Configured, null),
                new SnapOnTorqueAlertSettingResult(SnapOnTorqueAlertSetting.TargetBeep, SnapOnTorqueAlertSettingStatus.Configured, null),
                new SnapOnTorqueAlertSettingResult(SnapOnTorqueAlertSetting.Vibration, SnapOnTorqueAlertSettingStatus.Configured, null)
            ],
            message);

    /// <summary>
    /// The per-setting list is stored exactly as the caller passes it.
    /// </summary>
    public static SnapOnTorqueAlertConfigurationResult PartialUnsupported(
        IReadOnlyList<SnapOnTorqueAlertSettingResult> settings,
        string message) =>
        new(SnapOnTorqueAlertConfigurationStatus.PartialUnsupported, settings, message);

    /// <summary>
    /// Only a null list is replaced with the three NotAttempted entries, so an empty list passed in
    /// stays empty.
    /// </summary>
    public static SnapOnTorqueAlertConfigurationResult Failed(
        string message,
        IReadOnlyList<SnapOnTorqueAlertSettingResult>? settings = null) =>
        new(
            SnapOnTorqueAlertConfigurationStatus.Failed,
            settings ??
            [
                new SnapOnTorqueAlertSettingResult(SnapOnTorqueAlertSetting.GreenLed, SnapOnTorqueAlertSettingStatus.NotAttempted, NotAttemptedMessage),
                new SnapOnTorqueAlertSettingResult(SnapOnTorqueAlertSetting.TargetBeep, SnapOnTorqueAlertSettingStatus.NotAttempted, NotAttemptedMessage),
                new SnapOnTorqueAlertSettingResult(SnapOnTorqueAlertSetting.Vibration, SnapOnTorqueAlertSettingStatus.NotAttempted, NotAttemptedMessage)
            ],
            message);
}

public sealed class SnapOnWrenchConnectionChangedEventArgs : EventArgs
{
    public SnapOnWrenchConnectionChangedEventArgs(
        SnapOnWrenchConnectionState state,
        SnapOnWrenchDevice? device,
        SnapOnWrenchError error)
    {
        State = state;
        Device = device;
        Error = error;
    }

    public SnapOnWrenchConnectionState State { get; }
    /// <summary>
    /// Nullable, so a state change can be raised without a device.
    /// </summary>
    public SnapOnWrenchDevice? Device { get; }
    public SnapOnWrenchError Error { get; }
}

public sealed class SnapOnTorqueRecordEventArgs : EventArgs
{
    /// <summary>
    /// Record is nullable, so an event can carry just an error.
    /// </summary>
    public SnapOnTorqueRecordEventArgs(SnapOnTorqueRecord? record, SnapOnWrenchError error)
    {
        Record = record;
        Error = error;
    }

    public SnapOnTorqueRecord? Record { get; }
    public SnapOnWrenchError Error { get; }
}
