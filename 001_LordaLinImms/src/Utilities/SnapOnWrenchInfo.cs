using System;

namespace LordaLin.Imms.Utilities
{
    /// <summary>
    /// Identity and product data read from a connected Snap-on wrench.
    /// </summary>
    /// <param name="SerialNumber">Wrench serial number.</param>
    /// <param name="ModelId">Model or part number from the wrench protocol.</param>
    /// <param name="ModelNumber">Model numeric value from the wrench protocol.</param>
    /// <param name="FirmwareVersion">Firmware version reported by the tool.</param>
    /// <param name="BleProtocolVersion">BLE protocol version reported by the tool.</param>
    /// <param name="Category">Tool category or family name.</param>
    /// <param name="AssetId">Asset identifier in <c>modelId-serial</c> format.</param>
    public sealed record SnapOnWrenchIdentityInfo(
        string SerialNumber,
        string ModelId,
        string ModelNumber,
        string FirmwareVersion,
        decimal? BleProtocolVersion,
        string Category,
        string AssetId)
    {
    }

    /// <summary>
    /// Calibration and lifecycle settings read from a connected Snap-on wrench.
    /// </summary>
    /// <param name="LastCalibrationDate">Last calibration date reported by the tool.</param>
    /// <param name="CalibrationIntervalMonths">Calibration interval in months.</param>
    /// <param name="CalibrationInterval">Human-readable calibration interval.</param>
    /// <param name="CalibrationWarningDays">Days before calibration due date to warn.</param>
    /// <param name="CycleWarningCount">Cycle count before cycle warning.</param>
    /// <param name="CycleLockCount">Cycle count before cycle lock.</param>
    /// <param name="CyclesSinceLastCalibration">Cycle count since last calibration.</param>
    public sealed record SnapOnWrenchCalibrationInfo(
        DateTime? LastCalibrationDate,
        int? CalibrationIntervalMonths,
        string CalibrationInterval,
        int? CalibrationWarningDays,
        int? CycleWarningCount,
        int? CycleLockCount,
        int? CyclesSinceLastCalibration)
    {
        /// <summary>
        /// Next calibration due date derived from last calibration and interval months.
        /// </summary>
        public DateTime? CalibrationDueDate =>
            LastCalibrationDate.HasValue && CalibrationIntervalMonths.HasValue && CalibrationIntervalMonths.Value > 0
                ? LastCalibrationDate.Value.AddMonths(CalibrationIntervalMonths.Value)
                : null;
    }

    /// <summary>
    /// Display precision by native wrench unit, all values in decimal places.
    /// </summary>
    /// <param name="FootPound">Decimal places for foot-pound display.</param>
    /// <param name="InchPound">Decimal places for inch-pound display.</param>
    /// <param name="NewtonMeter">Decimal places for newton-meter display.</param>
    /// <param name="KilogramCentimeter">Decimal places for kilogram-centimeter display.</param>
    /// <param name="KilogramMeter">Decimal places for kilogram-meter display.</param>
    /// <param name="InchOunce">Decimal places for inch-ounce display.</param>
    /// <param name="CentiNewtonMeter">Decimal places for centi-newton-meter display.</param>
    public sealed record SnapOnWrenchUnitPrecision(
        int? FootPound = null,
        int? InchPound = null,
        int? NewtonMeter = null,
        int? KilogramCentimeter = null,
        int? KilogramMeter = null,
        int? InchOunce = null,
        int? CentiNewtonMeter = null)
    {
        /// <summary>
        /// Gets the configured decimal precision for the requested <paramref name="unit"/>.
        /// </summary>
        /// <param name="unit">Torque unit identifier from wrench protocol.</param>
        /// <param name="decimalPlaces">Returned configured decimal place count.</param>
        /// <returns><c>true</c> when a precision value is configured for <paramref name="unit"/>; otherwise <c>false</c>.</returns>
        public bool TryGet(SnapOnTorqueUnit unit, out int decimalPlaces)
        {
            // Units without an arm, including values cast from unknown protocol numbers, map to
            // null and report false instead of throwing. Adding a unit to SnapOnTorqueUnit needs a
            // new property and arm here, or it will always report unconfigured.
            var precision = unit switch
            {
                SnapOnTorqueUnit.FootPound => FootPound,
                SnapOnTorqueUnit.InchPound => InchPound,
                SnapOnTorqueUnit.NewtonMeter => NewtonMeter,
                SnapOnTorqueUnit.KilogramCentimeter => KilogramCentimeter,
                SnapOnTorqueUnit.KilogramMeter => KilogramMeter,
                SnapOnTorqueUnit.InchOunce => InchOunce,
                SnapOnTorqueUnit.CentiNewtonMeter => CentiNewtonMeter,
                _ => null
            };

            // Both outcomes write decimalPlaces, as an out parameter requires. A unit with no
            // configured precision yields 0 with a false return, so callers must check the return
            // value rather than treat 0 as a configured "no decimals" setting.
            decimalPlaces = precision ?? 0;
            // True only when the matching property holds a value. A configured value of 0 returns
            // true with 0 places, which differs from an unset unit even though decimalPlaces is
            // the same.
            return precision.HasValue;
        }
    }

    /// <summary>
    /// Torque range metadata read from a connected Snap-on wrench.
    /// </summary>
    /// <param name="MinTorque">Minimum supported torque as reported by the wrench.</param>
    /// <param name="MaxTorque">Maximum supported torque as reported by the wrench.</param>
    /// <param name="NativeUnit">Protocol-native torque unit text.</param>
    /// <param name="UnitPrecision">Display precision by native torque unit.</param>
    public sealed record SnapOnWrenchRangeInfo(
        decimal? MinTorque,
        decimal? MaxTorque,
        string NativeUnit,
        SnapOnWrenchUnitPrecision UnitPrecision = null)
    {
    }
}
