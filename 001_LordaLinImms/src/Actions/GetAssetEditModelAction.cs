/*
 * Builds the edit model for one asset. It loads the asset and the session's user, and returns null
 * if either is missing. Otherwise it runs a nested custom-fields action on the same context and
 * token, and decides whether the user may delete. Elapsed time is logged on both exits.
 */
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Actions;

public sealed class GetAssetEditModelAction : IDataAction<AssetEditModel>
{
    /// <summary>
    /// Set once by the constructor and read only by Execute.
    /// </summary>
    private long _assetId;
    private IHasUserSession _hasUserSession;
    private IFileManager _fileManager;

    private readonly ILogger logger = Logging.GetLogger<GetAssetEditModelAction>();
    private const string TypeName = nameof(GetAssetEditModelAction);

    public GetAssetEditModelAction(long assetId, IHasUserSession hasUserSession, IFileManager fileManager)
    {
        _assetId = assetId;
        _hasUserSession = hasUserSession;
        _fileManager = fileManager;
    }

    public async Task<AssetEditModel?> Execute(DataContext dc, CancellationToken ct = default)
    {
        // Only the context is checked, before any logging or query runs.
        _ = dc ?? throw new ArgumentNullException(nameof(dc));
        // Taken before the queries, so both logged elapsed times cover the whole run.
        var totalStartTimestamp = Stopwatch.GetTimestamp();

        logger.LogInformation("Executing {TypeName} ...", TypeName);

        var asset = await AssetQueries.GetAssetAsync(dc, _assetId, ct);
        var user = await UserQueries.GetUserAsync(dc, _hasUserSession, ct);

        // A missing asset or user gives null, not an exception.
        if (asset == null || user == null)
        {
            logger.LogWarning("{TypeName}: Asset with ID {AssetId} or user not found.", TypeName, _assetId);
            logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, totalStartTimestamp.GetElapsedTime());
            return null;
        }

        // Keyed by the loaded asset's Id, but the user ID comes from the session, not the loaded
        // user.
        var customFieldsModel = await new GetEntityCustomFieldsAction<AssetCustomFieldsEntity>
        {
            Entity = new AssetCustomFieldsEntity(asset.Id),
            UserSyncId = _hasUserSession.UserSession.UserId,
            FileManager = _fileManager
        }.Execute(dc, ct);

        var model = new AssetEditModel(asset)
        {
            CustomFieldsAllContractsModel = customFieldsModel,
            CanDeleteContracts = user.CanDeleteAsset(asset.GetActiveContractIds())
        };

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, totalStartTimestamp.GetElapsedTime());
        return model;
    }
}
