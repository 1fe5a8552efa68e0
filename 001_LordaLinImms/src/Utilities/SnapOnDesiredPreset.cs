/*
 * Describes the preset a wrench should hold, built either from a successful torque band or as a
 * track-mode preset with a trimmed, required name. The record is then turned into a write request
 * with fixed angle, batch and direction defaults. MatchesOnTool compares the record against a
 * preset read back from the tool.
 */
using System;

namespace LordaLin.Imms.Utilities;

public sealed record SnapOnDesiredPreset(
    string Name,
    SnapOnWrenchPresetType PresetType,
    SnapOnTorqueUnit Unit,
    decimal MinTorque,
    decimal TargetTorque,
    decimal MaxTorque);

public static class SnapOnDesiredPresetBuilder
{
    /// <summary>
    /// Validation runs in order: a null band, then a non-success band, then a blank name. Torque
    /// limits and unit come from the band, and the target is the band's clamped target rather than
    /// any raw request.
    /// </summary>
    public static SnapOnDesiredPreset FromSuccessfulBand(string name, SnapOnWrenchPresetBandResult band)
    {
        ArgumentNullException.ThrowIfNull(band);

        if (band.Kind != SnapOnWrenchPresetBandKind.Success)
        {
            throw new ArgumentException("Band must be Success.", nameof(band));
        }

        if (string.IsNullOrWhiteSpace(name))
        {
            throw new ArgumentException("Preset name is required.", nameof(name));
        }

        return new SnapOnDesiredPreset(
            name.Trim(),
            SnapOnWrenchPresetType.Torque,
            band.Unit,
            band.MinTorque,
            band.ClampedTarget,
            band.MaxTorque);
    }

    /// <summary>
    /// Unit and torques are fixed placeholders here; MatchesOnTool ignores them for track mode.
    /// </summary>
    public static SnapOnDesiredPreset TrackMode(string name)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            throw new ArgumentException("Preset name is required.", nameof(name));
        }

        return new SnapOnDesiredPreset(
            name.Trim(),
            SnapOnWrenchPresetType.TrackMode,
            SnapOnTorqueUnit.NewtonMeter,
            0,
            0,
            0);
    }

    public static SnapOnWrenchPresetWriteRequest ToWriteRequest(this SnapOnDesiredPreset desired, int presetId)
    {
        // Only the preset id varies with the call. Angles are always 0, batch size 1, direction
        // clockwise with the lock disabled, and over-torque skipping off.
        return new SnapOnWrenchPresetWriteRequest(
            PresetId: presetId,
            Name: desired.Name,
            PresetType: desired.PresetType,
            Unit: desired.Unit,
            MinTorque: desired.MinTorque,
            TargetTorque: desired.TargetTorque,
            MaxTorque: desired.MaxTorque,
            MinAngle: 0,
            TargetAngle: 0,
            MaxAngle: 0,
            BatchSize: 1,
            DirectionAndLock: SnapOnWrenchPresetDirectionAndLock.ClockwiseLockDisabled,
            SkipOverTorque: false);
    }

    /// <summary>
    /// Null on either side is a mismatch. Names match after trimming and ignoring case, so "Bolt A"
    /// equals " bolt a". Torques use decimal equality, so 10.0 equals 10.00. Angle, batch and
    /// direction fields are never compared.
    /// </summary>
    public static bool MatchesOnTool(this SnapOnDesiredPreset desired, SnapOnWrenchPresetWriteRequest onTool)
    {
        if (desired == null || onTool == null)
        {
            return false;
        }

        if (desired.PresetType != onTool.PresetType)
        {
            return false;
        }

        if (!string.Equals(desired.Name?.Trim(), onTool.Name?.Trim(), StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        if (desired.PresetType == SnapOnWrenchPresetType.TrackMode)
        {
            return true;
        }

        return desired.Unit == onTool.Unit
            && desired.MinTorque == onTool.MinTorque
            && desired.TargetTorque == onTool.TargetTorque
            && desired.MaxTorque == onTool.MaxTorque;
    }
}
