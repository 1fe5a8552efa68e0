/*
 * Combines an earlier and a newer wrench snapshot, so that values the newer read left empty keep
 * their earlier values. Identity, calibration and range are merged separately. If one side of a
 * section is null, the other side is returned whole. Otherwise each field takes the current value
 * unless it is null, or, for strings, blank. The calibration date and interval months are taken
 * together from a single side, chosen by whether its due date can be computed.
 */
using System;

namespace LordaLin.Imms.Utilities;

internal static class DeviceTaskWrenchSnapshotMerger
{
    public static SnapOnWrenchSnapshot Merge(
        SnapOnWrenchSnapshot previous,
        SnapOnWrenchSnapshot current)
    {
        var identity = MergeIdentity(previous.Identity, current.Identity);
        var calibration = MergeCalibration(previous.Calibration, current.Calibration);
        var range = MergeRange(previous.Range, current.Range);

        return new SnapOnWrenchSnapshot(
            identity,
            calibration,
            range,
            current.OfflineQueuedTorqueCount ?? previous.OfflineQueuedTorqueCount,
            current.ReadAt == default ? previous.ReadAt : current.ReadAt);
    }

    private static SnapOnWrenchIdentityInfo? MergeIdentity(
        SnapOnWrenchIdentityInfo? previous,
        SnapOnWrenchIdentityInfo? current)
    {
        if (previous is null)
            return current;

        if (current is null)
            return previous;

        return new SnapOnWrenchIdentityInfo(
            SerialNumber: FirstAvailable(current.SerialNumber, previous.SerialNumber),
            ModelId: FirstAvailable(current.ModelId, previous.ModelId),
            ModelNumber: FirstAvailable(current.ModelNumber, previous.ModelNumber),
            FirmwareVersion: FirstAvailable(current.FirmwareVersion, previous.FirmwareVersion),
            BleProtocolVersion: current.BleProtocolVersion ?? previous.BleProtocolVersion,
            Category: FirstAvailable(current.Category, previous.Category),
            AssetId: FirstAvailable(current.AssetId, previous.AssetId));
    }

    private static SnapOnWrenchCalibrationInfo? MergeCalibration(
        SnapOnWrenchCalibrationInfo? previous,
        SnapOnWrenchCalibrationInfo? current)
    {
        if (previous is null)
            return current;

        if (current is null)
            return previous;

        // The current due date is preferred when it can be computed. The previous one is used only
        // when the current one cannot and the previous one can. Example: current throws while
        // computing, previous computes, so the previous date and months are used. If neither
        // computes, current is used.
        bool currentHasUsableDueDate = !HasInvalidCalibrationDueDate(current)
                                      && HasUsableCalibrationDueDate(current);
        bool previousHasUsableDueDate = HasUsableCalibrationDueDate(previous);
        var dueDateSource = currentHasUsableDueDate || !previousHasUsableDueDate
            ? current
            : previous;

        // LastCalibrationDate and CalibrationIntervalMonths come from one source, so a date is
        // never paired with the other side's interval.
        return new SnapOnWrenchCalibrationInfo(
            LastCalibrationDate: dueDateSource.LastCalibrationDate,
            CalibrationIntervalMonths: dueDateSource.CalibrationIntervalMonths,
            CalibrationInterval: FirstAvailable(current.CalibrationInterval, previous.CalibrationInterval),
            CalibrationWarningDays: current.CalibrationWarningDays ?? previous.CalibrationWarningDays,
            CycleWarningCount: current.CycleWarningCount ?? previous.CycleWarningCount,
            CycleLockCount: current.CycleLockCount ?? previous.CycleLockCount,
            CyclesSinceLastCalibration: current.CyclesSinceLastCalibration ?? previous.CyclesSinceLastCalibration);
    }

    private static SnapOnWrenchRangeInfo? MergeRange(
        SnapOnWrenchRangeInfo? previous,
        SnapOnWrenchRangeInfo? current)
    {
        if (previous is null)
            return current;

        if (current is null)
            return previous;

        return new SnapOnWrenchRangeInfo(
            MinTorque: current.MinTorque ?? previous.MinTorque,
            MaxTorque: current.MaxTorque ?? previous.MaxTorque,
            NativeUnit: FirstAvailable(current.NativeUnit, previous.NativeUnit),
            UnitPrecision: current.UnitPrecision ?? previous.UnitPrecision);
    }

    /// <summary>
    /// Returns true only when a date and a positive month count are present, yet reading
    /// CalibrationDueDate throws ArgumentOutOfRangeException. Missing inputs count as not invalid.
    /// </summary>
    private static bool HasInvalidCalibrationDueDate(SnapOnWrenchCalibrationInfo? calibration)
    {
        if (calibration is not { LastCalibrationDate: not null, CalibrationIntervalMonths: > 0 })
            return false;

        try
        {
            _ = calibration.CalibrationDueDate;
            return false;
        }
        catch (ArgumentOutOfRangeException)
        {
            return true;
        }
    }

    /// <summary>
    /// Usable means that CalibrationDueDate is non-null and reading it does not throw
    /// ArgumentOutOfRangeException. A null calibration is not usable.
    /// </summary>
    private static bool HasUsableCalibrationDueDate(SnapOnWrenchCalibrationInfo? calibration)
    {
        try
        {
            return calibration?.CalibrationDueDate is not null;
        }
        catch (ArgumentOutOfRangeException)
        {
            return false;
        }
    }

    /// <summary>
    /// A whitespace-only current value counts as missing.
    /// </summary>
    private static string? FirstAvailable(string? current, string? previous)
    {
        return string.IsNullOrWhiteSpace(current) ? previous : current;
    }
}
