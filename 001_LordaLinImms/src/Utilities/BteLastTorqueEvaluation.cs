#nullable disable

using LordaLin.Imms.Models;

namespace LordaLin.Imms.Utilities;

/// <summary>
/// Result of evaluating the last torque reported by a tool against an optional target.
/// </summary>
public sealed record BteLastTorqueEvaluation(decimal PeakTorque, string UnitDisplay, BteLastTorqueStatus Status, decimal TargetValue = 0m, string TargetUnitDisplay = null);
