using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Actions;

/// <summary>
/// Server-side action to edit a location by sending update to backend API.
/// </summary>
/// <param name="fileManager">File manager instance.</param>
/// <param name="eventBus">Event bus instance.</param>
/// <param name="hasUserSession">User session provider.</param>
/// <param name="networkStatusMonitor">Network status monitor instance.</param>
public sealed class EditLocationServerAction(
    IFileManager fileManager,
    IEventBus eventBus,
    IHasUserSession hasUserSession,
    INetworkStatusMonitor networkStatusMonitor
) : LocationUpdateServerAction<LocationEdit, EditLocationSnapshot>(
    fileManager,
    eventBus,
    hasUserSession,
    networkStatusMonitor
)
{
    /// <summary>
    /// Sends the custom fields through the client and then saves them in one step, so a custom
    /// field that fails to process is never saved.
    /// </summary>
    protected override async Task CommitAttachments(DataContext dc, ImmsClient client, CancellationToken ct)
    {
        await ProcessCustomFieldsAsync(dc, client, ct);
        await dc.SaveChangesAsync(ct);
    }

    protected override async Task CommitUpdates(DataContext dc, ImmsClient client, CancellationToken ct)
    {
        // Process snapshot files before sending
        await ProcessSnapshotFilesBeforeSendingAsync(dc, ct);

        // Send to backend API
        var result = await client.Location.Edit(Snapshot.Action.Entity.Id, Snapshot.Action, ct);

        // Persist result
        await using var tx = await dc.BeginTransactionAsync(ct);
        // Clears everything tracked from before the request so the result below is applied to
        // freshly loaded rows and not to stale entities.
        dc.ChangeTracker.Clear();

        var location = await LoadEntityAsync(dc, ct);
        // Single() throws unless the response holds exactly one location, and the throw happens
        // before the transaction commits.
        await ProcessResultEntityAsync(dc, location, result.Content.Data.Single(), ct);
        await dc.SaveChangesAsync(ct);
        await tx.CommitAsync(ct);
    }

    /// <summary>
    /// Builds the same edit request as CommitUpdates so the logged request matches the one that was
    /// sent.
    /// </summary>
    protected override System.Net.Http.HttpRequestMessage GetHttpRequestForLogging(ImmsClient client)
    {
        return client.Location.NewEditRequest(Snapshot.Action.Entity.Id, Snapshot.Action);
    }
}
