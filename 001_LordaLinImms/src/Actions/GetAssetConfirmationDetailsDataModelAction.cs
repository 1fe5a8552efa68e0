/*
 * Builds the confirmation details for one asset as seen by the current user. One left-joined query
 * loads the asset's sync id, confirmation time and confirming user's name, and the current user is
 * loaded next; if either is missing the result is null. The asset's active, enabled contract ids
 * are queried only when the confirmation time passes CanResetAssetConfirmation, and those ids then
 * feed the update-permission check behind the CanResetAssetConfirmation flag. Elapsed time is
 * logged on both exit paths.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Diagnostics;

namespace LordaLin.Imms.Actions
{
    public sealed class GetAssetConfirmationDetailsDataModelAction : IDataAction<AssetConfirmationDetailsDataModel>
    {
        /// <summary>
        /// Fixed at construction, so every Execute call looks up the same asset.
        /// </summary>
        private long assetId;
        private IHasUserSession hasUserSession;
        private readonly ILogger logger;
        private const string TypeName = "GetAssetConfirmationDetailsDataModelAction";

        public GetAssetConfirmationDetailsDataModelAction(long assetId, IHasUserSession hasUserSession)
        {
            this.assetId = assetId;
            this.hasUserSession = hasUserSession;
            logger = Logging.GetLogger<GetAssetConfirmationDetailsDataModelAction>();
        }

        public async Task<AssetConfirmationDetailsDataModel> Execute(DataContext dc, CancellationToken ct = default(CancellationToken))
        {
            ArgumentNullException.ThrowIfNull(dc, "dc");

            // Taken before any query so that both the early null return and the normal return can
            // log the total elapsed time.
            long startTimestamp = Stopwatch.GetTimestamp();

            logger.LogInformation("Executing {TypeName} ...", TypeName);

            AssetRecord asset = await GetAssetAsync(dc, assetId, ct);
            User user = await UserQueries.GetUserAsync(dc, hasUserSession, ct);

            // A missing asset and a missing user both give null, so callers must handle a null
            // model rather than an exception.
            if (asset == null  ||  user == null)
            {
                logger.LogInformation("Asset or user not found. AssetId: {AssetId}, UserId: {UserId}", assetId, hasUserSession.UserSession.UserId);

                logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(startTimestamp));

                return null;
            }

            // The contract query runs only when the confirmation state allows a reset; otherwise
            // the set stays null and no contract rows are read.
            HashSet<long> activeContractIds = asset.Confirmed.CanResetAssetConfirmation() ? await GetActiveContractIdsAsync(dc, assetId, ct) : null;
            // A null set makes the flag false without calling CanUpdateAsset, while an empty set
            // (no active contracts) is still passed to the permission check.
            bool canResetAssetConfirmation = activeContractIds != null  &&  user.CanUpdateAsset(activeContractIds);

            // ConfirmedDateString falls back to NotConfirmed when Confirmed is null, and
            // ConfirmedByName falls back to NotAvailable when the name is null.
            AssetConfirmationDetailsDataModel value = new AssetConfirmationDetailsDataModel
            {
                AssetSyncId = asset.SyncId,
                Model = new AssetConfirmationDetailsModel
                {
                    Confirmed = asset.Confirmed,
                    ConfirmArgbColor = asset.Confirmed.GetConfirmArgbColor(),
                    ConfirmedByName = asset.ConfirmedByName ?? AppResources.NotAvailable,
                    ConfirmedDateString = asset.Confirmed?.ToString(AppConstants.DateTimeFormat12Hour) ?? AppResources.NotConfirmed
                },

                CanResetAssetConfirmation = canResetAssetConfirmation
            };

            logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(startTimestamp));

            return value;
        }

        /// <summary>
        /// GroupJoin followed by SelectMany over DefaultIfEmpty forms a left outer join, so an
        /// asset whose ConfirmById matches no user still yields a record with NotAvailable as the
        /// name; the result is null only when no asset has this id.
        /// </summary>
        private static Task<AssetRecord> GetAssetAsync(DataContext dc, long assetId, CancellationToken ct)
        {
            return dc.Set<Asset>()
                .AsNoTracking()
                .Where(asset => asset.Id == assetId)
                .GroupJoin(
                    dc.Set<User>().AsNoTracking(),
                    asset => asset.ConfirmById,
                    user => user.Id,
                    (asset, userGroup) => new { asset, userGroup })
                .SelectMany(
                    h => h.userGroup.DefaultIfEmpty(),
                    (h, user) => new AssetRecord
                    {
                        SyncId = h.asset.SyncId,
                        Confirmed = h.asset.Confirmed,
                        ConfirmedByName = user != null ? user.FullName : AppResources.NotAvailable,
                    })
                .FirstOrDefaultAsync(ct);
        }

        /// <summary>
        /// The inner join keeps only links whose contract is Active and not Disabled, and the hash
        /// set collapses duplicate contract ids, for example two links to contract 7 give one
        /// entry.
        /// </summary>
        private static Task<HashSet<long>> GetActiveContractIdsAsync(DataContext dc, long assetId, CancellationToken ct)
        {
            return dc.Set<AssetContract>()
                .AsNoTracking()
                .Where(ac => ac.AssetId == assetId)
                .Join(
                    dc.Set<Contract>().AsNoTracking().Where(c => c.Status == ContractStatus.Active  &&  !c.Disabled),
                    ac => ac.ContractId,
                    c => c.Id,
                    (ac, _) => ac.ContractId)
                .ToHashSetAsync(ct);
        }

        /// <summary>
        /// Projection holding just the three columns this action reads, so the full asset entity is
        /// never loaded.
        /// </summary>
        private class AssetRecord
        {
            public long? SyncId { get; init; }
            public DateTime? Confirmed { get; init; }
            public string ConfirmedByName { get; init; }
        }
    }
}
