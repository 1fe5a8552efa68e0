using LordaLin.Imms.Data;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Actions;

/// <summary>
/// Provides an instrumented, entity-backed path for resolving
/// <see cref="LocationDetailsModel"/> for a given location id via the unified
/// data-action boundary.
/// </summary>
public class GetLocationDetailsAction
	: IDataAction<LocationDetailsModel>
{
	/// <summary>
	/// The canonical type name used for logging and diagnostics.
	/// </summary>
	private const string TypeName = nameof(GetLocationDetailsAction);
	/// <summary>
	/// The logger instance for this action class.
	/// </summary>
	private readonly ILogger logger
		= Logging.GetLogger<GetLocationDetailsAction>();

	/// <summary>
	/// Gets the location identifier for which to resolve details.
	/// </summary>
	public long LocationId { get; set; }

	public async Task<LocationDetailsModel> Execute(DataContext dc, CancellationToken ct = default)
	{
		if (dc is null)
		{
			throw new ArgumentNullException(nameof(dc));
		}

		var totalStartTimestamp = Stopwatch.GetTimestamp();
		logger.LogInformation("Executing {TypeName} ...", TypeName);

		// Contracts are loaded through their join rows so GetContracts can reach each Contract;
		// identity resolution lets entities seen more than once share one instance without
		// tracking.
		var query = dc.Set<Data.Entities.Location>()
			.Include(it => it.Parent)
			.Include(it => it.Address)
			.Include(it => it.Type)
			.Include(it => it.Contracts)
				.ThenInclude(it => it.Contract)
			.AsNoTrackingWithIdentityResolution();

		var location = await query
			.FirstOrDefaultAsync(it => it.Id == LocationId, ct);

		// A missing location returns null before the completion log, so not-found calls log a
		// start and no elapsed time.
		if (location == null)
		{
			return null;
		}

		logger.LogInformation(
			"{TypeName} completed. Elapsed: {Elapsed}",
			TypeName,
			totalStartTimestamp.GetElapsedTime());

		// Type, Parent and Address are passed on as the loaded entities, not copied.
		return new LocationDetailsModel
		{
			Id = location.Id,
			SyncId = location.SyncId,
			Uuid = location.Uuid,
			Name = location.Name,
			Description = location.Description,
			Type = location.Type,
			Parent = location.Parent,
			Address = location.Address,
			Geolocation = location.Geolocation,
			Contracts = location.GetContracts()
		};
	}
}
