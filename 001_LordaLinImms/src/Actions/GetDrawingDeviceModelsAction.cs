/*
 * Builds the device list for one drawing, with counts of open problem cases, lock-out state and
 * hierarchy depth for each device. Execute first checks that the drawing has a root device and a
 * sync id. It then loads the drawing's devices through DrawingDeviceResolver and gathers
 * problem-case counts and lock-out cases through helpers inherited from DeviceListAction. Last, it
 * maps each device to a DrawingDeviceModel.
 */
using LordaLin.Imms.Data;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions;

/// <summary>
/// Returns the full <see cref="DrawingDeviceModel"/> list for a drawing, including device hierarchy metadata.
/// </summary>
/// <remarks>
/// Invocation Context: Workflows<br/>
/// Workflow: Get All Drawing And Device Models
/// </remarks>
public sealed class GetDrawingDeviceModelsAction : DeviceListAction, IDataAction<ICollection<DrawingDeviceModel>>
{
	private const string TypeName = nameof(GetDrawingDeviceModelsAction);
	private readonly ILogger logger = Logging.GetLogger<GetDrawingDeviceModelsAction>();

	/// <summary>
	/// Must be set before Execute; the null-forgiving initializer only silences the compiler, and
	/// Execute throws if it is still null.
	/// </summary>
	public DrawingModel DrawingModel { get; init; } = null!;

	public async Task<ICollection<DrawingDeviceModel>> Execute(DataContext dc, CancellationToken ct = default)
	{
		ArgumentNullException.ThrowIfNull(dc);

		if (DrawingModel == null)
		{
			throw new InvalidOperationException(nameof(DrawingModel));
		}

		// The resolver is reached only when both RootDeviceId and SyncId are present; otherwise
		// the missing member's name is the exception message.
		if (!DrawingModel.RootDeviceId.HasValue)
		{
			throw new InvalidOperationException(nameof(DrawingModel.RootDeviceId));
		}

		if (!DrawingModel.SyncId.HasValue)
		{
			throw new InvalidOperationException(nameof(DrawingModel.SyncId));
		}

		var totalWatchStartTimestamp = System.Diagnostics.Stopwatch.GetTimestamp();
		logger.LogInformation("Executing {TypeName} ...", TypeName);

		var devices = await DrawingDeviceResolver.GetDevicesAsync(dc, DrawingModel, ct);
		// Problem-case counts are fetched only for the drawing's own devices.
		var deviceIds = devices.Select(it => it.Id).ToHashSet();
		// Lock-out lookup also covers child ids, so a locked child that is not itself in the
		// device list still sets its parent's HasLockedComponents and LockedChildDeviceIds.
		var lockoutDeviceIds = deviceIds
			.Concat(devices.SelectMany(it => it.Children ?? Enumerable.Empty<long>()))
			.ToHashSet();

		var openCaseCounts = await ResolveOpenProblemCasesCountAsync(dc, deviceIds, ct);
		var lockOutCases = await ResolveOpenLockOutCasesAsync(dc, lockoutDeviceIds, ct);

		// Devices with no children get empty sets, never null; missing counts default to 0.
		var result = devices.Select(it => new DrawingDeviceModel
		{
			Id = it.Id,
			SyncId = it.SyncId,
			Name = it.Name?.ToLowerInvariant(),
			ResolveName = it.DisplayName ?? it.Name,
			OpenCaseCount = openCaseCounts.GetOrDefault(it.Id, 0),
			IsLocked = lockOutCases.Contains(it.Id),
			HasLockedComponents = it.Children?.Any(c => lockOutCases.Contains(c)) ?? false,
			HierarchyDepth = GetHierarchyDepth(it.MaterializedPath),
			ChildDeviceIds = it.Children == null || it.Children.Count == 0
				? new HashSet<long>()
				: new HashSet<long>(it.Children),
			LockedChildDeviceIds = it.Children?.Where(lockOutCases.Contains).ToHashSet() ?? new HashSet<long>()
		}).ToList();

		logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));
		return result;
	}

	/// <summary>
	/// Depth counts non-empty path segments and subtracts one, so a root path has depth 0. For
	/// "1.4.9" that is 3 segments, giving 2. For "/1/4/" the empty leading and trailing parts are
	/// skipped, giving 1. Null or blank paths give 0.
	/// </summary>
	private static int GetHierarchyDepth(string? materializedPath)
	{
		if (string.IsNullOrWhiteSpace(materializedPath))
		{
			return 0;
		}

		// A dot anywhere makes dots the separator; otherwise slashes are used, so mixed paths
		// split only on dots.
		var separator = materializedPath.Contains('.') ? '.' : '/';
		var depth = 0;
		var hasSegment = false;
		foreach (var character in materializedPath)
		{
			if (character == separator)
			{
				if (hasSegment)
				{
					depth++;
				}

				hasSegment = false;
			}
			else
			{
				hasSegment = true;
			}
		}

		if (hasSegment)
		{
			depth++;
		}

		return Math.Max(0, depth - 1);
	}
}
