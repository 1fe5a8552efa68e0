/*
 * Sends a queued drawing edit to the server by its SyncId and stores the returned drawing locally.
 * The load, apply and save steps run in one transaction.
 */
namespace LordaLin.Imms.Actions;

public sealed class EditDrawingServerAction(
    IFileManager fileManager,
    IEventBus eventBus,
    IHasUserSession hasUserSession,
    INetworkStatusMonitor networkStatusMonitor
) : DrawingUpdateServerAction<EditDrawingSnapshot>(fileManager, eventBus, hasUserSession, networkStatusMonitor)
{
    protected override async Task CommitUpdates(
        DataContext dc,
        ImmsClient client,
        CancellationToken ct
    )
    {
        var response = await client.DrawingPublic.Edit(Snapshot.DrawingId, Snapshot.Action, ct);

        await using var tx = await dc.BeginTransactionAsync(ct);

        Drawing drawing = await LoadEntityAsync(dc, ct);
        Drawing_PDTO result = response.Content;
        // Copies the server's reply onto the local drawing before saving.
        ProcessResultEntity(drawing, result);

        await dc.SaveChangesAsync(ct);
        await tx.CommitAsync(ct);
    }

    protected override HttpRequestMessage GetHttpRequestForLogging(ImmsClient client)
    {
        return client.DrawingPublic.NewEditRequest(Snapshot.DrawingId, Snapshot.Action);
    }
}
