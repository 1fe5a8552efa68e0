/*
 * Returns the devices on one drawing that still have open tasks in one work package, as sweep
 * targets. Execute rejects unset ids, then hands both ids to GetDevicesWithOpenTasksAsync from the
 * WorkPackageAction base. It logs the elapsed time and the number of devices found.
 */
using LordaLin.Imms.Data;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions;

/// <summary>
/// Get distinct devices with open tasks.
/// </summary>
/// <remarks>
/// Invocation Context: Workflows<br/>
/// Workflow: Work Package Sweep Targets
/// </remarks>
public sealed class GetDrawingDevicesWithOpenTasksAction : WorkPackageAction, IDataAction<IReadOnlyList<WorkPackageSweepTarget>>
{
	private const string TypeName = nameof(GetDrawingDevicesWithOpenTasksAction);

	public long WorkPackageId { get; init; } = 0;

	public long DrawingId { get; init; } = 0;

	public async Task<IReadOnlyList<WorkPackageSweepTarget>> Execute(DataContext dc, CancellationToken ct = default)
	{
		ArgumentNullException.ThrowIfNull(dc);

		// Zero is the default from the property initializers, so both ids must be assigned when
		// the action is built.
		if (WorkPackageId == 0L)
		{
			throw new InvalidOperationException("WorkPackageId must be a valid ID (greater than zero)");
		}

		if (DrawingId == 0L)
		{
			throw new InvalidOperationException("DrawingId must be a valid ID (greater than zero)");
		}

		var totalWatchStartTimestamp = System.Diagnostics.Stopwatch.GetTimestamp();
		Logger.LogInformation("Executing {TypeName} for WorkPackageId={WorkPackageId}, DrawingId={DrawingId}...", TypeName, WorkPackageId, DrawingId);

		// The query itself lives in the base class; this action adds only validation and timing.
		var devices = await GetDevicesWithOpenTasksAsync(dc, WorkPackageId, DrawingId, ct);

		// The count is logged so an empty sweep shows in logs.
		Logger.LogInformation(
			"{TypeName} completed. Elapsed: {Elapsed}. Devices={DeviceCount}",
			TypeName,
			StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp),
			devices.Count);
		return devices;
	}
}
