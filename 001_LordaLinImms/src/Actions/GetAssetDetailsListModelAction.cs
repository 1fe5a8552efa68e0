/*
 * Assembles the details list model for the asset identified by AssetId, which must be set before
 * Execute. The asset, the current user and the read permission are checked in turn, and a failure
 * at any of them returns null. It then loads the instance settings and the asset's first device,
 * derives the update, reset and confirm flags, loads pending work for non-consumable assets and
 * loads custom fields for every asset. Completion time is logged only on the success path.
 */
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Utilities;
using Microsoft.Extensions.Logging;
using System.Diagnostics;

namespace LordaLin.Imms.Actions
{
    public class GetAssetDetailsListModelAction : IDataAction<AssetDetailsListModel>
    {
        private readonly IHasUserSession hasUserSession;
        private readonly IFileManager fileManager;
        private readonly ILogger logger;
        private const string TypeName = "GetAssetDetailsListModelAction";

        public GetAssetDetailsListModelAction(IHasUserSession hasUserSession, IFileManager fileManager)
        {
            this.hasUserSession = hasUserSession ?? throw new ArgumentNullException("hasUserSession");
            this.fileManager = fileManager ?? throw new ArgumentNullException("fileManager");
            logger = Logging.GetLogger<GetAssetDetailsListModelAction>();
        }

        /// <summary>
        /// Must be set before Execute; left unset it stays 0 and that id is queried.
        /// </summary>
        public long AssetId { get; set; }

        public async Task<AssetDetailsListModel> Execute(DataContext dc, CancellationToken ct = default(CancellationToken))
        {
            ArgumentNullException.ThrowIfNull(dc, "dc");

            long totalStartTimestamp = Stopwatch.GetTimestamp();

            logger.LogInformation("Executing {TypeName} ...", TypeName);

            Asset asset = await AssetQueries.GetAssetAsync(dc, AssetId, ct);

            // Returns without the completion log line, unlike the success path.
            if (asset == null)
            {
                return null;
            }

            User user = await UserQueries.GetUserAsync(dc, hasUserSession, ct);

            if (user == null)
            {
                return null;
            }

            // The same set drives both the read check here and the update check that sets
            // CanUpdate.
            ISet<long> activeContractIds = asset.GetActiveContractIds();

            if (!user.CanReadAsset(activeContractIds))
            {
                logger.LogInformation("User has no permissions to read asset {SyncId}", asset.SyncId);
                return null;
            }

            InstanceSetting instanceSetting = await InstanceSettingQueries.GetInstanceSettingAsync(dc, ct);
            // Only the first device is shown; with no devices, DeviceId and DeviceResolveName are
            // null.
            Device device = asset.Devices.FirstOrDefault();

            AssetDetailsListModel model = new AssetDetailsListModel
            {
                AssetDetailsModel = new AssetDetailsModel(asset, instanceSetting)
                {
                    DeviceId = device?.Id,
                    DeviceResolveName = device?.ResolveName
                },

                CanUpdate = user.CanUpdateAsset(activeContractIds),
                IsTrackableAsset = asset.IsTrackable
            };

            // Reset needs update permission plus a confirmation state that allows a reset.
            // Confirming needs a trackable asset plus update permission, so a trackable asset and
            // a user who can update give CanConfirmAsset true.
            model.CanResetAssetConfirmation = model.CanUpdate  &&  asset.Confirmed.CanResetAssetConfirmation();
            model.CanConfirmAsset = model.IsTrackableAsset  &&  model.CanUpdate;

            // Consumable assets skip the pending work lookup, leaving TransitionsSource as the
            // model created it.
            if (!model.AssetDetailsModel.IsConsumable)
            {
                model.TransitionsSource.Set(await new GetAssetPendingWorkDataAction { AssetId = AssetId, UserId = hasUserSession.UserSession.UserId }.Execute(dc, ct));
            }

            // Custom fields are fetched for every asset the user may read, keyed by AssetId and
            // the session user id.
            model.CustomFieldsModel = await new GetEntityCustomFieldsAction<AssetCustomFieldsEntity>
            {
                Entity = new AssetCustomFieldsEntity(AssetId),
                UserSyncId = hasUserSession.UserSession.UserId,
                FileManager = fileManager
            }.Execute(dc, ct);

            logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalStartTimestamp));

            return model;
        }
    }
}
