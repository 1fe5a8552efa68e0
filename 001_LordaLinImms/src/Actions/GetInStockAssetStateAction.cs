using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Actions;

/// <summary>
/// Provides an instrumented, set-based path for resolving the system <c>In Stock</c>
/// <see cref="AssetState"/> via the unified data-action boundary.
/// </summary>
public sealed class GetInStockAssetStateAction
	: IDataAction<AssetState>
{
	/// <summary>
	/// The canonical type name used for logging and diagnostics.
	/// </summary>
	private const string TypeName = nameof(GetInStockAssetStateAction);
	/// <summary>
	/// The logger instance for this action class.
	/// </summary>
	private readonly ILogger logger
		= Logging.GetLogger<GetInStockAssetStateAction>();

	/// <summary>
	/// Returns the first state whose name is exactly "In Stock", or null when no such row exists;
	/// the match is on the literal name, so renaming the state breaks this lookup.
	/// </summary>
	public async Task<AssetState> Execute(DataContext dc, CancellationToken ct = default)
	{
		ArgumentNullException.ThrowIfNull(dc);

		var totalStartTimestamp = Stopwatch.GetTimestamp();
		logger.LogInformation("Executing {TypeName} ...", TypeName);

		// FirstOrDefaultAsync takes no ordering, so if several rows share the name, which one
		// comes back is not fixed.
		var result = await dc.Set<AssetState>()
			.FirstOrDefaultAsync(it => it.Name == AppConstants.InStockAssetName, ct);

		logger.LogInformation(
			"{TypeName} completed. Elapsed: {Elapsed}",
			TypeName,
			totalStartTimestamp.GetElapsedTime());

		return result;
	}
}
