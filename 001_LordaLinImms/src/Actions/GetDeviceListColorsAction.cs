/*
 * Builds a map from device id to a color integer for the device list, choosing the query path by
 * the current work-activity type. Execute picks one branch. Each of the State, StateTaskTemplate
 * and TaskTemplate branches runs awaited queries on the caller's DataContext to collect three
 * lists: eligible device ids, ready device ids and completed device ids. It then passes them to
 * GetDeviceColors, which ranks completed over ready over inactive. Device ids come from the
 * inherited DeviceIds, and the same cancellation token flows through every query.
 */
using System.Diagnostics;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Actions
{
	/// <summary>
	/// Gets the list of color-codes for all devices in the device list
	/// that are eligible to work on.
	/// </summary>
	/// <remarks>
	/// In the device list, the color-coding of device rows must be determined.
	/// Perf-wise, we don't want want fetch all device-requirement data, device-
	/// event data, and then have to do process-and-data comparisons on the client.
	/// Rather, we want to offload all of that work to the backend, so the client
	/// will just get an easy-to-understand map of device-row colors.
	/// </remarks>
	public class GetDeviceListColorsAction : DeviceListAction, IDataAction<IDictionary<long, int>>
	{
		private const string TypeName = nameof(GetDeviceListColorsAction);
		private readonly ILogger logger = Imms.Diagnostics.Logging.GetLogger<GetDeviceListColorsAction>();

		/// <summary>
		/// Throws on a null context and on a cancelled token before any timing or logging starts;
		/// the completion log is written only if the chosen branch returns without throwing.
		/// </summary>
		public async Task<IDictionary<long, int>> Execute(DataContext dc, CancellationToken ct = default)
		{
			if (dc == null)
			{
				throw new ArgumentNullException(nameof(dc));
			}

			ct.ThrowIfCancellationRequested();

			long totalWatchStartTimestamp = Stopwatch.GetTimestamp();

			this.logger.LogInformation("Executing {TypeName} ...", TypeName);

			IDictionary<long, int> result;
			// The work-activity type alone decides which query set runs; any value outside the
			// four handled cases ends in ArgumentOutOfRangeException.
			var type = WorkActivity.GetWorkActivityType();
			switch (type)
			{
				case WorkActivity.Type.All:
				{
					// Only the All branch loads device records first and hands them to
					// GetColorsForAllAsync; the other branches work from id lists alone.
					var devices = await GetDevicesAsync(dc, DeviceIds, ct).ConfigureAwait(false);
					result = await GetColorsForAllAsync(dc, devices, true,
						true, ct).ConfigureAwait(false);
					break;
				}
				case WorkActivity.Type.State:
				{
					result = await GetColorsForStateAsync(dc, ct).ConfigureAwait(false);
					break;
				}
				case WorkActivity.Type.StateTaskTemplate:
				{
					result = await GetColorsForStateTaskTemplateAsync(dc, ct).ConfigureAwait(false);
					break;
				}
				case WorkActivity.Type.TaskTemplate:
				{
					result = await GetColorsForTaskTemplateAsync(dc, ct).ConfigureAwait(false);
					break;
				}
				default:
					throw new ArgumentOutOfRangeException();
			}

			this.logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));

			return result;
		}

		/// <summary>
		/// Keeps only ids from DeviceIds that exist as Device rows with both StateId and TypeId
		/// set; ids with no matching row are dropped. The ids are queried one chunk at a time, so
		/// each query carries a bounded number of values, and results are appended chunk by chunk.
		/// </summary>
		private async Task<List<long>> GetEligibleDeviceIdsAsync(DataContext dc, CancellationToken ct)
		{
			var eligibleDeviceIds = new List<long>();

			foreach (var deviceIdChunk in SqliteParameterChunker.Chunk(DeviceIds))
			{
				ct.ThrowIfCancellationRequested();

				eligibleDeviceIds.AddRange(await dc.Set<Device>()
					.Where(it => deviceIdChunk.Contains(it.Id) && it.StateId.HasValue && it.TypeId.HasValue)
					.Select(it => it.Id)
					.ToListAsync(ct).ConfigureAwait(false));
			}

			return eligibleDeviceIds;
		}

		// 8388863 == 0x008000FF, Green (RGBA).
		// 1687547391 == 0x6495EDFF, Cornflower Blue (RGBA).
		// -741092353 == 0xD3D3D3FF, Light Gray (RGBA).

		private async Task<IDictionary<long, int>> GetColorsForStateAsync(DataContext dc, CancellationToken ct)
		{
			ct.ThrowIfCancellationRequested();

			var eligibleDeviceIds = await GetEligibleDeviceIdsAsync(dc, ct).ConfigureAwait(false);
			// Order matters here: the machine ids feed the device-id lookup, and both feed the
			// ready query, while the completed query needs only the device ids.
			var machineIds = await GetMachineIdsForStateAsync(dc, ct).ConfigureAwait(false);
			var deviceIds = await GetDeviceIdsForStateAsync(dc, machineIds, ct).ConfigureAwait(false);

			var readyDeviceIds = await GetReadyStateDeviceIdsAsync(dc, machineIds, deviceIds, ct) .ConfigureAwait(false);
			var completedDeviceIds = await GetCompletedStateDeviceIdsAsync(dc, deviceIds, ct).ConfigureAwait(false);

			return GetDeviceColors(eligibleDeviceIds, readyDeviceIds, completedDeviceIds);
		}

		/// <summary>
		/// Shares the ready and completed helpers with GetColorsForTaskTemplateAsync; the two
		/// differ only in which task-id lookup supplies taskIds.
		/// </summary>
		private async Task<IDictionary<long, int>> GetColorsForStateTaskTemplateAsync(DataContext dc, CancellationToken ct)
		{
			ct.ThrowIfCancellationRequested();

			var eligibleDeviceIds = await GetEligibleDeviceIdsAsync(dc, ct).ConfigureAwait(false);
			var taskIds = await GetStateTaskTemplateTaskIdsAsync(dc, ct).ConfigureAwait(false);

			var readyDeviceIds = await GetReadyStateTaskTemplateDeviceIdsAsync(dc, taskIds, ct) .ConfigureAwait(false);
			var completedDeviceIds = await GetCompletedStateTaskTemplateDeviceIdsAsync(dc, taskIds, ct).ConfigureAwait(false);

			return GetDeviceColors(eligibleDeviceIds, readyDeviceIds, completedDeviceIds);
		}
		private async Task<IDictionary<long, int>> GetColorsForTaskTemplateAsync(DataContext dc, CancellationToken ct)
		{
			ct.ThrowIfCancellationRequested();

			var eligibleDeviceIds = await GetEligibleDeviceIdsAsync(dc, ct).ConfigureAwait(false);
			var taskIds = await GetNoStateTaskTemplateTaskIdsAsync(dc, ct).ConfigureAwait(false);

			var readyDeviceIds = await GetReadyStateTaskTemplateDeviceIdsAsync(dc, taskIds, ct) .ConfigureAwait(false);
			var completedDeviceIds = await GetCompletedStateTaskTemplateDeviceIdsAsync(dc, taskIds, ct).ConfigureAwait(false);

			return GetDeviceColors(eligibleDeviceIds, readyDeviceIds, completedDeviceIds);
		}

		/// <summary>
		/// Only eligible ids get an entry, so ready or completed ids outside that list are ignored.
		/// Completed wins over ready. For example, eligible {1,2,3}, ready {2,3} and completed {3}
		/// give 1 inactive, 2 ready and 3 completed. An empty eligible list yields an empty map,
		/// and a repeated id just rewrites the same value.
		/// </summary>
		private static IDictionary<long, int> GetDeviceColors(ICollection<long> eligibleDeviceIds,
			ICollection<long> readyDeviceIds, ICollection<long> completedDeviceIds)
		{
			var deviceIdReadySet = readyDeviceIds.ToHashSet();
			var completedDeviceIdSet = completedDeviceIds.ToHashSet();

			var result = new Dictionary<long, int>(eligibleDeviceIds.Count);
			foreach (var eligibleDeviceId in eligibleDeviceIds)
			{
				if (completedDeviceIdSet.Contains(eligibleDeviceId))
				{
					result[eligibleDeviceId] = AppConstants.DeviceCompletedColor;
				}
				else if (deviceIdReadySet.Contains(eligibleDeviceId))
				{
					result[eligibleDeviceId] = AppConstants.DeviceReadyColor;
				}
				else
				{
					result[eligibleDeviceId] = AppConstants.DeviceInactiveColor;
				}
			}

			return result;
		}
	}
}
