#nullable disable

using LordaLin.Imms.Models;

namespace LordaLin.Imms.Utilities;

/// <summary>
/// Normalised manual actual-torque reading, together with the confirmed grading target when present,
/// the technician, the reading instant, the task and the tool connection status.
/// </summary>
/// <param name="Value">The manual actual-torque numeric value.</param>
/// <param name="Unit">The manual actual-torque unit.</param>
/// <param name="UnitText">The caller's display text for the actual unit.</param>
/// <param name="TargetValue">The confirmed grading target value, or <see langword="null"/> when absent.</param>
/// <param name="TargetUnit">The confirmed grading target unit, or <see langword="null"/> when absent.</param>
/// <param name="TechnicianUserId">The technician user id behind the actual reading.</param>
/// <param name="EnteredAtUtc">The reading instant, in UTC.</param>
/// <param name="TaskId">The task id that owns the reading.</param>
/// <param name="ToolConnectionStatus">The tool-connection status label.</param>
/// <param name="ExpectedPrefix">Optional mode label override.</param>
/// <param name="TargetBlocked">Whether the grading target is blocked.</param>
public sealed record SnapOnManualActualTorque(decimal Value, SnapOnTorqueUnit Unit, string UnitText, decimal? TargetValue, SnapOnTorqueUnit? TargetUnit, long TechnicianUserId, DateTimeOffset EnteredAtUtc, long TaskId, string ToolConnectionStatus, string ExpectedPrefix, bool TargetBlocked = false)
{
	/// <summary>
	/// Projects this normalised manual actual torque onto a <see cref="SnapOnExpectedTorqueSelection"/>.
	/// </summary>
	/// <returns>
	/// <see cref="SnapOnExpectedTorqueSelectionKind.Blocked"/> with a zero value and the target unit (or its default)
	/// when <see cref="TargetBlocked"/> is <see langword="true"/>;
	/// <see cref="SnapOnExpectedTorqueSelectionKind.Selected"/> with <see cref="TargetValue"/> / <see cref="TargetUnit"/>
	/// when both are present; otherwise <see cref="SnapOnExpectedTorqueSelectionKind.Absent"/>.
	/// </returns>
	public SnapOnExpectedTorqueSelection ToGradingTarget()
	{
		// Blocked wins over any target, even when TargetValue and TargetUnit are both set; its
		// value is 0 and its unit falls back to the enum default when TargetUnit is null. Selected
		// needs both TargetValue and TargetUnit; if either is null the result is Absent with 0 and
		// FootPound, so a value without a unit is dropped. The second argument is null in every
		// case, and Value, Unit and UnitText never feed the grading target.
		return TargetBlocked ? new SnapOnExpectedTorqueSelection(SnapOnExpectedTorqueSelectionKind.Blocked, null, 0m, TargetUnit.GetValueOrDefault()) : TargetValue is { } value && TargetUnit is { } unit ? new SnapOnExpectedTorqueSelection(SnapOnExpectedTorqueSelectionKind.Selected, null, value, unit) : new SnapOnExpectedTorqueSelection(SnapOnExpectedTorqueSelectionKind.Absent, null, 0m, SnapOnTorqueUnit.FootPound);
	}
}
