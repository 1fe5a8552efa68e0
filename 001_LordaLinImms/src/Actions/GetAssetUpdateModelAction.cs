/*
 * Builds the model for editing one asset. It loads the asset, optionally loads a requested machine
 * transition with its source and target, and drops that transition when the asset is checked out
 * and not owned by the session's user. The resulting transition is passed to the custom-fields
 * action, and both are wrapped in an AssetUpdateModel. A missing asset yields null instead of a
 * model, and elapsed time is logged on both exits.
 */
using System.Diagnostics;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions;

public sealed class GetAssetUpdateModelAction ( //
    long assetId,
    long? transitionId,
    IHasUserSession hasUserSession,
    IFileManager fileManager) : IDataAction<AssetUpdateModel>
{
    #region Private fields

    private readonly long assetId = assetId;
    private readonly long? transitionId = transitionId;
    private readonly IHasUserSession hasUserSession = hasUserSession;
    private readonly IFileManager fileManager = fileManager;
    private readonly ILogger logger = Logging.GetLogger<GetAssetUpdateModelAction>();
    private const string TypeName = nameof(GetAssetUpdateModelAction);

    #endregion Private fields

    public async Task<AssetUpdateModel?> Execute( //
        DataContext dc,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        // Taken before the first query so that each completion log covers the whole run, including
        // the not-found exit.
        var stopwatch = Stopwatch.GetTimestamp();

        this.logger.LogInformation("Executing {TypeName} ...", TypeName);

        var asset = await AssetQueries.GetAssetAsync(dc, this.assetId, ct);

        if (asset is null)
        {
            this.logger.LogWarning("{TypeName}: Asset with ID {AssetId} not found.", TypeName, this.assetId);

            this.logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(stopwatch));

            // Callers get null, not an exception, for an unknown asset ID; the completion log
            // above is still written.
            return null;
        }

        // transition ID null if not transitioning this asset
        var transition = default(AssetMachineTransition);

        // An ID that matches no row leaves the transition null through FirstOrDefaultAsync, so the
        // model is then built as a plain edit.
        if (this.transitionId is not null)
        {
            // Find the transition
            transition = await dc.Set<AssetMachineTransition>()
                .Include(it => it.Source)
                .Include(it => it.Target)
                .FirstOrDefaultAsync(it => it.Id == this.transitionId!.Value, ct);

            // Asset checked out by another user
            if (transition is not null && asset.CheckoutUserSyncId is not null && //
                !asset.IsOwnedByUser(this.hasUserSession.UserSession.UserId))
            {
                // This asset is being transitioned by another user, so we don't need the transition
                transition = null;
            }
        }

        // use asset machine transition rule set
        var customFields = await new GetEntityCustomFieldsAction<AssetCustomFieldsEntity>
        {
            Entity = new AssetCustomFieldsEntity(asset.Id),
            UserSyncId = this.hasUserSession.UserSession.UserId,
            FileManager = this.fileManager,
            Transition = transition,
        }.Execute(dc, ct);

        // Model and custom fields receive the same transition value, so both are null together
        // once another user's checkout has cleared it.
        var model = new AssetUpdateModel(asset)
        {
            AssetId = asset.Id,
            AssetSyncId = asset.SyncId,
            IsBackdatingEnabled = this.hasUserSession.IsBackdatingEnabled(),
            Transition = transition,
            CustomFieldsAllContractsModel = customFields,
        };

        this.logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(stopwatch));

        return model;
    }
}
