namespace LordaLin.Imms.Models;

/// <summary>
/// Describes a single row in the task details table on the Torque Management Details screen.
/// </summary>
/// <param name="Label">The field label displayed in the left column (e.g., "Owner", "Directory").</param>
/// <param name="Value">The field value displayed in the right column.</param>
/// <param name="IsRecordedValue">True if this is the recorded/current value row.</param>
/// <param name="IsExpectedValue">True if this is the expected value row.</param>
/// <param name="IsTaskName">True if this is the task name header row.</param>
public sealed record TorqueManagementTaskDetailsRow(
	string Label,
	string Value,
	bool IsRecordedValue = false,
	bool IsExpectedValue = false,
	bool IsTaskName = false);

/// <summary>
/// Represents a single reading in the canonical unit for the Expected Torque picker.
/// The Prefix identifies the reading type (e.g., "Rated", "STD"), RawValue is the numeric
/// value in the measurement system's canonical unit (NewtonMeters or FootPounds),
/// and RawUnit is the display name of that unit (e.g., "N.m", "ft.lbs").
/// </summary>
public sealed record ExpectedTorqueEntry(string Prefix, string RawValue, string RawUnit);

/// <summary>
/// Complete display model for the Torque Management Details screen.
/// </summary>
public sealed class TorqueManagementTaskDetailsModel
{
	/// <summary>The table rows displayed in the view (task info, expected value, recorded value).</summary>
	public IReadOnlyList<TorqueManagementTaskDetailsRow> Rows { get; init; } = [];

	/// <summary>
	/// The reading type prefix for the Expected Torque picker (e.g., "Rated", "STD").
	/// </summary>
	public string ExpectedTorqueEntryPrefix { get; init; }

	/// <summary>
	/// The available unit choices for the Expected Torque unit picker.
	/// Empty collection when no expected torque entries exist for this task's device.
	/// </summary>
	public IReadOnlyList<string> ExpectedTorqueUnitChoices { get; init; } = [];

	/// <summary>
	/// The expected torque readings in the canonical unit for this task.
	/// Empty collection when no expected torque entries exist for this task's device.
	/// </summary>
	public IReadOnlyList<ExpectedTorqueEntry> ExpectedTorqueEntries { get; init; } = [];

	/// <summary>True if the Expected Torque field should be editable.</summary>
	public bool IsExpectedTorqueEditable { get; init; } = false;

	/// <summary>True if the breaker has landed.</summary>
	public bool IsBreakerLanded { get; init; } = false;

	/// <summary>Bar position shown for this task.</summary>
	public string BarPosition { get; init; }

	/// <summary>True if BTE torque is enabled for this task.</summary>
	public bool IsBteTorqueEnabled { get; init; } = false;

	/// <summary>True if this task uses the termination layout.</summary>
	public bool UsesTerminationUi { get; init; } = false;
}
