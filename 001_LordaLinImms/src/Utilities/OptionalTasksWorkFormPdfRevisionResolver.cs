/*
 * Maps contract sync ids to local contract ids, runs the device, SR form and WT form resolvers on
 * those ids, and returns the union of their results. The parameterless ResolveAsync runs the
 * DbContext overload through the data action executor.
 */
using System.Diagnostics;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Utilities;

public sealed class OptionalTasksWorkFormPdfRevisionResolver
{
	private readonly ILogger logger;
	private readonly IDataActionExecutor dataActionExecutor;
	private readonly ISet<long> contractSyncIds;

	/// <summary>
	/// A null executor or sync id set throws ArgumentNullException.
	/// </summary>
	public OptionalTasksWorkFormPdfRevisionResolver(IDataActionExecutor dataActionExecutor, ISet<long> contractSyncIds)
	{
		logger = Logging.GetLogger<OptionalTasksWorkFormPdfRevisionResolver>();
		this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
		this.contractSyncIds = contractSyncIds ?? throw new ArgumentNullException(nameof(contractSyncIds));
	}

	public async Task<HashSet<long>> ResolveAsync(CancellationToken ct = default)
	{
		if (contractSyncIds.Count == 0)
		{
			return [];
		}

		// The method group passes the DbContext overload to the executor, which supplies the
		// context.
		return await dataActionExecutor.Run(ResolveAsync, ct);
	}

	public async Task<HashSet<long>> ResolveAsync(DbContext dc, CancellationToken ct = default)
	{
		if (contractSyncIds.Count == 0)
		{
			return [];
		}
			
		var totalWatch = Stopwatch.StartNew();
		// Contracts without a SyncId, or whose SyncId is not requested, are skipped, so
		// sub-resolvers may receive an empty set.
		var localContractIds = await dc.Set<Contract>()
			.Where(it => it.SyncId.HasValue && contractSyncIds.Contains(it.SyncId.Value))
			.Select(it => it.Id)
			.ToHashSetAsync(ct);

		// The device resolver's returned set serves as the accumulator, and UnionWith collapses
		// ids that several resolvers return.
		var workFormPdfRevisionIds = await new OptionalDeviceTasksWorkFormPdfRevisionResolver(localContractIds)
			.ResolveAsync(dc, ct);

		workFormPdfRevisionIds.UnionWith(
			await new OptionalSrFormTasksWorkFormPdfRevisionResolver(localContractIds)
				.ResolveAsync(dc, ct));

		workFormPdfRevisionIds.UnionWith(
			await new OptionalWtFormTasksWorkFormPdfRevisionResolver(localContractIds)
				.ResolveAsync(dc, ct));

		logger.LogInformation("{TypeName} resolved work form pdf revision ids. Elapsed: {Elapsed}", GetType().Name, totalWatch.Elapsed);

		return workFormPdfRevisionIds;
	}
}
