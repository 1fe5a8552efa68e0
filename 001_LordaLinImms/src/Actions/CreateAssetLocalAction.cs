/*
 * Creates a new asset locally from an AssetEditModel, tracks it as an addition, and builds the
 * AssetCreate action for the server. Execute requires a create model and a loaded user, fills the
 * new asset from the model and its contracts, and names it locally. It then serializes the asset
 * through a reset mapper, adds custom fields to the action, saves the update records, and logs the
 * total elapsed time.
 */
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Collections.Immutable;
using System.Diagnostics;
using EntityUpdateType = LordaLin.Imms.Actions.Queue.EntityUpdateType;

namespace LordaLin.Imms.Actions;

///<inheritdoc/>
public sealed class CreateAssetLocalAction : AssetEditLocalAction<AssetCreate, CreateAssetSnapshot>
{
    private const string TypeName = nameof(CreateAssetLocalAction);
    private readonly ILogger logger = Logging.GetLogger<CreateAssetLocalAction>();

    public CreateAssetLocalAction(IHasUserSession hasUserSession, IFileManager fileManager)
        : base(hasUserSession, fileManager)
    {
    }

    public AssetEditModel? Model { get; set; }

    public string? AssetUuid { get; set; }

    /// <summary>
    /// Given a <see cref="DataContext"/>, it returns an <see cref="Asset"/> with actual data from the DB.
    /// </summary>
    protected override Task<Asset?> LoadAssetAsync(DataContext dc, CancellationToken ct)
    {
        // FirstOrDefaultAsync returns null when no asset has EntityId. The model's manufacturer is
        // loaded together with the update details.
        return dc.Set<Asset>()
                 .GetDetailsForUpdate()
                 .Include(it => it.Model.Manufacturer)
                 .FirstOrDefaultAsync(it => it.Id == EntityId, ct);
    }

    public override async Task<CreateAssetSnapshot> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        // Fails when Model is null as well as when IsCreate is false.
        if (Model is not { IsCreate: true })
        {
            throw new InvalidOperationException($"IsCreate");
        }

        long totalWatchStartTimestamp = Stopwatch.GetTimestamp();

        logger.LogInformation("Executing {TypeName} ...", TypeName);

        var user = await LoadUserAsync(dc, ct) ?? throw new InvalidOperationException("user");

        // One timestamp is shared by Created, Updated and LastModified, so all three match
        // exactly.
        DateTime now = DateTime.Now;

        // AssetUuid may be null. The materialized path starts out empty.
        var asset = new Asset
        {
            Uuid = AssetUuid,
            Created = now,
            CreatedBy = user,
            Updated = now,
            UpdatedBy = user,
            LastModified = now,
            MaterializedPath = new MaterializedPath { Path = string.Empty }
        };

        await UpdateAssetFromModel(dc, asset, Model, ct);

        DataMapper mapper = new();

        await AssetEditModelContractsAsync(dc, Model, asset, mapper, ct);

        asset.SetAssetNameLocally();

        // Make sure that changes are tracked before resetting the mapper for the proper serialization
        // of the results for logging.
        TrackChanges(EntityUpdateType.Add, asset);

        mapper.Reset();

        /*
         * 'AssetEditModel'     -> 'Asset'                      ( includes setting up child entities )
         * => persist
         * => 'Asset'           -> 'Asset_MDTO'
         * => 'Asset_MDTO'      -> 'AssetCreate'                ( this is what is used for online IMMS )
         */

        AssetCreate action = new()
        {
            ActionId = Guid.NewGuid().ToString(),
            SkipDependencies = true,
            Entity = mapper.Map<Asset_MDTO>(asset)
        };

        // Custom fields are handled after mapping, using both the asset and the action already
        // built.
        await ProcessCustomFieldsAsync(dc, asset, action, ct);

        await SaveUpdateRecordsAsync(dc, ct);

        // Copies asset.Id back to the caller's model once the update records have been saved.
        Model.AssetId = asset.Id;

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}",
            TypeName, StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));

        return new CreateAssetSnapshot
        {
            Action = action,
            Updates = UpdateRecords.Values.ToImmutableHashSet(),
        };
    }
}
