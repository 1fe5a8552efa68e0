/*
 * Sends a device transit action held in Snapshot to the server and applies the response to the
 * local database. CommitAttachments uploads snapshot files and custom-field values, resolves
 * missing asset ids and adjusts installation dates inside Snapshot, then saves. CommitUpdates
 * sends Snapshot.Action as it then stands, so ids and dates patched earlier reach the server only
 * if CommitAttachments ran first. After the call, a local transaction applies the returned records
 * to a freshly loaded device and posts an edit event once committed.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Actions;

public sealed class CreateDeviceTransitServerAction : DeviceUpdateServerAction<DeviceTransit, CreateDeviceTransitSnapshot>
{
    public CreateDeviceTransitServerAction(IFileManager fileManager, IEventBus eventBus, IHasUserSession hasUserSession, INetworkStatusMonitor networkStatusMonitor)
        : base(fileManager, eventBus, hasUserSession, networkStatusMonitor) { }

    protected override async Task CommitAttachments(DataContext dc, ImmsClient client, CancellationToken ct)
    {
        await ProcessUploadFilesAsync(dc, client, ct);
        await ProcessCustomFieldsAsync(dc, client, ct);
        await ProcessAssetCustomFieldsAsync(dc, client, ct);
        // Runs after the upload and custom-field steps and edits Snapshot in place; the asset ids
        // it fills in are what the later transit call sends.
        await DoProcessAssetSnapshotAsync(dc, ct);

        await dc.SaveChangesAsync(ct);
    }

    protected override async Task CommitUpdates(DataContext dc, ImmsClient client, CancellationToken ct)
    {
        // Snapshot files are prepared before the request is built from Snapshot.Action.
        await ProcessSnapshotFilesBeforeSendingAsync(dc, ct);

        var result = await client.Device.Transit(Snapshot.Action.Entity.Id, Snapshot.Action, ct);

        // The server call has already finished, so the transaction is held only for local writes.
        var tx = await dc.BeginTransactionAsync(ct);
        try
        {
            // Clearing the tracker drops entities tracked during earlier steps, so the result is
            // applied to rows loaded fresh inside the transaction.
            dc.ChangeTracker.Clear();

            await ProcessResultUpdateAsync(dc, result, ct);

            // An empty Data list gives null here, which is what ProcessResultEntity then receives.
            var (device, deviceOnDto) = (await LoadEntityAsync(dc, ct), result.Content.Data.FirstOrDefault());
            ProcessResultEntity(device, deviceOnDto);

            await dc.SaveChangesAsync(ct);
            await tx.CommitAsync(ct);

            // Posted only after CommitAsync succeeds; any exception above skips the event.
            await EventBus.Post(new UpdatesCreatedEvent(new UpdateActionData(device.Id, UpdateActionType.Edit, UpdateActionObject.Device, UpdateActionKind.Local)));
        }
        finally
        {
            // Reached on success and on failure; if a step throws before CommitAsync, the
            // transaction is disposed uncommitted.
            if (tx != null)
            {
                await tx.DisposeAsync();
            }
        }
    }

    /// <summary>
    /// Builds a transit request from the same entity id and action that CommitUpdates passes to
    /// Device.Transit.
    /// </summary>
    protected override HttpRequestMessage GetHttpRequestForLogging(ImmsClient client)
    {
        return client.Device.NewTransitRequest(Snapshot.Action.Entity.Id, Snapshot.Action);
    }
    
    /// <summary>
    /// Installation and uninstallation carry separate custom-field edits; either, both or neither
    /// may be processed.
    /// </summary>
    private async Task ProcessAssetCustomFieldsAsync(DataContext dc, ImmsClient client, CancellationToken ct)
    {
        if (Snapshot.Action.AssetInstallation?.AssetEav != null)
        {
            await ProcessCustomFieldsAsync(dc, Snapshot.Action.AssetInstallation.AssetEav, client, ct);
        }

        if (Snapshot.Action.AssetUninstallation?.AssetEav != null)
        {
            await ProcessCustomFieldsAsync(dc, Snapshot.Action.AssetUninstallation.AssetEav, client, ct);
        }
    }

    /// <summary>
    /// Deleted values and deleted files are refreshed before new file values are uploaded; null or
    /// empty lists are skipped.
    /// </summary>
    private async Task ProcessCustomFieldsAsync(DataContext dc, AssetEdit assetEdit, ImmsClient client, CancellationToken ct)
    {
        if (assetEdit.DeletedValues != null && assetEdit.DeletedValues.Any())
        {
            await RefreshDeletedValuesAsync(dc, assetEdit.DeletedValues, ct);
        }

        if (assetEdit.DeletedFileValues != null && assetEdit.DeletedFileValues.Any())
        {
            await RefreshDeletedFilesAsync(dc, assetEdit.DeletedFileValues, ct);
        }

        if (assetEdit.FileValues != null && assetEdit.FileValues.Any())
        {
            await UploadEavFilesAsync(dc, client, assetEdit.FileValues, false, ct);
        }
    }

    /// <summary>
    /// The installation asset is resolved whenever present, even with a known id, because its
    /// Created time is also needed for the date check.
    /// </summary>
    private async Task DoProcessAssetSnapshotAsync(DbContext dc, CancellationToken ct)
    {
        var assetInstallation = Snapshot.Action.AssetInstallation;
        if (assetInstallation?.Asset != null)
        {
            var asset = await DoResolveAssetAsync(dc, assetInstallation.Asset.Uuid, ct);

            if (assetInstallation.Asset.Id == 0)
            {
                Snapshot.Action.AssetInstallation.Asset.Id = asset.SyncId ?? throw new InvalidOperationException("asset.SyncId");
            }

            if (asset.Created != null)
            {
                if (assetInstallation.Date != null)
                {
                    // An installation dated before the asset was created is moved to one minute
                    // after creation: created 10:00 and installed 09:30 becomes 10:01. An equal
                    // date is left as is.
                    if (DateTime.Compare(assetInstallation.Date.Value, asset.Created.Value) < 0)
                    {
                        Snapshot.Action.AssetInstallation.Date = asset.Created.Value.AddMinutes(1);
                    }
                }
            }
        }

        var assetUninstallation = Snapshot.Action.AssetUninstallation;
        // The uninstallation asset is looked up only when its id is still 0.
        if (assetUninstallation?.Asset is { Id: 0 })
        {
            var asset = await DoResolveAssetAsync(dc, assetUninstallation.Asset.Uuid, ct);
            Snapshot.Action.AssetUninstallation.Asset.Id = asset.SyncId ?? throw new InvalidOperationException("asset.SyncId");
        }
    }

    /// <summary>
    /// A null, empty or whitespace uuid throws ArgumentNullException; FirstAsync throws when no
    /// asset has that uuid.
    /// </summary>
    private static Task<Asset> DoResolveAssetAsync(DbContext dc, string assetUuid, CancellationToken ct)
    {
        if (string.IsNullOrWhiteSpace(assetUuid))
        {
            throw new ArgumentNullException(nameof(assetUuid));
        }

        return dc.Set<Asset>().FirstAsync(it => it.Uuid == assetUuid, ct);
    }
}
