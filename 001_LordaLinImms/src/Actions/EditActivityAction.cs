/*
 * Queues an edit of an activity and later sends it to the server. The local action applies the
 * model to the stored activity, saves its update records and returns a snapshot that holds an
 * ActivityEdit request. The server action fills in server IDs that were still missing, sends the
 * request, then writes the reply back onto the local activity inside a transaction.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Net.Http;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Actions;

public sealed class EditActivitySnapshot : ActivityUpdateSnapshot<ActivityEdit>
{
    /// <summary>
    /// Null-conditional access keeps the description usable when no action or entity is set; the ID
    /// then prints empty.
    /// </summary>
    public override string Description => $"Edit Activity: with ID: {Action?.Entity?.Id}";
}

public sealed class EditActivityLocalAction : ActivityUpdateLocalAction<ActivityEdit, EditActivitySnapshot>
{
    private const string TypeName = nameof(EditActivityLocalAction);
    private readonly ILogger logger = Logging.GetLogger<EditActivityLocalAction>();

    public EditActivityLocalAction(IHasUserSession hasUserSession, IFileManager fileManager)
        : base(hasUserSession, fileManager)
    {
    }

    public override async Task<EditActivitySnapshot> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc, nameof(dc));
        // Only edits are handled here; a null Model does not trip this check.
        if (Model?.IsCreate is true)
        {
            throw new InvalidOperationException("Model.IsCreate");
        }

        var totalWatchStartTimestamp = Stopwatch.GetTimestamp();
        logger.LogInformation("Executing {TypeName} ...", TypeName);

        var activity = await LoadActivityAsync(dc, ct) ?? throw new InvalidOperationException("activity");
        var mapper = new DataMapper();

        var dto = await UpdateActivityFromModel(dc, activity, Model, mapper, ct);
        mapper.Reset();

        // Every request built here sets SkipDependencies, and each call gets a new GUID as its
        // ActionId.
        var action = new ActivityEdit
        {
            ActionId = Guid.NewGuid().ToString(),
            SkipDependencies = true,
            Entity = dto
        };
        await SaveUpdateRecordsAsync(dc, ct);

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));
        // ImmutableHashSet drops any duplicate update records collected during the edit.
        return new EditActivitySnapshot { Action = action, Updates = UpdateRecords.Values.ToImmutableHashSet() };
    }
}

public sealed class EditActivityServerAction : ActivityUpdateServerAction<ActivityEdit, EditActivitySnapshot>
{
    public EditActivityServerAction(IFileManager fileManager, IEventBus eventBus, IHasUserSession hasUserSession, INetworkStatusMonitor networkStatusMonitor)
        : base(fileManager, eventBus, hasUserSession, networkStatusMonitor)
    {
    }

    protected override async Task CommitUpdates(DataContext dc, ImmsClient client, CancellationToken ct)
    {
        // An ID of 0 means the server ID was not known when the snapshot was built. It is taken
        // from the local activity's SyncId and stored in the snapshot so a later rollback sees it.
        // If either lookup fails, an error is logged and nothing is sent.
        if (Snapshot.Action.Entity.Id == 0)
        {
            // In the unlikely event that the sync ID was not assigned to this activity yet...
            var activity = await LoadEntityAsync(dc, ct);
            if (activity is null)
            {
                Logging.GetLogger<EditActivityServerAction>().LogError("Activity not found for edit activity server action");
                return;
            }
            if (activity.SyncId is null)
            {
                Logging.GetLogger<EditActivityServerAction>().LogError("Activity does not have a valid sync ID");
                return;
            }
            Snapshot.Action.Entity.Id = (long)activity.SyncId; // gets set in snapshot for later rollback

            // Same with billable labor, we need to set the ID if it was not set yet
            var billableLaborDto = Snapshot.Action.Entity.BillableLabor;
            // The billable labor ID is filled the same way, but only when the DTO has one with ID
            // 0 and the local activity has a synced billable labor.
            if (billableLaborDto is not null
                && billableLaborDto.Id == 0
                && activity.BillableLabor is not null)
            {
                if (activity.BillableLabor.SyncId is not null)
                {
                    Snapshot.Action.Entity.BillableLabor.Id = (long)activity.BillableLabor.SyncId;
                }
            }
        }

        await ProcessSnapshotFilesBeforeSendingAsync(dc, ct);

        // Update activity
        var result = await client.Activity.Update(Snapshot.Action.Entity.Id, Snapshot.Action, ct);

        var tx = await dc.BeginTransactionAsync(ct);
        try
        {
            // Clearing the change tracker makes the reload read the stored activity instead of
            // entities this context already tracks.
            dc.ChangeTracker.Clear();

            // Update the entity with the results from the server
            var activity = await LoadEntityAsync(dc, ct);
            // Single throws unless the reply holds exactly one activity; CommitAsync is then
            // skipped, so the reply is not saved.
            ProcessResultEntity(activity, result.Content.Data.Single());
            await dc.SaveChangesAsync(ct);

            await tx.CommitAsync(ct);
        }
        finally
        {
            if (tx is not null)
            {
                await tx.DisposeAsync();
            }
        }
    }

    protected override HttpRequestMessage GetHttpRequestForLogging(ImmsClient client)
    {
        // Builds the same update request that CommitUpdates sends, for logging.
        return client.Activity.NewUpdateRequest(Snapshot.Action.Entity.Id, Snapshot.Action);
    }
}
