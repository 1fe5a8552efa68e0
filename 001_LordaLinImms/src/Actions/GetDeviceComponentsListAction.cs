/*
 * Loads the child devices of the device given by DeviceId, optionally narrowed by a name search,
 * and builds a list model from them. It counts all children first, so TotalCount ignores the
 * search, and it returns early when there are no children or no matches. Each matched device is
 * joined to its type and state, then open-case counts, last transition dates and colors are
 * fetched once for the whole id set and applied per item. Elapsed time is logged on every return
 * path.
 */
using System.Diagnostics;

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Actions;

public class GetDeviceComponentsListAction : DeviceListAction, IDataAction<DeviceComponentsListModel>
{
	private const string TypeName = nameof(GetDeviceComponentsListAction);

	private readonly ILogger logger = Logging.GetLogger<GetDeviceComponentsListAction>();

	public string? SearchQuery { get; init; }

	public async Task<DeviceComponentsListModel> Execute(DataContext dc, CancellationToken ct = default)
	{
		ArgumentNullException.ThrowIfNull(dc);

		var stopwatch = Stopwatch.GetTimestamp();

		logger.LogInformation("Executing {TypeName} ...", TypeName);

		// Counted before the search filter, so TotalCount reports all children, not just the
		// matches.
		var totalCount = await dc.Set<Device>()
			.Where(it => it.ParentId == (long?) DeviceId)
			.CountAsync(ct);

		// No children at all, so the joined query is skipped and an empty model is returned.
		if (totalCount == 0)
		{
			logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(stopwatch));
			return new();
		}

		var query = dc.Set<Device>()
			.Where(it => it.ParentId == (long?) DeviceId);

		query = AddFilterQueryPredicates(query);

		// These are inner joins, so a device whose TypeId or StateId has no matching row is
		// dropped here but still counted in totalCount.
		var results = await query
			.Join(
				dc.Set<DeviceType>(),
				device => device.TypeId,
				deviceType => deviceType.Id,
				(device, deviceType) => new
				{
					Device = device,
					Type = deviceType
				}
			)
			.Join(
				dc.Set<DeviceState>(),
				data => data.Device.StateId,
				state => state.Id,
				(data, state) => new
				{
					data.Device,
					data.Type,
					state
				}
			)
			.AsNoTrackingWithIdentityResolution()
			.ToListAsync(ct);

		// Children exist but none matched the search, so the model carries the total with no
		// items.
		if (results.Count == 0)
		{
			logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(stopwatch));
			return new() { TotalCount = totalCount };
		}

		var devices = results.Select(it => it.Device).ToList();
		var deviceIds = devices.GetIds().ToHashSet();

		var openCasesCount = await ResolveOpenCasesCountAsync(dc, deviceIds, ct: ct);

		Dictionary<long, DateTime?>? lastUpdateDates = null;

		// A null HasUserSession counts as enabled; otherwise lastUpdateDates stays null when it is
		// passed to GenerateDetails.
		if (HasUserSession is null || HasUserSession.IsDeviceStatusLastCompletedTaskEnabled())
			lastUpdateDates = await ResolveLastTransitionUpdateDatesAsync(dc, deviceIds, ct);

		var colors = await GetColorsForAllAsync(dc, devices, false, false, ct);

		var source = new List<DeviceListModel>(devices.Count);

		foreach (var device in devices)
		{
			var itemModel = new DeviceListModel(device)
			{
				StatusColor = colors.GetOrDefault(device.Id, int.MaxValue),
				HasOpenCases = openCasesCount.GetOrDefault(device.Id) > 0
			};

			GenerateDetails(itemModel, device, lastUpdateDates);
			source.Add(itemModel);
		}

		var model = new DeviceComponentsListModel() { TotalCount = totalCount };
		model.ComponentsSource.Set(source);

		logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(stopwatch));
		return model;
	}

	private IQueryable<Device> AddFilterQueryPredicates(IQueryable<Device> query)
	{
		// A null, empty or whitespace-only search leaves the query unchanged.
		if (string.IsNullOrWhiteSpace(SearchQuery))
			return query;

		// SQL LIKE with the text wrapped in % matches it anywhere in either name, e.g. "pump"
		// matches "Main pump A".
		return query
			.Where(it =>
				EF.Functions.Like(it.Name, $"%{SearchQuery}%") ||
				EF.Functions.Like(it.DisplayName, $"%{SearchQuery}%")
			);
	}
}
