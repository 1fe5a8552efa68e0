/*
 * Posts a staged activity creation to the server and merges the single returned activity into the
 * local entity inside one transaction. The server call happens before the transaction opens, and
 * the logging request is built from the same action.
 */
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Actions;

public sealed class CreateActivityServerAction : ActivityUpdateServerAction<ActivityCreate, CreateActivitySnapshot>
{
    public CreateActivityServerAction(
        IFileManager fileManager,
        IEventBus eventBus,
        Models.IHasUserSession hasUserSession,
        INetworkStatusMonitor networkStatusMonitor
    )
        : base(fileManager, eventBus, hasUserSession, networkStatusMonitor)
    {
    }

    protected override async Task CommitUpdates(DataContext dc, ImmsClient client, CancellationToken ct)
    {
        var result = await client.Activity.Create(Snapshot.Action, ct);

        var tx = await dc.BeginTransactionAsync(ct);

        try
        {
            var entity = await LoadEntityAsync(dc, ct);

            // Single() throws unless exactly one activity comes back, and the throw leaves the
            // transaction uncommitted.
            ProcessResultEntity(entity, result.Content.Data!.Single());

            await dc.SaveChangesAsync(ct);

            await tx.CommitAsync(ct);
        }
        finally
        {
            if (tx != null)
            {
                await tx.DisposeAsync();
            }
        }
    }

    protected override HttpRequestMessage GetHttpRequestForLogging(ImmsClient client)
    {
        return client.Activity.NewCreateRequest(Snapshot.Action);
    }
}
