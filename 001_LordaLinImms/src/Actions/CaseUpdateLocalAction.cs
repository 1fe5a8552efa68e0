/*
 * Applies a case update to the local database and builds the DTOs that describe the change for the
 * server. UpdateLocalEntityAsync changes the SR entity and, outside edit mode, its device issues,
 * symptoms, assignees and notification subscribers, then maps the result into an SR_MDTO.
 * UpdateLocalEntityUpdateAsync fills the SRUpdate record and builds its SRUpdate_MDTO, including
 * who was added to or removed from notifications. Each added, updated or removed entity is
 * reported through TrackChanges as it is touched. The private preload helpers pull related rows
 * into the DataContext first, so the many per-id FindAsync calls can resolve from the change
 * tracker instead of querying one row at a time.
 */
using System.ComponentModel.DataAnnotations;

using Microsoft.EntityFrameworkCore;

using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Client.Utilities;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Models;
using LordaLin.Imms.Services;
using LordaLin.Imms.Utilities;

using MaintenanceCategoryType = LordaLin.Imms.Client.MaintenanceCategoryType;
using MapperExtensions = LordaLin.Imms.Data.MapperExtensions;
using ModelIdExtensions = LordaLin.Imms.Data.ModelIdExtensions;
using SRField = LordaLin.Imms.Client.SRField;
using EntityUpdateType = LordaLin.Imms.Actions.Queue.EntityUpdateType;
using SRUpdate = LordaLin.Imms.Data.Entities.SRUpdate;

namespace LordaLin.Imms.Actions;

/// <summary>
/// Generic base for local case-update actions: TServerAction is bound to the SR-specific
/// EntityUpdateAction shape, and TSnapshot to a CaseUpdateSnapshot over that same action type.
/// </summary>
public abstract class CaseUpdateLocalAction<
		TServerAction,
		TSnapshot> : EntityUpdateLocalAction<TSnapshot>
	where TServerAction : EntityUpdateAction<
		SR_MDTO,
		SRAttributeString_DTO,
		SRAttributeLong_DTO,
		SRAttributeDouble_DTO,
		SRAttributeChoice_DTO,
		SRAttributeDatetime_DTO,
		SRAttributeFile_DTO,
		SRUpdate_MDTO>
	where TSnapshot : CaseUpdateSnapshot<TServerAction>
{
	protected CaseUpdateLocalAction(IHasUserSession hasUserSession, IFileManager fileManager)
		: base(hasUserSession, fileManager)
	{
	}

	/// <summary>
	/// Loads the case matching EntityId with update details and custom field values, including file
	/// values; yields null when no case has that id.
	/// </summary>
	protected virtual Task<SR?> LoadCaseAsync(DataContext dc, CancellationToken ct) =>
		dc.Set<SR>()
			.GetDetailsForUpdate()
			.GetCustomFieldValues(includeFileValues: true)
			.FirstOrDefaultAsync(it => it.Id == EntityId, cancellationToken: ct);

	/// <summary>
	/// Both passes are set-based updates over every case and run straight in the database, so SR
	/// entities already tracked in memory keep their old LastUpdateId and LastStateUpdateId values.
	/// </summary>
	protected static async Task ClearOrphanedLastUpdateReferencesAsync(DataContext dc, CancellationToken ct)
	{
		// Clears LastUpdateId and LastStateUpdateId on cases whose last update or last state update
		// belongs to a different case.
		await dc.Set<SR>()
			.Where(it => it.LastUpdateId != null && it.LastUpdate!.SrId != it.Id)
			.ExecuteUpdateAsync(setters => setters.SetProperty(it => it.LastUpdateId, default(long?)), ct);

		// The state-update reference is checked on its own, because a case can point at a foreign
		// last state update while its last update is fine, or the reverse.
		await dc.Set<SR>()
			.Where(it => it.LastStateUpdateId != null && it.LastStateUpdate!.SrId != it.Id)
			.ExecuteUpdateAsync(setters => setters.SetProperty(it => it.LastStateUpdateId, default(long?)), ct);
	}

	/// <summary>
	/// Writes the model onto the tracked case and returns it mapped to SR_MDTO, with devices,
	/// case-level symptoms, assignees and drawing pin mapped separately. Edit mode only touches
	/// header fields. Other modes rebuild the related collections from the model.
	/// </summary>
	protected async Task<SR_MDTO> UpdateLocalEntityAsync(
		DataContext dc,
		SR @case,
		SRUpdate? caseUpdate,
		CaseUpdateModel model,
		User user,
		IMapper mapper,
		DateTime date,
		CancellationToken ct)
	{
		TrackChanges(
			EntityUpdateType.Update,
			@case);

		// Updated and LastModified get the same timestamp.
		@case.Updated = date;
		@case.UpdatedBy = user;
		@case.LastModified = date;

		// A null caseUpdate leaves the existing LastUpdate reference as it was.
		if (caseUpdate != null)
		{
			@case.LastUpdate = caseUpdate;
		}

		// Edit mode changes name, description, due date and external number only. Location and
		// every collection below guarded by !IsEdit stay untouched.
		if (model.IsEdit)
		{
			@case.Name = model.Name;
			@case.Description = model.CaseDescription;
			@case.DueDate = model.DueDate;
			@case.ExternalNumber = model.ExternalNumber;
		}
		else
		{
			// A missing Location in the model clears the case location, and so does an id that
			// FindAsync cannot find.
			@case.Location = model.Location != null
				? await dc.FindAsync<Location>([model.Location.Id], ct)
				: null;

			// Outside edit mode the due date changes only when every listed condition holds. If
			// any one fails, the stored DueDate is kept.
			if (model.IsUpdate &&
				model.Transition?.Target != null &&
				model.Category?.Type == MaintenanceCategoryType.Configuration &&
				model.FieldBehaviorModel is { Enabled: true } &&
				model.FieldBehaviorModel.HasConfiguredBehavior(SRField.DueDate) &&
				model.IsDueDateVisible &&
				!model.FieldBehaviorModel.ShouldRemainUnchanged(SRField.DueDate))
			{
				@case.DueDate = model.DueDate;
			}
		}

		// Job number, budget and estimated cost are applied in every mode. A null model value
		// clears them.
		@case.JobNumber = model.JobNumber != null
			? await dc.FindAsync<JobNumber>([model.JobNumber.Id], ct)
			: null;

		// Case-level cause and resolution apply only when the problem category has no visible
		// devices. With visible devices they are set per device issue further down.
		if (!model.IsCreate && model.IsProblemCategoryWithNoVisibleDevices)
		{
			@case.Cause = model.Cause != null
				? await dc.FindAsync<ProblemCause>([model.Cause.Id], ct)
				: null;

			@case.Resolution = model.Resolution != null
				? await dc.FindAsync<Resolution>([model.Resolution.Id], ct)
				: null;
		}

		@case.Budget = model.Budget != null
			? await dc.FindAsync<ServiceBudget>([model.Budget.Id], ct)
			: null;

		// The Price exists only when an amount is given. The currency is copied as is and may be
		// null.
		@case.EstimatedCost = model.EstimatedCostAmount != null
			? new Price
			{
				Amount = model.EstimatedCostAmount,
				Currency = model.EstimatedCostCurrency,
			}
			: null;

		// With no DrawingPinModel the pin is left alone. On create a new pin is built. Otherwise
		// the existing pin is looked up by DrawingPinId and moved, and the case pin becomes null
		// if that id is not found.
		if (model.DrawingPinModel != null)
		{
			if (model.IsCreate)
			{
				@case.DrawingPin = new DrawingPin
				{
					X = model.DrawingPinModel.X,
					Y = model.DrawingPinModel.Y,
					Drawing = await dc.FindAsync<Drawing>([model.DrawingPinModel.DrawingId], ct),
				};
			}
			else
			{
				@case.DrawingPin = await dc.FindAsync<DrawingPin>([model.DrawingPinModel.DrawingPinId], ct);
				if (@case.DrawingPin != null)
				{
					@case.DrawingPin.X = model.DrawingPinModel.X;
					@case.DrawingPin.Y = model.DrawingPinModel.Y;
				}
			}
		}

		if (!model.IsEdit)
		{
			// Omitted issues are matched by issue Id, not device Id, and are carried over
			// unchanged into the final Devices set.
			var omittedDeviceIssues = @case.Devices
				.Where(it => model.OmittedDeviceIssueIds.Contains(it.Id))
				.ToList();

			var deviceIds = model.DeviceModels.Items
				.Select(it => it.Id)
				.ToHashSet();

			// Results are discarded. The call only loads issues, devices and symptoms into the
			// context for the loop below.
			await PreloadDevicesAsync(
				dc,
				@case.Id,
				deviceIds,
				includeProblemCauseResolution: model.IsUpdate && model.IsProblemCategoryWithVisibleDevices,
				ct: ct);

			await PreloadSymptomsAsync(
				dc,
				model.Symptoms.Items
					.GetIds()
					.ToHashSet(),
				ct: ct);

			// The dictionary is keyed by DeviceId and covers both model devices and omitted
			// issues' devices, so each device should have at most one issue on the case.
			var existingDeviceIssues = await LoadDeviceIssuesByDeviceIdAsync(
				dc,
				@case.Id,
				[
					..deviceIds.Union(omittedDeviceIssues.Select(it => it.DeviceId)),
				],
				ct);

			var deviceIssues = new List<DeviceIssue>(model.DeviceModels.Items.Count());
			foreach (var deviceModel in model.DeviceModels.Items)
			{
				if (existingDeviceIssues.TryGetValue(
						deviceModel.Id,
						out var deviceIssue))
				{
					// Only a switch from enabled to disabled is checked, and only when the server
					// has not already confirmed clearability. A non-clearable issue aborts the
					// whole update with an exception naming the device.
					if (deviceModel.Disabled &&
						!deviceIssue.Disabled &&
						!model.IsDeviceIssueClearabilityServerConfirmed(deviceIssue.Id))
					{
						var clearable = await dc.IsDeviceIssueClearableAsync(deviceIssue.Id, ct);
						if (!clearable)
						{
							var name = deviceModel.Name;
							throw new DeviceIssueClearNotAllowedException(
								string.Format(
									AppResources.SystemElementCannotBeClearedBecauseUncanceledWorkTickets,
									name));
						}
					}

					TrackChanges(
						EntityUpdateType.Update,
						deviceIssue);
				}
				else
				{
					// A device with no issue on the case gets a new issue. It takes the case
					// location, which was already updated above.
					deviceIssue = new DeviceIssue
					{
						Uuid = Guid.NewGuid().ToString(),

						Sr = @case,

						Device = await dc.FindAsync<Device>([deviceModel.Id], ct),
						Location = @case.Location,
					};

					TrackChanges(
						EntityUpdateType.Add,
						deviceIssue);
				}

				deviceIssue.Disabled = deviceModel.Disabled;
				deviceIssue.TimeOccurred = DoGenerateTimeOccurredForIssue(@case, deviceModel, model);

				deviceIssue.ResolveBefore = deviceModel.ResolveBefore != null
					? await dc.FindAsync<DeviceState>([deviceModel.ResolveBefore.Id], ct)
					: null;

				// Existing symptom links are all marked removed and replaced by new SRSymptom rows
				// with fresh Uuids, even when the symptom ids are unchanged.
				deviceIssue.Symptoms?.ForAll(srSymptom => { TrackChanges(EntityUpdateType.Remove, srSymptom); });

				var symptoms = new List<SRSymptom>(deviceModel.Symptoms.Count);
				foreach (var symptom in deviceModel.Symptoms)
				{
					var srSymptom = new SRSymptom
					{
						Uuid = Guid.NewGuid().ToString(),

						Sr = @case,
						DeviceIssue = deviceIssue,

						Symptom = await dc.FindAsync<Symptom>([symptom.Id], ct),
					};

					symptoms.Add(srSymptom);
				}

				// TrackChanges returns the entity it is given, which lets it sit inside Select
				// while the new set is built.
				deviceIssue.Symptoms = symptoms
					.Select(it => TrackChanges(EntityUpdateType.Add, it))
					.ToObservableHashSet();

				if (model.IsUpdate && model.IsProblemCategoryWithVisibleDevices)
				{
					deviceIssue.Cause = deviceModel.Cause != null
						? await dc.FindAsync<ProblemCause>([deviceModel.Cause.Id], ct)
						: null;

					deviceIssue.Resolution = deviceModel.Resolution != null
						? await dc.FindAsync<Resolution>([deviceModel.Resolution.Id], ct)
						: null;

					deviceIssue.TimeRestored = deviceModel.IssueRestored;
				}

				// Closing a problem case stamps TimeRestored with local current time only when it
				// is still empty. A value set just above is kept.
				if (model.Transition?.Target is SRState { IsClosed: true } &&
					model.Category?.Type == MaintenanceCategoryType.Problem)
				{
					deviceIssue.TimeRestored ??= DateTime.Now;
				}

				deviceIssues.Add(deviceIssue);
			}

			// Issues that are neither in the model nor omitted drop out of the case's Devices
			// collection here.
			@case.Devices = deviceIssues
				.Concat(omittedDeviceIssues)
				.ToObservableHashSet();

			// Case-level symptoms are replaced only when no enabled device remains, which includes
			// an empty device list. Only symptoms without a DeviceIssue are removed.
			if (!model.DeviceModels.Items
				.Any(it => !it.Disabled))
			{
				@case.Symptoms
					.Where(it => it.DeviceIssue == null)
					.ForAll(it => { TrackChanges(EntityUpdateType.Remove, it); });

				var caseSymptoms = new List<SRSymptom>(model.Symptoms.Items.Count());
				foreach (var symptom in model.Symptoms.Items)
				{
					var srSymptom = new SRSymptom
					{
						Uuid = Guid.NewGuid().ToString(),
						Sr = @case,
						Symptom = await dc.FindAsync<Symptom>([symptom.Id], ct),
					};

					caseSymptoms.Add(srSymptom);
				}

				@case.Symptoms = caseSymptoms
					.Select(it => TrackChanges(EntityUpdateType.Add, it))
					.ToObservableHashSet();
			}

			// Assignees are fully replaced: every old link is marked removed and one new link is
			// made per model user.
			@case.Assigned
				.ForAll(it => { TrackChanges(EntityUpdateType.Remove, it); });

			await PreloadAssignedUsersAsync(
				dc,
				model.AssignedUsers.Items
					.GetIds()
					.ToHashSet(),
				ct: ct);

			var assignedUsers = new List<SRAssignee>(model.AssignedUsers.Items.Count());
			foreach (var it in model.AssignedUsers.Items)
			{
				var srAssignee = new SRAssignee
				{
					Sr = @case,

					User = await dc.FindAsync<User>([it.Id], ct),
				};

				assignedUsers.Add(srAssignee);
			}

			@case.Assigned = assignedUsers
				.Select(it => TrackChanges(EntityUpdateType.Add, it))
				.ToObservableHashSet(ReferenceEqualityComparer<SRAssignee>.Default);

			// Read before the subscriber collection is replaced; these persons are kept alongside
			// the model's notified persons.
			var invalidNotified = @case.GetInvalidNotified();

			@case.PersonNotificationSubscribers
				.ForAll(it => TrackChanges(EntityUpdateType.Remove, it));

			var persons = model.NotifiedPersons.Items
				.Union(invalidNotified)
				.ToHashSet();

			await PreloadNotifiedPersonsAsync(
				dc,
				persons
					.GetIdsSet(),
				ct: ct);

			var notified = new List<SRSubscriptionMobile>();
			// DistinctBy on Id keeps one subscription per person id, even if the union held two
			// objects with the same id.
			foreach (var it in persons.DistinctBy(it => it.Id))
			{
				var subscription = new SRSubscriptionMobile
				{
					Sr = @case,
					Person = await dc.FindAsync<Person>([it.Id], ct),
				};

				notified.Add(subscription);
			}

			@case.PersonNotificationSubscribers = notified
				.Select(it => TrackChanges(EntityUpdateType.Add, it))
				.ToObservableHashSet();
		}

		// Reset runs before each mapping call. The collections and pin mapped afterwards overwrite
		// whatever the top-level SR mapping put in those properties.
		mapper.Reset();
		var caseMdto = mapper.Map<SR_MDTO>(@case)!;

		caseMdto.Devices = @case.Devices
			.Select(it =>
			{
				mapper.Reset();
				var mdto = mapper.Map<DeviceIssue_DTO>(it)!;
				mapper.Reset();

				mdto.Symptoms = it.Symptoms
					.Map<SRSymptom_DTO>(mapper)
					.ToArray();

				return mdto;
			})
			.ToArray();

		mapper.Reset();
		// Only symptoms without a DeviceIssue go here. Device symptoms are already nested under
		// each device DTO.
		caseMdto.Symptoms = @case.Symptoms
			.Where(it => it.DeviceIssue == null)
			.Map<SRSymptom_DTO>(mapper)
			.ToArray();

		mapper.Reset();
		caseMdto.Assigned = @case.Assigned
			.Map<SRAssignee_DTO>(mapper)
			.ToArray();

		mapper.Reset();
		caseMdto.DrawingPin = mapper.Map<DrawingPin_DTO>(@case.DrawingPin);

		return caseMdto;
	}

	/// <summary>
	/// Fills the new SRUpdate from the model and returns its DTO. notifiedPersons is treated as the
	/// subscriber set before this change and is diffed against the model's notified persons.
	/// </summary>
	protected async Task<SRUpdate_MDTO> UpdateLocalEntityUpdateAsync(
		DataContext dc,
		SR @case,
		SRUpdate caseUpdate,
		CaseUpdateModel model,
		User user,
		IMapper mapper,
		DateTime date,
		ICollection<Person> notifiedPersons,
		CancellationToken ct)
	{
		caseUpdate.Sr = @case;
		// A null EffectiveTime in the model falls back to the update's creation date.
		caseUpdate.EffectiveTime = model.EffectiveTime ?? date;
		caseUpdate.Uuid = Guid.NewGuid().ToString();
		caseUpdate.Created = date;
		caseUpdate.CreatedBy = user;
		caseUpdate.Description = model.Description;

		TrackChanges(
			EntityUpdateType.Add,
			caseUpdate);

		var caseUpdateMdto = mapper.Map<SRUpdate_MDTO>(caseUpdate)!;
		// The case is sent only as a reference carrying its SyncId, or 0 when the case has none
		// yet.
		caseUpdateMdto.Sr = new SR_DTO { Id = @case.SyncId ?? 0, ReferenceOnly = true };

		if (model.ResourceUsageUpdateModels is { } && model.ResourceUsageUpdateModels.Any())
		{
			await UpdateResourceUsageAsync(
				dc,
				mapper,
				caseUpdate,
				caseUpdateMdto,
				model.ResourceUsageUpdateModels,
				ct);
		}

		var updateAssignees = new List<SRUpdateAssignee>(model.AssignedUsers.Items.Count());
		foreach (var it in model.AssignedUsers.Items)
		{
			var srAssignee = new SRUpdateAssignee
			{
				Uuid = Guid.NewGuid().ToString(),
				Update = caseUpdate,
				User = await dc.FindAsync<User>([it.Id], ct),
			};

			updateAssignees.Add(srAssignee);
		}

		caseUpdate.Assigned = updateAssignees
			.Select(it => TrackChanges(EntityUpdateType.Add, it))
			.ToObservableHashSet();

		mapper.Reset();
		caseUpdateMdto.Assigned = caseUpdate.Assigned
			.Map<SRUpdateAssignee_DTO>(mapper)
			.ToArray();
		// Each assignee DTO drops its back-reference to the update.
		caseUpdateMdto.Assigned.ForAll(it => { it.Update = null; });

		mapper.Reset();
		var newNotifiedPersonIds = model.NotifiedPersons.Items
			.GetIds()
			.ToHashSet();

		// Example: old subscribers {1, 2} and new {2, 3} give Delete = [1] and Add = [3]; person 2
		// appears in neither list.
		caseUpdateMdto.DeleteNotificationSubscribers = notifiedPersons
			.Where(it => !newNotifiedPersonIds.Contains(it.Id))
			.Map<Person_DTO>(mapper)
			.Select(it => it.ToRefOnly())
			.ToArray();

		mapper.Reset();
		var oldNotifiedPersonIds = notifiedPersons
			.GetIds()
			.ToHashSet();

		caseUpdateMdto.AddNotificationSubscribers = model.NotifiedPersons.Items
			.Where(it => !oldNotifiedPersonIds.Contains(it.Id))
			.Map<Person_DTO>(mapper)
			.Select(it => it.ToRefOnly())
			.ToArray();

		await AddUpdateFilesAsync(
			dc,
			mapper,
			caseUpdate,
			caseUpdateMdto,
			model.Files,
			ct);

		if (model.ActivityUpdateModels is { } && model.ActivityUpdateModels.Any())
		{
			await UpdateActivitiesAsync(
				dc,
				mapper,
				caseUpdate,
				caseUpdateMdto,
				model.ActivityUpdateModels,
				ct);
		}

		// Empty Activities, MaterialUsages and MiscellaneousUsages collections are turned into
		// null. Ones already null stay null.
		if (caseUpdateMdto.Activities != null && !caseUpdateMdto.Activities.Any())
		{
			caseUpdateMdto.Activities = null;
		}

		if (caseUpdateMdto.MaterialUsages != null && !caseUpdateMdto.MaterialUsages.Any())
		{
			caseUpdateMdto.MaterialUsages = null;
		}

		if (caseUpdateMdto.MiscellaneousUsages != null && !caseUpdateMdto.MiscellaneousUsages.Any())
		{
			caseUpdateMdto.MiscellaneousUsages = null;
		}

		if (model.Geolocation != null)
		{
			// Latitude and longitude are narrowed to float when stored.
			caseUpdate.Geolocation = new Geolocation
			{
				Latitude = (float)model.Geolocation.Latitude,
				Longitude = (float)model.Geolocation.Longitude,
			};

			mapper.Reset();
			caseUpdateMdto.Geolocation = mapper.Map<Geolocation_DTO>(caseUpdate.Geolocation);
		}

		return caseUpdateMdto;
	}

	/// <summary>
	/// Loads one device issue for the given case and device with its cause, resolution,
	/// ResolveBefore and symptoms, or null if none exists.
	/// </summary>
	protected virtual Task<DeviceIssue?> LoadDeviceIssueAsync(DataContext dc, long caseId, long deviceId, CancellationToken ct) =>
		dc.Set<DeviceIssue>()
			.Include(it => it.Cause)
			.Include(it => it.Resolution)
			.Include(it => it.ResolveBefore)
			.Include(it => it.Symptoms)
			.FirstOrDefaultAsync(
				it => it.Sr.Id == caseId && it.DeviceId == deviceId,
				cancellationToken: ct);

	private static Task<Dictionary<long, DeviceIssue>> LoadDeviceIssuesByDeviceIdAsync(DataContext dc, long caseId, ICollection<long> deviceIds, CancellationToken ct)
	{
		// An empty id list skips the query and yields an empty dictionary.
		if (!deviceIds.Any())
		{
			return Task.FromResult(new Dictionary<long, DeviceIssue>());
		}

		return dc.Set<DeviceIssue>()
			.Include(it => it.Cause)
			.Include(it => it.Resolution)
			.Include(it => it.ResolveBefore)
			.Include(it => it.Symptoms)
			.Where(it => it.SrId == caseId && deviceIds.Contains(it.DeviceId))
			.ToDictionaryAsync(it => it.DeviceId, ct);
	}

	/// <summary>
	/// Does nothing when CustomFields is null or has no fields. Otherwise it stores the values on
	/// the case and adds them, plus any new file values, to the server action.
	/// </summary>
	protected virtual async Task ProcessCustomFieldsAsync(
		DataContext dc,
		SR @case,
		TServerAction action,
		CancellationToken ct)
	{
		var customFields = CustomFields?.GroupTypeMap.SelectMany(it => it.Value).ToArray() ??
						   ArraySegment<CustomField>.Empty;

		if (customFields.Any())
		{
			await PreProcessCustomFieldFileDigestsAsync(dc, customFields, isWorkForm: false, ct: ct);

			// Existing values are indexed by Uuid. Blank Uuids are skipped, and only the first
			// value is kept when a Uuid repeats.
			var eavValueMap = @case.GetCustomFieldValues()
				.Where(it => !string.IsNullOrWhiteSpace(it.Uuid))
				.GroupBy(it => it.Uuid)
				.Where(it => it.Any())
				.ToDictionary(it => it.Key!, it => it.First());

			await UpdateCustomFieldsAsync(
				dc,
				eavValueMap,
				customFields,
				it => it.ToCaseAttributeValue(@case),
				ct: ct);

			new CaseUpdateActionBuilder<TServerAction>(action)
				.AddRange(customFields)
				.Build();

			action.FileValues = GetNewFileValues<SRAttributeFile_DTO>(action.FileValues, customFields);
		}
	}

	/// <summary>
	/// Non-problem categories return the device's IssueOccurred as is. Problem categories fall back
	/// to ReportedOn and clamp the result to one second before it. Example: ReportedOn 10:00:00
	/// with occurrence 10:05 gives 09:59:59, occurrence 09:30 stays 09:30, and no occurrence gives
	/// 09:59:59.
	/// </summary>
	protected static DateTime? DoGenerateTimeOccurredForIssue(
		SR @case,
		BaseUpdateModel.DeviceModel deviceModel,
		BaseUpdateModel model)
	{
		if (@case.Category.Type != MaintenanceCategoryType.Problem)
		{
			return deviceModel.IssueOccurred;
		}

		var timeOccurred = deviceModel.IssueOccurredInTimeZone(model) ??
		                   @case.ReportedOn;

		if (timeOccurred != null && timeOccurred == @case.ReportedOn)
		{
			return timeOccurred.Value.AddSeconds(-1);
		}

		if (timeOccurred != null && @case.ReportedOn != null && timeOccurred >= @case.ReportedOn)
		{
			return @case.ReportedOn.Value.AddSeconds(-1);
		}

		return timeOccurred;
	}

	/// <summary>
	/// Loads the case's issues for these devices, with device and symptoms and optionally cause and
	/// resolution, only to fill the context. An empty id set skips the query.
	/// </summary>
	private static Task PreloadDevicesAsync(DbContext dc, long caseId, ICollection<long> deviceIds, bool includeProblemCauseResolution, CancellationToken ct)
	{
		if (!deviceIds.Any())
		{
			return Task.CompletedTask;
		}

		IQueryable<DeviceIssue> query = dc.Set<DeviceIssue>()
			.Include(it => it.Device)
			.Include(it => it.Symptoms);

		if (includeProblemCauseResolution)
		{
			query = query
				.Include(it => it.Cause)
				.Include(it => it.Resolution);
		}

		return query
			.Where(it => it.Sr.Id == caseId && deviceIds.Contains(it.Device.Id))
			.ToArrayAsync(ct);
	}

	/// <summary>
	/// Loads the listed symptoms into the context so later FindAsync calls hit tracked entities.
	/// Empty input skips the query.
	/// </summary>
	private static Task PreloadSymptomsAsync(DbContext dc, ICollection<long> symptomIds, CancellationToken ct)
	{
		if (!symptomIds.Any())
		{
			return Task.CompletedTask;
		}

		return dc.Set<Symptom>()
			.Where(it => symptomIds.Contains(it.Id))
			.ToArrayAsync(ct);
	}

	/// <summary>
	/// Same preload pattern for assigned users.
	/// </summary>
	private static Task PreloadAssignedUsersAsync(DbContext dc, ICollection<long> assignedUserIds, CancellationToken ct)
	{
		if (!assignedUserIds.Any())
		{
			return Task.CompletedTask;
		}

		return dc.Set<User>()
			.Where(it => assignedUserIds.Contains(it.Id))
			.ToArrayAsync(ct);
	}

	/// <summary>
	/// Same preload pattern for notified persons.
	/// </summary>
	private static Task PreloadNotifiedPersonsAsync(DbContext dc, ICollection<long> notifiedPersonIds, CancellationToken ct)
	{
		if (!notifiedPersonIds.Any())
		{
			return Task.CompletedTask;
		}

		return dc.Set<Person>()
			.Where(it => notifiedPersonIds.Contains(it.Id))
			.ToArrayAsync(ct);
	}
}
