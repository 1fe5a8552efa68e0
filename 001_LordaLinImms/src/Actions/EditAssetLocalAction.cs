/*
 * Records a local edit of an existing asset and produces a snapshot that can be queued for the
 * server. Execute loads the user and asset, stamps audit fields, and applies the model and its
 * contracts to the tracked entity. It then maps the asset into an AssetEdit, adds custom fields
 * and bound device attributes, and saves the change records. The snapshot returned carries both
 * the edit and those records.
 */
using EntityUpdateType = LordaLin.Imms.Actions.Queue.EntityUpdateType;
namespace LordaLin.Imms.Actions;

public sealed class EditAssetLocalAction(IHasUserSession hasUserSession, IFileManager fileManager) : AssetEditLocalAction<AssetEdit, EditAssetSnapshot>(hasUserSession, fileManager)
{
    private const string TypeName = nameof(EditAssetLocalAction);

    private readonly ILogger logger = Logging.GetLogger<EditAssetLocalAction>();

    public AssetEditModel Model { get; init; }

    public override async Task<EditAssetSnapshot> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        // The model must be present and must describe an existing asset; a create request is
        // rejected here.
        if (Model == null)
            throw new InvalidOperationException(nameof(Model));
        if (Model.IsCreate)
            throw new InvalidOperationException(nameof(Model.IsCreate));

        long totalWatchStartTimestamp = Stopwatch.GetTimestamp();
        logger.LogInformation("Executing {TypeName} ...", TypeName);

        User user = (await LoadUserAsync(dc, ct)) ?? throw new InvalidOperationException(nameof(user));
        Asset asset = (await LoadAssetAsync(dc, ct)) ?? throw new InvalidOperationException(nameof(asset));

        var mapper = new DataMapper();

        // Track changes and handle entity updates
        TrackChanges(EntityUpdateType.Update, asset);
        // One timestamp is read so that Updated and LastModified carry the same local time.
        DateTime now = DateTime.Now;
        asset.Updated = now;
        asset.UpdatedBy = user;
        asset.LastModified = now;
        await UpdateAssetFromModel(dc, asset, Model, ct);

        // Process model contracts
        await AssetEditModelContractsAsync(dc, Model, asset, mapper, ct);
        // The same mapper serves both the contracts step and the asset mapping below, so it is
        // reset between them.
        mapper.Reset();

        var assetEdit = new AssetEdit
        {
            ActionId = Guid.NewGuid().ToString(),
            SkipDependencies = true,
            Entity = mapper.Map<Asset_MDTO>(asset)
        };

        // Process custom fields
        await ProcessCustomFieldsAsync(dc, asset, assetEdit, ct);

        // Process and save device attributes
        long deviceId = await GetDeviceIdAsync(dc, ct);
        // A device ID of zero means no device is bound, so attribute saving is skipped.
        if (deviceId != 0)
        {
            // All custom fields from every group are flattened into one array; when CustomFields
            // is null, null is passed on.
            CustomField[] customFields = CustomFields?.GroupTypeMap.SelectMany(it => it.Value).ToArray();
            await SaveBoundDeviceAttributesAsync(dc, asset, deviceId, customFields, ct);
        }

        // Save updates
        await SaveUpdateRecordsAsync(dc, ct);

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));
        // The update records collected during tracking are copied into a set for the snapshot.
        return new EditAssetSnapshot
        {
            Action = assetEdit,
            Updates = UpdateRecords.Values.ToHashSet()
        };
    }
}
