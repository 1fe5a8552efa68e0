/*
 * Applies a state-machine transition to an asset and builds the AssetTransit action describing it.
 * Execute loads the user, asset and transition, stamps the asset as updated, and adds a new
 * state-update record chained to the previous one, flagging that one undone when the transition is
 * an undo. It then maps the asset into the action and folds in custom field values. When a device
 * id is found, it also saves bound device attributes. After saving the tracked update records, it
 * returns them with the action in a snapshot.
 */
using LordaLin.Imms.Data;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Client.Utilities;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using AssetUpdate = LordaLin.Imms.Data.Entities.AssetUpdate;
using EntityUpdateType = LordaLin.Imms.Actions.Queue.EntityUpdateType;

#pragma warning disable CS8618 // Non-nullable field must contain a value when exiting constructor.

namespace LordaLin.Imms.Actions;

public sealed class CreateAssetTransitLocalAction : AssetUpdateLocalAction<AssetTransit, CreateAssetTransitSnapshot>
{
	private const string TypeName = nameof(CreateAssetTransitLocalAction);
	private readonly Microsoft.Extensions.Logging.ILogger logger = Logging.GetLogger<CreateCaseTransitLocalAction>();

	public CreateAssetTransitLocalAction(IHasUserSession hasUserSession, IFileManager fileManager)
		: base(hasUserSession, fileManager)
	{
	}

	public AssetUpdateModel Model { get; init; }

	public long TransitionId { get; init; }

	public override async Task<CreateAssetTransitSnapshot> Execute(DataContext dc, CancellationToken ct = default)
	{
		ArgumentNullException.ThrowIfNull(dc);

		long ts = System.Diagnostics.Stopwatch.GetTimestamp();

		logger.LogInformation("Executing {TypeName} ...", TypeName);

		User user = await LoadUserAsync(dc, ct)
			?? throw new InvalidOperationException("user");

		Asset asset = await LoadAssetAsync(dc, ct)
			?? throw new InvalidOperationException("asset");

		// Target is loaded eagerly because it becomes the asset's new state and the new record's
		// state below.
		AssetMachineTransition? transition = await dc.Set<AssetMachineTransition>()
			.Include(it => it.Target)
			.FirstOrDefaultAsync(it => it.Id == TransitionId, ct);

		if (transition == null)
		{
			throw new InvalidOperationException("transition == null");
		}

		// SyncId is required because the action's EntityTransition id is read from SyncId.Value
		// further down.
		if (transition.SyncId == null)
		{
			throw new InvalidOperationException("transition.SyncId == null");
		}

		TrackChanges(EntityUpdateType.Update, asset);

		DateTime now = DateTime.Now;

		DataMapper mapper = new();

		AssetUpdate update = new();

		asset.Updated = now;
		asset.UpdatedBy = user;
		asset.LastModified = now;

		AssetUpdate_DTO updateDto = await UpdateLocalEntityUpdate(dc, asset, update, Model, user, mapper, now, ct);

		asset.State = transition.Target;

		// The previous record must be resolved before LastStateUpdate is replaced at the end of
		// this method, or the new record could not link back to it.
		AssetStateUpdateRecord? existingRecord = await ResolveExistingStateUpdateRecordAsync(dc, asset.LastStateUpdate, ct);

		update.StateUpdate = TrackChanges(EntityUpdateType.Add,
			new AssetStateUpdateRecord
			{
				Asset = asset,
				Update = update,
				State = transition.Target,
				Transition = transition,
				TransitionedFrom = existingRecord,
				Reason = null
			});

		// An undo only marks something when a previous record exists; with no prior record the
		// undo flag has no effect.
		if (existingRecord != null && transition.Undo)
		{
			TrackChanges(EntityUpdateType.Update, existingRecord);

			existingRecord.Undone = true;

			update.StateUpdate.UndoneRecord = existingRecord;
		}

		asset.LastStateUpdate = update.StateUpdate;

		mapper.Reset();

		AssetTransit action = new()
		{
			ActionId = Guid.NewGuid().ToString(),
			SkipDependencies = true,
			Entity = mapper.Map<Asset_MDTO>(asset),
			EntityUpdate = updateDto,
			EntityTransition = new()
			{
				Id = transition.SyncId.Value,
				Name = transition.Name
			},
		};

		await ProcessCustomFieldsAsync(dc, asset, action, ct);

		long deviceId = await GetDeviceIdAsync(dc, ct);

		// A device id of zero skips saving bound device attributes.
		if (deviceId != 0L)
		{
			CustomField[]? customFields = CustomFields?.GroupTypeMap.SelectMany(it => it.Value).ToArray();

			await SaveBoundDeviceAttributesAsync(dc, asset, deviceId, customFields, ct);
		}

		await SaveUpdateRecordsAsync(dc, ct);

		logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(ts));

		return new CreateAssetTransitSnapshot
		{
			Action = action,
			Updates = UpdateRecords.Values.ToHashSet()
		};
	}

	private async Task ProcessCustomFieldsAsync(DataContext dc, Asset asset, AssetTransit action, CancellationToken ct)
	{
		// Fields from every group are flattened into one list; a null CustomFields gives an empty
		// list and skips all processing.
		ArraySegment<CustomField> customFields = CustomFields?.GroupTypeMap.SelectMany(it => it.Value).ToArray() ?? [];

		if (customFields.Any())
		{
			await PreProcessCustomFieldFileDigestsAsync(dc, customFields, false, ct);

			// Values with a blank Uuid are dropped, and when several share a Uuid only the first
			// is kept as the existing value.
			Dictionary<string, IEavValue> existing = asset
				.GetCustomFieldValues()
				.Where(it => !string.IsNullOrWhiteSpace(it.Uuid))
				.GroupBy(it => it.Uuid)
				.Where(it => it.Any())
				.ToDictionary(it => it.Key, it => it.First());

			await UpdateCustomFieldsAsync(dc, existing, customFields, it => it.ToAssetAttributeValue(asset), ct);

			new AssetTransitActionBuilder(action)
				.AddRange(customFields)
				.Build();

			// File values are recomputed from the processed fields, starting from those the
			// builder already set on the action.
			action.FileValues = GetNewFileValues<AssetAttributeFile_DTO>(action.FileValues, customFields);
		}
	}
}
