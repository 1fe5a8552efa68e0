/*
 * Downloads the production cells for one user and replaces the local ProductionCellPerson rows
 * with them. FetchData must run first, since it stores the HTTP result in a field that ProcessData
 * reads and Dispose releases.
 */
using System.Diagnostics;

using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Import;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;

namespace LordaLin.Imms.Actions.Network;

public sealed class GetUserProductionCellsNetworkAction : AbstractTwoStepNetworkAction
{
	public long UserId { get; init; }

	public IProgress<ProgressUpdate>? Progress { get; init; }

	private HttpResult<MobileListResult<ProductionCellPerson_DTO>>? productionCellPersonResult;

	public override async Task FetchData(ImmsClient client, CancellationToken ct = default)
	{
		ArgumentNullException.ThrowIfNull(client);
		ct.ThrowIfCancellationRequested();

		Progress?.Report(new ProgressUpdate { Message = AppResources.LoadingProductionCells });
		productionCellPersonResult = await client.User
			.ProductionCells(UserId, ct);
	}

	public override async Task ProcessData(DataContext dc, CancellationToken ct = default)
	{
		ArgumentNullException.ThrowIfNull(dc);

		var data = productionCellPersonResult?.Content?.Data;

		// A null or empty list goes to the default branch. That branch still deletes all
		// ProductionCellPerson rows, so old links do not remain.
		switch (data)
		{
		case not null and { Count: > 0 }:
		{
			ct.ThrowIfCancellationRequested();
			var stopwatch = Stopwatch.StartNew();
			Progress?.Report(new ProgressUpdate { Message = AppResources.ImportingProductionCells });

			Logger.LogInformation("Building data import...");
			stopwatch.Restart();
			// The delete is the import's pre-step. Old rows are removed as part of running the
			// built import, not while it is being built.
			var dataImport = DataImport.NewDataModelImport(dc)
				.RunBeforeImport((_, _) => dc.Set<ProductionCellPerson>().ExecuteDeleteWithBackoffAsync(ct))
				.AddRange(data, ct)
				.Build(ct);
			Logger.LogInformation("Import created. Elapsed: {Elapsed}", stopwatch.Elapsed);

			productionCellPersonResult = null;
			await dataImport.RunImport(dc, ct);
			break;
		}
		default:
			Logger.LogInformation("No Production Cell Persons downloaded");
			await dc.Set<ProductionCellPerson>().ExecuteDeleteWithBackoffAsync(ct);
			break;
		}
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			productionCellPersonResult?.Dispose();
		}
	}
}
