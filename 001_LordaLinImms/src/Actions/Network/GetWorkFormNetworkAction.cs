/*
 * Fetches work forms from the server and imports them into the local data context in one import.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Import;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Actions.Network;

public sealed class GetWorkFormNetworkAction : AbstractNetworkAction, INetworkAction
{
	private readonly ISet<long> workFormSyncIds;

	public GetWorkFormNetworkAction(ISet<long> workFormSyncIds)
	{
		this.workFormSyncIds = workFormSyncIds ?? throw new ArgumentNullException(nameof(workFormSyncIds));
	}

	public async Task Execute(DataContext dc, ImmsClient client, CancellationToken ct = default)
	{
		ArgumentNullException.ThrowIfNull(dc);
		ArgumentNullException.ThrowIfNull(client);

		// An empty id set is sent as null. The result is disposed when the method returns.
		using var result = await client.WorkForm
			.AllEntities(workFormSyncIds.Count > 0 ? workFormSyncIds : null, ct);

		var data = result?.Content?.Data;

		// When there is no data, nothing is imported and no local rows are removed.
		if (data is null)
		{
			return;
		}

		await DataImport.NewDataModelImport(dc)
			.AddRange(data, ct)
			.Build(ct)
			.RunImport(dc, ct);
	}
}
