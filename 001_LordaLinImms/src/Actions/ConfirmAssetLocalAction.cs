/*
 * Applies an asset confirmation locally. It loads the current user and the asset, records the
 * asset as updated, stamps the update time and user, and sets or clears the confirmation. From the
 * updated asset it builds an AssetConfirm action for the server, and returns that action in a
 * snapshot together with the saved update records.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Immutable;
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Actions.Helpers;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using EntityUpdateType = LordaLin.Imms.Actions.Queue.EntityUpdateType;

namespace LordaLin.Imms.Actions;

public sealed class ConfirmAssetLocalAction(IHasUserSession hasUserSession, IFileManager fileManager)
    : EntityUpdateLocalAction<ConfirmAssetSnapshot>(hasUserSession, fileManager)
{
    public AssetConfirmModel? Model { get; set; }

    public override async Task<ConfirmAssetSnapshot> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        // Model must be assigned before Execute is called.
        if (Model is null) throw new InvalidOperationException(nameof(Model));

        var user = await LoadUserAsync(dc, ct)
                   ?? throw new InvalidOperationException("user");
        var asset = await LoadAssetAsync(dc, ct)
                    ?? throw new InvalidOperationException("asset");

        var mapper = new DataMapper();

        // The asset is registered for change tracking; the collected records are what
        // SaveUpdateRecordsAsync writes and the snapshot carries.
        TrackChanges<Asset>(EntityUpdateType.Update, asset);
        var now = DateTime.Now;
        asset.Updated = now;
        asset.UpdatedBy = user;
        asset.LastModified = now;
        // Unconfirming clears both fields: IsConfirmed false gives a null Confirmed date and a
        // null ConfirmBy.
        asset.Confirmed = Model.IsConfirmed ? Model.ConfirmedDate : null;
        asset.ConfirmBy = Model.IsConfirmed ? user : null;

        var action = new AssetConfirm
        {
            ActionId = Guid.NewGuid().ToString(),
            SkipDependencies = true,
            Entity = mapper.Map<Asset_MDTO>(asset),
            Confirmed = Model.IsConfirmed,
            EffectiveTime = Model.ConfirmedDate
        };

        await SaveUpdateRecordsAsync(dc, ct);

        return new ConfirmAssetSnapshot
        {
            Action = action,
            Updates = UpdateRecords.Values.ToImmutableHashSet()
        };
    }

    /// <summary>
    /// EntityId selects the asset; null when it is missing locally.
    /// </summary>
    private Task<Asset?> LoadAssetAsync(DbContext dc, CancellationToken ct) => dc.Set<Asset>().GetAssetDetails().FirstOrDefaultAsync(it => it.Id == EntityId, ct);
}
