/*
 * Immutable settings for writing one wrench preset: min, target and max torque and angle, batch
 * size, direction and lock mode, and over-torque skipping.
 */
namespace LordaLin.Imms.Utilities;

/// <summary>
/// No field is nullable here; torques are decimals and angles are integers.
/// </summary>
public sealed record SnapOnWrenchPresetWriteRequest(
    int PresetId,
    string Name,
    SnapOnWrenchPresetType PresetType,
    SnapOnTorqueUnit Unit,
    decimal MinTorque,
    decimal TargetTorque,
    decimal MaxTorque,
    int MinAngle,
    int TargetAngle,
    int MaxAngle,
    int BatchSize,
    SnapOnWrenchPresetDirectionAndLock DirectionAndLock,
    bool SkipOverTorque);
