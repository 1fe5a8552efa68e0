/*
 * Checks memory pressure after a staged streaming import flush and forces a garbage collection
 * only when pressure is above 0.9. The pressure probe and the relief action can be injected, so
 * callers can substitute their own.
 */
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Actions.Network;

/// <summary>
/// Releases managed memory only after staged streaming imports cross an obvious pressure threshold.
/// </summary>
public sealed class StreamingImportMemoryRelief
{
	/// <summary>
	/// The comparison is strictly above, so a reading of exactly 0.9 returns without collecting.
	/// </summary>
	private const double MemoryPressureThreshold = 0.9;

	public static StreamingImportMemoryRelief Default { get; } = new();

	private readonly Func<double> getMemoryPressure;
	private readonly Action relieveMemoryPressure;

	/// <summary>
	/// Null arguments fall back to the process-wide pressure monitor and a full GC.Collect.
	/// </summary>
	public StreamingImportMemoryRelief(
		Func<double>? getMemoryPressure = null,
		Action? relieveMemoryPressure = null)
	{
		this.getMemoryPressure = getMemoryPressure ?? MemoryPressureMonitor.GetMemoryPressure;
		this.relieveMemoryPressure = relieveMemoryPressure ?? GC.Collect;
	}

	public void RelieveAfterFlush(string scope)
	{
		ArgumentException.ThrowIfNullOrWhiteSpace(scope);

		var pressure = getMemoryPressure();
		if (pressure <= MemoryPressureThreshold)
			return;

		Logging.GetLogger<StreamingImportMemoryRelief>().LogInformation(
			"Streaming import memory pressure {Pressure:P1} exceeded {Threshold:P1} after {Scope}; forcing garbage collection.",
			pressure,
			MemoryPressureThreshold,
			scope);
		relieveMemoryPressure();
	}
}
