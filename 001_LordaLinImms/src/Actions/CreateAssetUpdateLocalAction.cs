using AssetUpdate = LordaLin.Imms.Client.AssetUpdate;
using EntityUpdateType = LordaLin.Imms.Actions.Queue.EntityUpdateType;
namespace LordaLin.Imms.Actions;

/// <summary>
/// Represents a local, in-app action that will create an asset update model. The action does the following:
/// <para>
/// 1. Creates an asset update model if it doesn't exist, or updates an existing one
/// </para>
/// <para>
/// 2. Aggregates the changes made to the asset update model into an 'AssetUpdate_DTO' model
/// </para>
/// <para>
/// 3. Creates a 'AssetUpdate' model that holds the 'AssetUpdate_DTO' model and the root entity (Asset) DTO model
/// </para>
/// <para>
/// 4. If device attributes are set, it will update them to be persisted when the snapshot is synced
/// </para>
/// </summary>
/// <remarks>
/// Updates the asset's attributes as well as any attributes of the bound device
/// </remarks>
/// <param name="hasUserSession">Provides access to user session information</param>
/// <param name="fileManager">Handles interactions with the file system</param>
public class CreateAssetUpdateLocalAction(IHasUserSession hasUserSession, IFileManager fileManager) : AssetUpdateLocalAction<AssetUpdate, CreateAssetUpdateSnapshot>(hasUserSession, fileManager)
{
	/// <summary>
	/// Used in log messages so start and completion lines can be matched.
	/// </summary>
	private const string TypeName = nameof(CreateAssetUpdateLocalAction);

	private readonly ILogger logger = Logging.GetLogger<CreateAssetUpdateLocalAction>();

	/// <summary>
	/// Holds the data for this action
	/// </summary>
	public AssetUpdateModel Model { get; init; }

	/// <inheritdoc />
	public override async Task<CreateAssetUpdateSnapshot> Execute(DataContext dc, CancellationToken ct = default)
	{
		ArgumentNullException.ThrowIfNull(dc);

		var stopwatch = Stopwatch.GetTimestamp();

		logger.LogInformation("Executing {TypeName} ...", TypeName);

		// 1. Load user and asset
		var user = await LoadUserAsync(dc, ct);

		if (user is null)
			throw new InvalidOperationException(nameof(user));

		var asset = await LoadAssetAsync(dc, ct);

		if (asset is null)
			throw new InvalidOperationException(nameof(asset));

		// Setup action dependencies
		var dataMapper = new DataMapper();

		// 2. Track changes on an asset
		TrackChanges(EntityUpdateType.Update, asset);

		// 3. Create an update model
		var now = DateTime.Now;
		// A fresh update entity is passed in; UpdateLocalEntityUpdate decides whether to merge
		// into an existing one.
		var updateEntity = new Data.Entities.AssetUpdate();

		// 4. Update the asset's modification info
		asset.Updated = now;
		// Updated and LastModified share one timestamp so both fields agree for this change.
		asset.UpdatedBy = user;
		asset.LastModified = now;

		// 5. Update local entity update with (incremental) updates
		var updated = await UpdateLocalEntityUpdate(dc, asset, updateEntity, Model, user, dataMapper, now, ct);
		// The mapper is reset before mapping the asset so state from the update mapping does not
		// carry into the action's entity.
		dataMapper.Reset();

		// 6. Create an action object
		var action = new AssetUpdate
		{
			ActionId = Guid.NewGuid().ToString(),
			SkipDependencies = true,
			Entity = dataMapper.Map<Asset_MDTO>(asset),
			EntityUpdate = updated,
		};

		// Custom fields are attached after the action exists because they are written onto it.
		await ProcessCustomFieldsAsync(dc, asset, action, ct);

		var deviceId = await GetDeviceIdAsync(dc, ct);
		// A device id of zero means no device is bound, so device attributes are skipped.
		if (deviceId != 0)
		{
			// 7. Save attributes to the bound device, if any
			var attributes = CustomFields?
				.GroupTypeMap
				.SelectMany(it => it.Value)!
				.ToArray();

			// If CustomFields is null the attributes array is null here, despite the suppression.
			await SaveBoundDeviceAttributesAsync(dc, asset, deviceId, attributes!, ct);
		}

		// Update records are saved last so they include the asset, update and device changes made
		// above.
		await SaveUpdateRecordsAsync(dc, ct);
		logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(stopwatch));

		// The snapshot copies the update records at this point; later changes to UpdateRecords do
		// not reach it.
		return new CreateAssetUpdateSnapshot
		{
			Action = action,
			Updates = UpdateRecords.Values.ToHashSet(),
		};
	}
}
