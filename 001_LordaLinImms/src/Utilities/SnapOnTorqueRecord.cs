/*
 * Immutable record holding one torque reading from a wrench: peak and target torque and angle,
 * their statuses, counters, preset name and the raw payload.
 */
namespace LordaLin.Imms.Utilities;

/// <summary>
/// Numeric readings and counters are nullable and may be absent; record equality compares every
/// field, including RawData.
/// </summary>
public sealed record SnapOnTorqueRecord(
    string RecordId,
    string WrenchName,
    string WrenchAddress,
    DateTimeOffset ReceivedAt,
    decimal? PeakTorque,
    string TorqueUnit,
    decimal? TargetTorque,
    decimal? PeakAngle,
    decimal? TargetAngle,
    string TorqueStatus,
    string AngleStatus,
    string FinalStatus,
    int? CycleCount,
    int? BatchCount,
    string PresetName,
    string RawData);
