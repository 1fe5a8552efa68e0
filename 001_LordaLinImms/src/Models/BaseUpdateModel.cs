/*
 * Holds the editable state of a service-request form used in create, edit and update modes, as
 * reactive properties plus DynamicData source lists; subclasses supply validation and activity
 * mapping. Computed properties derive titles, visibility flags and display strings from the
 * category, the field-behavior configuration and the current values, and SetNeedsUiRefresh prompts
 * the view to re-read them. StartChangeMonitoring registers the tracked fields, IsModified reads
 * the result, and FinalizeData can reset it before saving. Device rows live in the nested
 * DeviceModel, and UpdateResolveBefore reconciles their resolve-before choice with the form-level
 * value. Static helpers compute a due date from a priority's thresholds and its contract's work
 * calendar.
 */
using System.Collections.Immutable;
using System.Reactive.Disposables;
using DynamicData;
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using TimeZoneConverter;

namespace LordaLin.Imms.Models;

public abstract partial class BaseUpdateModel : UpdateModel {
	/// <summary>
	/// Its value carries no meaning. SetNeedsUiRefresh flips it so that anything observing the
	/// property gets a change notification and re-reads the computed properties.
	/// </summary>
	[Reactive]
	private bool refreshUiToggle;

	[Reactive] public partial ICollection<ActivityUpdateModel> ActivityUpdateModels { get; set; }
	[Reactive] public partial ICollection<ResourceUsageUpdateModel> ResourceUsageUpdateModels { get; set; }

	/// <summary>
	/// Options for the form-level resolve-before picker. UpdateResolveBefore rebuilds this list
	/// from the device rows, and it is emptied whenever there is at most one visible device.
	/// </summary>
	public IList<DeviceState> ResolveBeforeStates { get; set; } = [];
	[Reactive] public partial Location? Location { get; set; }
	[Reactive] public partial string? LocationError { get; set; }
	[Reactive] public partial string FollowUpTaskName { get; set; }
	[Reactive] public partial string? AssigneesError { get; set; }
	[Reactive] public partial string? SymptomsError { get; set; }
	[Reactive] public partial bool IsReportedDateVisible { get; set; }
	[Reactive] public partial bool IsDueDateVisible { get; set; }
	[Reactive] public partial bool IsDueDateEditable { get; set; }
	[Reactive] public partial bool IsScheduledDateVisible { get; set; }
	[Reactive] public partial bool IsCreate { get; set; }
	[Reactive] public partial bool IsEdit { get; set; }
	[Reactive] [SafeHtml] public partial string? Name { get; set; }
	[Reactive] public partial string? NameError { get; set; }
	[Reactive] public partial string? CategoryError { get; set; }
	[Reactive] public partial Contract? Contract { get; set; }
	[Reactive] public partial string? ContractError { get; set; }
	[Reactive(Inheritance = InheritanceModifier.Virtual)]
	public virtual partial Priority? Priority { get; set; }
	[Reactive] public partial string? PriorityError { get; set; }
	[Reactive] public partial string? DescriptionError { get; set; }
	[Reactive] public partial DateTime ReportedDate { get; set; }
	[Reactive] public partial string? ReportedDateError { get; set; }
	[Reactive] public partial DateTime? DueDate { get; set; }
	[Reactive] public partial string? DueDateError { get; set; }
	[Reactive] public partial DateTime? ScheduledDate { get; set; }
	[Reactive] public partial string? ScheduledDateError { get; set; }
	[Reactive] [SafeHtml] public partial string? Description { get; set; }
	[Reactive] public partial DateTime? EffectiveTime { get; set; }
	[Reactive] public partial string? EffectiveTimeError { get; set; }
	[Reactive] public partial bool IsLocalTimeZone { get; set; }
	[Reactive] public partial StateReason? StateReason { get; set; }
	[Reactive] public partial string? StateReasonError { get; set; }
	[Reactive] public partial DateTime? ExpectedReleaseDate { get; set; }
	[Reactive] public partial string? ExpectedReleaseDateError { get; set; }
	[Reactive] public partial string? ActivitiesError { get; set; }
	/// <summary>
	/// Starts as an empty array rather than null, so readers can enumerate it before any validation
	/// has run.
	/// </summary>
	[Reactive]
	private IList<string> errorMessages = Array.Empty<string>();
	[Reactive] public partial bool IsBackdatingEnabled { get; set; }
	[Reactive]
	private bool shouldNavigateToObject = true;
	[Reactive] public partial string? DescriptionHint { get; set; }

	[Reactive] public partial DeviceState? ResolveBefore { get; set; }

	private readonly SourceList<User> availableUsersSource = new();
	private readonly SourceList<User> assignedUsersSource = new();
	private readonly SourceList<Symptom> symptomsSource = new();
	private readonly SourceList<DeviceModel> deviceModelsSource = new();
	private readonly SourceList<ActivityListModel> activitiesSource = new();
	private readonly SourceList<ResourceUsageModel> resourceUsagesSource = new();
	/// <summary>
	/// Device issue ids recorded by ConfirmDeviceIssueClearable and queried by
	/// IsDeviceIssueClearabilityServerConfirmed. Because it is a set, recording the same id twice
	/// has no extra effect.
	/// </summary>
	private readonly HashSet<long> serverConfirmedClearableDeviceIssueIds = [];

	public IObservableList<User> AvailableUsers => availableUsersSource.AsObservableList();
	public IObservableList<User> AssignedUsers => assignedUsersSource.AsObservableList();
	public IObservableList<Symptom> Symptoms => symptomsSource.AsObservableList();
	public IObservableList<DeviceModel> DeviceModels => deviceModelsSource.AsObservableList();
	/// <summary>
	/// Builds a fresh array of the non-disabled rows on every access. Callers get a snapshot that
	/// does not follow later changes to the source list.
	/// </summary>
	public IList<DeviceModel> VisibleDevices => DeviceModels.Items.Where(it => !it.Disabled).ToArray();

	/// <summary>
	/// Unlike VisibleDevices, this is a live filtered view that updates as rows are added or
	/// removed. The predicate checks Disabled as each row passes through the filter.
	/// </summary>
	protected IObservableList<DeviceModel> VisibleDeviceModels => deviceModelsSource.Connect().Filter(x => !x.Disabled).AsObservableList();
	public IObservableList<ActivityListModel> Activities => activitiesSource.AsObservableList();
	public IObservableList<ResourceUsageModel> ResourceUsages => resourceUsagesSource.AsObservableList();

	public EntityDetailsModel? EntityDetails { get; init; }
	public User? User { get; init; }
	public SRCategory? Category { get; init; }
	public EntityState? State { get; init; }
	public MachineTransition? Transition { get; init; }

	public bool IsExpectedReleaseDateVisible { get; set; }
	public bool IsExpectedReleaseDateRequired { get; init; }
	public bool ContinueUnassigned { get; set; }
	public bool CanCreateActivity { get; set; }
	public bool CanCreateBillableLabor { get; init; }
	public bool CanCreateMaterialUsage { get; set; }
	public bool CanCreateMiscellaneousUsage { get; set; }
	public bool AreActivitiesForTargetState { get; set; }
	public string? TimeZoneOffset { get; set; }
	public DateTime? CaseReportedDate { get; init; }
	public Microsoft.Maui.Devices.Sensors.Location? Geolocation { get; set; }
	public SRFieldBehaviorFormModel FieldBehaviorModel { get; init; } = SRFieldBehaviorFormModel.Default;
	public SRStandardFieldValuesSnapshot InitialValues { get; set; } = SRStandardFieldValuesSnapshot.Default;
	public bool CanUpdateOccuredOnDateForCase { get; set; }

	/// <summary>
	/// A form is in update mode only when it is neither creating nor editing. The description and
	/// the files are shown only in this mode.
	/// </summary>
	public bool IsUpdate => !IsCreate && !IsEdit;
	public virtual bool IsModified => ChangeMonitor.HasChanges;
	public virtual string Title => string.Empty;
	public string ContractName => Contract?.Name ?? string.Empty;
	/// <summary>
	/// Problem categories make the summary mandatory, so the hint switches to the required wording.
	/// </summary>
	public string NameHint => Category is
		                          {
			                          Type: MaintenanceCategoryType.Problem
		                          }
			                          ? AppResources.SummaryRequired
			                          : AppResources.Summary;

	public virtual int NameMaxLength => 0;
	public virtual bool IsNameVisible => IsCreate || IsEdit;
	/// <summary>
	/// Reads the configured maximum length of EntityUpdate.Description. When no constraint is
	/// configured, GetValueOrDefault yields 0.
	/// </summary>
	public static int DescriptionMaxLength => DataConstraints.GetMaxLength<EntityUpdate>(it => it.Description).GetValueOrDefault();
	public bool IsDescriptionVisible => IsUpdate;
	public static string UserTimeZone => GetTimeZoneOffsetString(TimeZoneInfo.Local);
	public string ContractTimeZone => GetTimeZoneOffsetString(GetContractTimeZone());
	/// <summary>
	/// The zone picker appears only outside edit mode, only when some date field is shown, and only
	/// when the local and contract offset strings differ. Only current offsets are compared, so two
	/// different zones that share the same offset right now count as the same.
	/// </summary>
	public bool IsTimeZoneVisible => !IsEdit && UserTimeZone != ContractTimeZone &&
	                                 (IsReportedDateVisible || IsDueDateVisible || IsScheduledDateVisible || IsBackdatingEnabled);

	public string ReportedDateString => ReportedDate.ToString("MM/dd/yy");
	/// <summary>
	/// The "tt" specifier adds the culture's AM/PM designator; with an English culture, 15:05 gives
	/// "03:05 PM".
	/// </summary>
	public string ReportedTimeString => ReportedDate.ToString("hh:mm tt");
	/// <summary>
	/// Converts from the device's local zone into the contract zone unless IsLocalTimeZone is set.
	/// In that case the stored value is returned unchanged.
	/// </summary>
	public DateTime ReportedDateInTimeZone => GetDateInTimeZone(ReportedDate);

	public string DueDateString => DueDate == null ? AppResources.NotSet : DueDate.Value.ToString("MM/dd/yy");
	public string DueTimeString => DueDate == null ? string.Empty : DueDate.Value.ToString("hh:mm tt");
	public DateTime? DueDateInTimeZone => DueDate == null ? null : GetDateInTimeZone(DueDate.Value);

	public string ScheduledDateString => ScheduledDate == null ? AppResources.NotSet : ScheduledDate.Value.ToString("MM/dd/yy");
	public string ScheduledTimeString => ScheduledDate == null ? string.Empty : ScheduledDate.Value.ToString("hh:mm tt");
	public DateTime? ScheduledDateInTimeZone => ScheduledDate == null ? null : GetDateInTimeZone(ScheduledDate.Value);

	public string EffectiveTimeDateString => EffectiveTime == null ? AppResources.NotSet : EffectiveTime.Value.ToString("MM/dd/yy");
	public string EffectiveTimeTimeString => EffectiveTime == null ? string.Empty : EffectiveTime.Value.ToString("hh:mm tt");
	public string? TransitionName => Transition?.Name;
	public string PriorityName => Priority?.Name ?? AppResources.NotSet;
	public string ExpectedReleaseDateName => IsExpectedReleaseDateRequired ? AppResources.ExpectedReleaseDateRequired : AppResources.ExpectedReleaseDate;

	public string ExpectedReleaseDateString => ExpectedReleaseDate == null
		                                           ? string.Empty
		                                           : ExpectedReleaseDate.Value.ToString("MM/dd/yy");

	public string ExpectedReleaseTimeString => ExpectedReleaseDate == null
		                                           ? string.Empty
		                                           : ExpectedReleaseDate.Value.ToString("hh:mm tt");

	public string StateReasonName => StateReason?.Name ?? AppResources.NotSet;
	/// <summary>
	/// Prefers the full hierarchical path, then the plain name, then the not-set text.
	/// </summary>
	public string LocationName => Location?.FullPathName ?? Location?.Name ?? AppResources.NotSet;
	public string ResolveBeforeName => ResolveBefore?.Name ?? AppResources.NotSet;
	public bool AreFilesVisible => IsUpdate;

	public string SymptomsName => Symptoms.Items.Any()
		                              ? string.Join(", ", Symptoms.Items.Select(it => it.Name))
		                              : AppResources.NotSet;

	/// <summary>
	/// Form-level symptoms are shown only when no visible device rows exist, because symptoms then
	/// belong to each device. UpdateDeviceModels clears them as soon as an enabled device is
	/// present.
	/// </summary>
	public virtual bool AreSymptomsVisible => !IsEdit && AreDeviceSymptomsVisible && !VisibleDevices.Any();

	public virtual bool AreDevicesVisible => IsProblemCategoryWithVisibleDevices;

	public bool AreDeviceSymptomsVisible => Category is { Type: MaintenanceCategoryType.Problem } && IsSymptomBehaviorVisible;
	/// <summary>
	/// The device field must be visible by behavior, and there must be a reason to add a device:
	/// either a device is required, the form is in create mode, or the subclass allows device
	/// edits.
	/// </summary>
	public bool AreAddDevicesVisible => (IsDeviceRequired || IsCreate || CanEditDevices) && IsDeviceBehaviorVisible;

	/// <summary>
	/// Requires visible devices in a problem category and permission to change the occurred-on
	/// date. The OccurredOn field must also not be hidden by configuration.
	/// </summary>
	public bool IsDeviceIssueOccurredVisible => IsProblemCategoryWithVisibleDevices
		&& CanUpdateOccuredOnDateForCase
		&& !FieldBehaviorModel.IsHidden(SRField.OccurredOn);

	public virtual bool IsResolveBeforeVisible => false;
	public virtual bool IsDeviceResolveBeforeVisible => false;
	public bool IsDeviceProblemCauseVisible => IsProblemCategoryWithVisibleDevices && IsProblemCauseBehaviorEnabled;
	public bool IsDeviceResolutionVisible => IsProblemCategoryWithVisibleDevices && IsResolutionBehaviorEnabled;

	/// <summary>
	/// Never shown while creating. Otherwise it is shown when problem cause or resolution is
	/// visible, or when field behavior configuration is enabled.
	/// </summary>
	public bool IsDeviceIssueRestoredVisible => IsProblemCategoryWithVisibleDevices &&
	                                            !IsCreate &&
	                                            (IsDeviceProblemCauseOrResolutionVisible || FieldBehaviorModel.Enabled);

	protected bool IsDeviceProblemCauseOrResolutionVisible => IsDeviceProblemCauseVisible || IsDeviceResolutionVisible;
	/// <summary>
	/// Because &amp;&amp; binds tighter than ||, this is true in two cases: an update completes the
	/// diagnosis without field behavior configuration, or the configuration makes the problem-cause
	/// field visible. The next line applies the same rule to resolution.
	/// </summary>
	protected bool IsProblemCauseBehaviorEnabled => IsUpdate && IsCompleteDiagnosis && !FieldBehaviorModel.Enabled || IsProblemCauseBehaviorVisible;
	protected bool IsResolutionBehaviorEnabled => IsUpdate && IsCompleteDiagnosis && !FieldBehaviorModel.Enabled || IsResolutionBehaviorVisible;
	public virtual bool IsCompleteDiagnosis => false;
	public virtual bool RequiresDevice => false;
	public virtual bool RequiresLocation => false;
	public virtual bool CanEditDevices => false;
	public virtual bool CanChangeLocation => true;
	public virtual bool CanChangeJobNumber => true;
	public virtual bool CanChangeAssignedUsers => true;
	public virtual bool CanDeleteAssignee => true;
	public virtual bool CanChangeEstimatedCost => true;
	public virtual bool CanChangeDueDate => true;
	public virtual bool CanChangeResolveBefore => true;

	/// <summary>
	/// Offers the enabled reasons of the transition's target state, in name order. With no
	/// transition or no target the list is empty, which also makes IsStateReasonAvailable false.
	/// </summary>
	public IEnumerable<StateReason> StateReasons => (Transition?.Target?.Reasons ?? [])
		.Where(it => !it.Disabled)
		.OrderBy(it => it.Name);

	public bool IsStateReasonAvailable => StateReasons.Any();
	public bool IsStateReasonRequired => Transition?.Target?.RequiresReason == true;
	public bool IsStateReasonDeleteButtonVisible => StateReason != null;
	/// <summary>
	/// The due date can be cleared only when it is editable, set, not required by configuration,
	/// and allowed by the subclass.
	/// </summary>
	public bool CanDeleteDueDate => IsDueDateEditable && DueDate.HasValue && !IsDueDateRequired && CanChangeDueDate;
	public bool CanDeleteExpectedReleaseDate => ExpectedReleaseDate.HasValue && !IsExpectedReleaseDateRequired;

	/// <summary>
	/// A create form is ready only when contract, category, priority and state are all present.
	/// </summary>
	public bool IsValidForCreation() => IsCreate && Contract != null && Category != null && Priority != null && State != null;

	/// <summary>
	/// Returns false for any category when the device list is empty or every row is disabled.
	/// </summary>
	public bool IsProblemCategoryWithVisibleDevices {
		get {
			if (!VisibleDevices.Any())
				return false;

			return Category is { Type: MaintenanceCategoryType.Problem };
		}
	}

	/// <summary>
	/// Recomputes the hint after base activation, so it reflects the transition and modification
	/// state at that moment.
	/// </summary>
	public override void Activate() {
		base.Activate();
		DescriptionHint = ResolveDescriptionHint();
	}

	/// <summary>
	/// Each device row holds subscriptions in its own disposables, so every row is disposed before
	/// the base class disposes its resources.
	/// </summary>
	public override void Dispose() {
		foreach (var deviceModel in DeviceModels.Items)
			deviceModel.Dispose();
		base.Dispose();
	}

	/// <summary>
	/// Registers every tracked field and collection inside one BeginTransaction/EndTransaction
	/// pair, and adds each tracker to Disposables so it ends with the model. Each field has its own
	/// comparer: Name and Description treat null and empty as equal, entities compare by Id, dates
	/// ignore seconds, and activity and resource rows compare by Uuid.
	/// </summary>
	public virtual void StartChangeMonitoring() {
		ChangeMonitor.BeginTransaction(true);
		ChangeMonitor.TrackProperty(this, m => m.Name, EqualityComparers.StringNullEqualsEmpty, false).DisposeWith(Disposables);
		ChangeMonitor.TrackProperty<BaseUpdateModel, DataEntity>(this, m => m.Priority, EqualityComparers.IdComparer, true).DisposeWith(Disposables);
		ChangeMonitor.TrackProperty<BaseUpdateModel, DataEntity>(this, m => m.Location, EqualityComparers.IdComparer, true).DisposeWith(Disposables);
		ChangeMonitor.TrackProperty(this, m => m.ReportedDate, EqualityComparers.DateTimeExceptSeconds, true).DisposeWith(Disposables);
		ChangeMonitor.TrackProperty(this, m => m.IsLocalTimeZone, null, true).DisposeWith(Disposables);
		ChangeMonitor.TrackProperty(this, m => m.DueDate, EqualityComparers.DateTimeExceptSecondsNullable, true).DisposeWith(Disposables);
		ChangeMonitor.TrackProperty(this, m => m.ScheduledDate, EqualityComparers.DateTimeExceptSecondsNullable, true).DisposeWith(Disposables);
		ChangeMonitor.TrackProperty(this, m => m.Description, EqualityComparers.StringNullEqualsEmpty, false).DisposeWith(Disposables);
		ChangeMonitor.TrackProperty<BaseUpdateModel, DataEntity>(this, m => m.StateReason, EqualityComparers.IdComparer, true).DisposeWith(Disposables);
		ChangeMonitor.TrackProperty(this, m => m.ExpectedReleaseDate, EqualityComparers.DateTimeExceptSecondsNullable, true).DisposeWith(Disposables);
		ChangeMonitor.TrackCollection<User>(AssignedUsers, EqualityComparers.IdComparer, true).DisposeWith(Disposables);
		ChangeMonitor.TrackCollection<Symptom>(Symptoms, EqualityComparers.IdComparer, true).DisposeWith(Disposables);
		ChangeMonitor.TrackCollection<ActivityListModel>(Activities, EqualityComparers.UuidComparer, true).DisposeWith(Disposables);
		ChangeMonitor.TrackCollection<ResourceUsageModel>(ResourceUsages, EqualityComparers.UuidComparer, true).DisposeWith(Disposables);
		ChangeMonitor.TrackCollection<FileMetaData>(Files, null, true).DisposeWith(Disposables);
		ChangeMonitor.EndTransaction(false);
	}

	/// <summary>
	/// Passes false for hasErrors; the protected overload lets derived code report new errors.
	/// </summary>
	public void SetNeedsUiRefresh() => SetNeedsUiRefresh(false);

	/// <summary>
	/// SetNeedsUiRefresh calls this on every refresh, so the comment hint keeps up with IsModified
	/// and Transition as the user edits.
	/// </summary>
	public void UpdateDescriptionHintIfNeeded() {
		var descriptionHint = ResolveDescriptionHint();
		if (DescriptionHint != descriptionHint)
			DescriptionHint = descriptionHint;
	}

	internal void ConfirmDeviceIssueClearable(long deviceIssueId) {
		serverConfirmedClearableDeviceIssueIds.Add(deviceIssueId);
	}

	internal bool IsDeviceIssueClearabilityServerConfirmed(long deviceIssueId) {
		return serverConfirmedClearableDeviceIssueIds.Contains(deviceIssueId);
	}

	/// <summary>
	/// Returns an empty list whenever the zone picker is hidden, for example when the local and
	/// contract offsets match.
	/// </summary>
	public List<TimeZoneModel> GetTimeZoneModels() => IsTimeZoneVisible ? TimeZoneModel.GetModels(Contract) : [];
	public void UpdateAvailableUsers(IEnumerable<User> users) {
		ArgumentNullException.ThrowIfNull(users);
		// Removes duplicates using User equality, whereas UpdateAssignedUsers keys on Id.
		availableUsersSource.Set(users.Distinct());
	}

	public void UpdateAssignedUsers(IEnumerable<User> users) {
		ArgumentNullException.ThrowIfNull(users);
		// Keeps the first user for each Id, so repeated entries for the same person collapse into
		// one assignee.
		assignedUsersSource.Set(users.DistinctBy(it => it.Id));
	}

	/// <summary>
	/// Replaces any activity that has the same Uuid. The subclass first updates its entity via
	/// UpdateActivityEntityModel, then both the update-model list and the displayed list are
	/// rebuilt. A disabled model, or one that ActivityActionManager splits into nothing, is only
	/// removed; otherwise its split parts are added in its place.
	/// </summary>
	public void UpdateActivity(ActivityUpdateModel model) {
		UpdateActivityEntityModel(model);
		
		var newModels = ActivityUpdateModels != null
			? ActivityUpdateModels.Where(it => it.Uuid != model.Uuid).ToList()
			: [];

		var splitModels = ActivityActionManager.SplitActivityUpdateModel(model);
		if (!model.Disabled && splitModels.Count > 0)
			newModels.AddRange(splitModels);

		// Assigns a new list instance rather than mutating the old one, so the reactive property
		// raises a change.
		ActivityUpdateModels = newModels;

		// The displayed row is located by the incoming model's Uuid. When no such row exists, the
		// edit only adds.
		activitiesSource.Edit(list => {
			var currentModel = Activities.Items.FirstOrDefault(activity => activity.Uuid == model.Uuid);
			if (currentModel != null)
				list.Remove(currentModel);

			if (!model.Disabled && splitModels.Count > 0)
				list.AddRange(splitModels.Select(GetActivityListModel));
		});
	}

	/// <summary>
	/// Follows the same replace-by-Uuid pattern as UpdateActivity, but without splitting. A
	/// disabled model removes the entry; otherwise a single ResourceUsageModel row takes its place.
	/// </summary>
	public void UpdateResourceUsage(ResourceUsageUpdateModel model) {
		var newModels = ResourceUsageUpdateModels != null
			? ResourceUsageUpdateModels.Where(it => it.Uuid != model.Uuid).ToList()
			: [];

		if (!model.Disabled)
			newModels.Add(model);

		ResourceUsageUpdateModels = newModels;

		resourceUsagesSource.Edit(it => {
			var currentModel = ResourceUsages.Items.FirstOrDefault(resourceUsage => resourceUsage.Uuid == model.Uuid);
			if (currentModel != null)
				it.Remove(currentModel);

			if (!model.Disabled)
				it.Add(new ResourceUsageModel(model));
		});
	}

	/// <summary>
	/// A null argument leaves the current symptoms untouched, while an empty sequence clears them.
	/// Duplicates collapse in the set.
	/// </summary>
	public void UpdateSymptoms(IEnumerable<Symptom>? newSymptoms) {
		if (newSymptoms == null)
			return;
		
		symptomsSource.Set(newSymptoms.ToHashSet());
	}

	/// <summary>
	/// Only enabled rows go to UpdateResolveBefore, so disabled devices do not affect the shared
	/// choice. Any enabled device moves symptoms onto the device rows, so the form-level symptoms
	/// are cleared.
	/// </summary>
	public void UpdateDeviceModels(IEnumerable<DeviceModel> models) {
		deviceModelsSource.Set(models);
		UpdateResolveBefore(VisibleDevices);
		if (DeviceModels.Items.Any(it => !it.Disabled))
			UpdateSymptoms([]);
	}

	/// <summary>
	/// Reconciles the form-level resolve-before with the device rows. With zero or one device, the
	/// form-level picker is cleared, and each row shows its own picker only if
	/// IsDeviceResolveBeforeVisible is true (false here unless overridden). With several devices,
	/// the form-level value is the single state shared by every device that has one: rows with A
	/// and A give A, rows with A and B give null, and rows without a value are ignored.
	/// </summary>
	public void UpdateResolveBefore(ICollection<DeviceModel> deviceModels) {
		if (deviceModels.Count <= 1) {
			deviceModels.ForAll(it => it.HideResolveBefore = !IsDeviceResolveBeforeVisible);
			ResolveBefore = null;
			ResolveBeforeStates = [];

			return;
		}

		var deviceStates = deviceModels
			.Where(it => it.ResolveBefore != null)
			.Select(item => item.ResolveBefore)
			.Distinct()
			.ToList();
		var resolveBefore = deviceStates.Count == 1 ? deviceStates.First() : null;
		// When the field is required, the options come from the first device only, and the next
		// check discards them unless every device has the same list in the same order. Otherwise
		// the options are the union of all lists, ordered by Order and then by Name.
		var resolveBeforeStates = FieldBehaviorModel.IsRequired(SRField.ResolveBefore)
			? deviceModels.First().ResolveBeforeStates.ToList()
			: deviceModels
				.SelectMany(it => it.ResolveBeforeStates)
				.Distinct()
				.OrderBy(it => it.Order)
				.ThenBy(it => it.Name)
				.ToList();

		if (FieldBehaviorModel.IsRequired(SRField.ResolveBefore) && !deviceModels.All(it => it.ResolveBeforeStates.SequenceEqual(resolveBeforeStates))) {
			resolveBefore = null;
			resolveBeforeStates = [];
		}

		ResolveBefore = resolveBefore;
		ResolveBeforeStates = resolveBeforeStates;
		// The shared value is pushed back to a row only if that row can offer it; otherwise the
		// row is cleared. With no shared value, rows keep their own choice.
		deviceModels.ForAll(it => {
			if (resolveBefore != null)
				it.ResolveBefore = it.ResolveBeforeStates.Contains(resolveBefore) ? resolveBefore : null;
			// A row hides its own picker whenever the form-level picker has options, so the user
			// picks once for all devices.
			it.HideResolveBefore = ResolveBeforeStates.Count != 0 || !IsDeviceResolveBeforeVisible;
		});
	}

	/// <summary>
	/// Clears form-level errors only; device rows reset theirs through DeviceModel.ResetErrors. The
	/// name, category, contract, priority, due-date and scheduled-date errors are not touched here.
	/// </summary>
	public virtual void ResetErrors() {
		ActivitiesError = null;
		AssigneesError = null;
		DescriptionError = null;
		EffectiveTimeError = null;
		ExpectedReleaseDateError = null;
		LocationError = null;
		ReportedDateError = null;
		StateReasonError = null;
		SymptomsError = null;
		FileErrors.Clear();
	}

	public abstract Task<IList<string>> ValidateModelAsync(DbContext dc, CancellationToken ct = default);

	protected abstract ActivityListModel GetActivityListModel(ActivityUpdateModel model);

	protected abstract void UpdateActivityEntityModel(ActivityUpdateModel model);

	/// <summary>
	/// A blank description with no state transition is replaced by the generic updated-fields text,
	/// so a field-only update still carries a comment. When a transition exists, a blank
	/// description is left as is.
	/// </summary>
	public virtual void FinalizeData(bool resetChangeMonitor = true) {
		if (resetChangeMonitor)
			ChangeMonitor.Reset();
		Description = string.IsNullOrWhiteSpace(Description) && Transition == null ? AppResources.UpdatedFields : Description;
	}

	/// <summary>
	/// Flipping RefreshUiToggle prompts the bound view to re-read the computed properties. The hint
	/// is recomputed first so it is current at that moment.
	/// </summary>
	protected void SetNeedsUiRefresh(bool hasErrors) {
		UpdateDescriptionHintIfNeeded();
		HasNewErrors = hasErrors;
		RefreshUiToggle = !RefreshUiToggle;
	}

	/// <summary>
	/// A plain update with no transition and no tracked change needs a comment to say anything, so
	/// the hint marks comments as required. Once a transition or a change exists, comments become
	/// optional.
	/// </summary>
	protected virtual string ResolveDescriptionHint() {
		return Transition == null && !IsModified
			       ? AppResources.CommentsRequired
			       : AppResources.Comments;
	}

	/// <summary>
	/// Falls back to the device's local zone when the contract has no calendar zone or TZConvert
	/// cannot resolve the id. In that case GetDateInContractTimeZone converts local to local and
	/// returns the same wall time.
	/// </summary>
	private TimeZoneInfo GetContractTimeZone() {
		var timeZoneId = Contract?.Calendar?.TimeZoneId;
		if (timeZoneId == null)
			return TimeZoneInfo.Local;

		try {
			return TZConvert.GetTimeZoneInfo(timeZoneId);
		} catch {
			return TimeZoneInfo.Local;
		}
	}

	/// <summary>
	/// Uses the offset in effect now, so daylight saving can change the result through the year.
	/// The custom hhmm format drops the sign, which is added separately: +5 h 30 min gives
	/// "(GMT+0530)" and −5 h gives "(GMT-0500)".
	/// </summary>
	private static string GetTimeZoneOffsetString(TimeZoneInfo timeZone) {
		var utcOffset = timeZone.GetUtcOffset(DateTime.UtcNow);
		var sign = utcOffset < TimeSpan.Zero ? "-" : "+";
		return $"(GMT{sign}{utcOffset:hhmm})";
	}

	/// <summary>
	/// The DeviceModel rows call this too, so their occurred dates follow the same zone choice as
	/// the form.
	/// </summary>
	private DateTime GetDateInTimeZone(DateTime date) => IsLocalTimeZone ? date : GetDateInContractTimeZone(date);

	private DateTime GetDateInContractTimeZone(DateTime date) {
		var timeZone = GetContractTimeZone();
		return TimeZoneInfo.ConvertTime(date, TimeZoneInfo.Local, timeZone);
	}

	/// <summary>
	/// Returns the earlier of two deadlines counted from localDate: the work-calendar deadline from
	/// ResolutionWorkThreshold, and a wall-clock deadline of ResolutionRealThreshold minutes.
	/// Thresholds that are null or not positive are skipped. The result is null when there is no
	/// contract calendar, its zone cannot be resolved, or neither threshold applies. With 600 work
	/// minutes and 120 real minutes, the real deadline two hours later is chosen.
	/// </summary>
	public static DateTime? CalculateDueDate(Priority priority, DateTime localDate) {
		if (priority?.Contract?.Calendar == null)
			return null;

		var calendarTimeZone = GetCalendarTimeZone(priority.Contract.Calendar);
		if (calendarTimeZone == null)
			return null;

		// Shifts the instant by the calendar's offset so the calculation runs on the calendar's
		// wall-clock time. The value keeps its UTC kind, which the final ToLocalTime relies on.
		var utcDate = localDate.ToUniversalTime();
		var inTimeZoneDate = utcDate.Add(calendarTimeZone.GetUtcOffset(utcDate));
		DateTime? dueDate = null;

		if (priority.ResolutionWorkThreshold is > 0)
			dueDate = CalculateCalendarDueDate(priority.Contract.Calendar, priority.ResolutionWorkThreshold.Value, inTimeZoneDate);

		if (priority.ResolutionRealThreshold is > 0) {
			var realTimeDueDate = inTimeZoneDate.AddMinutes(priority.ResolutionRealThreshold.Value);
			if (dueDate == null || realTimeDueDate < dueDate.Value)
				dueDate = realTimeDueDate;
		}

		if (dueDate == null)
			return null;

		// Subtracts the offset looked up for the due value rather than the start value, turning
		// the wall time back into UTC. It then converts that UTC time to the device's zone.
		var localDueDate = dueDate.Value.Add(-calendarTimeZone.GetUtcOffset(dueDate.Value));
		return localDueDate.ToLocalTime();
	}

	/// <summary>
	/// Prefers the priority's service-terms estimate and falls back to the contract's. The result
	/// is null when neither exists.
	/// </summary>
	protected static Price CalculateEstimatedCost(Priority priority) {
		if (priority == null)
			throw new ArgumentNullException(nameof(priority));

		return priority.PriorityServiceTerms?.EstimatedCost.Clone() ?? priority.Contract?.ContractServiceTerms?.EstimatedCost.Clone();
	}

	/// <summary>
	/// Walks day by day from startDate, adding each day's remaining work minutes to dueDate, and
	/// moves dueDate past non-working time so it lands on the wall clock. Example with a 540–1020
	/// work day (09:00–17:00) and 600 minutes from Monday 10:00: Monday supplies 420 minutes,
	/// reaching 17:00, and 420 more moves dueDate to Tuesday 00:00. Tuesday supplies the remaining
	/// 180, giving 03:00, then 540 is added for the start of work, so the result is Tuesday 12:00.
	/// </summary>
	private static DateTime? CalculateCalendarDueDate(WorkCalendar calendar, int minutes, DateTime startDate) {
		if (minutes == 0)
			return startDate;

		// A calendar whose end is not after its start has no work time in a day, so no deadline is
		// returned.
		if (calendar.WorkMinutesEnd <= calendar.WorkMinutesStart)
			return null;

		var weekendDays = GetCalendarWeekendDays(calendar).ToList();

		// Calculates the date based on all the valid minutes created in the work calendar.
		var date = startDate;
		var dueDate = date;
		var totalMinutes = 0;
		var isStartDate = true;
		// Each pass handles one calendar day. Weekend and holiday days add no minutes and just
		// move dueDate to the next midnight.
		while (totalMinutes < minutes) {
			var startMinutes = CalculateStartDate(calendar, date, weekendDays);
			if (totalMinutes + startMinutes > minutes) {
				// If the start date has more minutes than the total minutes, it's limited to the total minutes to avoid counting too many minutes.
				startMinutes = minutes - totalMinutes;
			}

			dueDate = dueDate.AddMinutes(startMinutes);
			totalMinutes += startMinutes;

			if (IsWeekend(date, weekendDays) || IsHoliday(calendar, date)) {
				dueDate = StartOfNextDay(dueDate);
			} else {
				// The start date is before the start of the work day, we add that time to avoid counting extra minutes.
				if (!isStartDate)
					dueDate = dueDate.AddMinutes(calendar.WorkMinutesStart);
				else if (MinutesFromMidnight(startDate) < calendar.WorkMinutesStart)
					dueDate = dueDate.AddMinutes(calendar.WorkMinutesStart - MinutesFromMidnight(date));

				// Adds the extra time left until the next day to avoid backdating the date.
				if (totalMinutes != minutes)
					dueDate = dueDate.AddMinutes(1440 - Math.Max(calendar.WorkMinutesEnd, MinutesFromMidnight(date)));
			}

			// date always advances to midnight, so only the first day can start mid-day, which is
			// why isStartDate singles it out.
			date = StartOfNextDay(date);
			isStartDate = false;
		}

		return dueDate;
	}

	private static TimeZoneInfo? GetCalendarTimeZone(WorkCalendar calendar) {
		if (calendar.TimeZoneId == null)
			return null;

		try {
			return TZConvert.GetTimeZoneInfo(calendar.TimeZoneId);
		} catch {
			return null;
		}
	}

	/// <summary>
	/// Days are numbered 1 for Monday to 7 for Sunday, matching IsWeekend, so "6,7" yields Saturday
	/// and Sunday. A set of seven or more days, or an empty set, is treated as no weekend at all.
	/// </summary>
	private static IEnumerable<int> GetCalendarWeekendDays(WorkCalendar calendar) {
		if (string.IsNullOrEmpty(calendar.Weekend))
			return [];

		var weekendDaysSet = calendar.Weekend.Split(',').Select(int.Parse).ToHashSet();
		var weekendLength = weekendDaysSet.Count;
		return weekendLength is >= 7 or 0 ? [] : weekendDaysSet;
	}

	/// <summary>
	/// Returns the work minutes left on that day from the given time. The result is 0 after
	/// closing, on weekends and on holidays; otherwise it is the closing time minus the later of
	/// the current time and the opening time. At 10:00 in a 09:00–17:00 day that is 1020 − 600 =
	/// 420.
	/// </summary>
	private static int CalculateStartDate(WorkCalendar calendar, DateTime date, IEnumerable<int> weekendDays) {
		var minutesFromMidnight = MinutesFromMidnight(date);
		if (minutesFromMidnight > calendar.WorkMinutesEnd || IsWeekend(date, weekendDays) || IsHoliday(calendar, date))
			return 0;

		return calendar.WorkMinutesEnd - Math.Max(minutesFromMidnight, calendar.WorkMinutesStart);
	}

	private static bool IsWeekend(DateTime date, IEnumerable<int> weekendDays) {
		var weekendDay = (int) date.DayOfWeek;
		// DayOfWeek numbers Sunday as 0, so it is remapped to 7 to match the 1–7 weekend
		// numbering.
		if (weekendDay == 0)
			weekendDay = 7;
		return weekendDays.Contains(weekendDay);
	}

	/// <summary>
	/// Holidays match on exact year, month and day, so each year's dates must be listed separately.
	/// </summary>
	private static bool IsHoliday(WorkCalendar calendar, DateTime date) =>
		calendar.Holidays.Any(holiday => holiday.HolidayYear == date.Year && holiday.HolidayMonth == date.Month && holiday.HolidayDay == date.Day);

	/// <summary>
	/// Removes the hour and minute, lets RoundDateToMinutes handle the rest of the time part, then
	/// adds a day to reach the following midnight.
	/// </summary>
	private static DateTime StartOfNextDay(DateTime date) {
		var result = date.AddHours(-date.Hour);
		result = result.AddMinutes(-date.Minute).RoundDateToMinutes();
		return result.AddDays(1);
	}

	/// <summary>
	/// Ignores seconds, so 10:30:45 gives 630.
	/// </summary>
	private static int MinutesFromMidnight(DateTime date) => date.Hour * 60 + date.Minute;

	/// <summary>
	/// Each title below appends the required marker through RequiredString when the configuration
	/// or the computed rule makes that field mandatory.
	/// </summary>
	public string AssignedToTitle => AppResources.AssignedTo.RequiredString(FieldBehaviorModel.IsRequired(SRField.Assignee));
	public string DueDateTitle => AppResources.DueDate.RequiredString(IsDueDateRequired);
	public string CaseDescriptionTitle => AppResources.Description.RequiredString(FieldBehaviorModel.IsRequired(SRField.Description));
	/// <summary>
	/// Shows the number of enabled devices after the title, so three enabled rows give "(3)".
	/// </summary>
	public string DevicesTitle => $"{AppResources.SystemElements.RequiredString(IsDeviceRequired)} ({VisibleDevices.Count})";
	public string LocationTitle => AppResources.Location.RequiredString(IsLocationRequired);
	public string SymptomsTitle => AppResources.Symptom.RequiredString(FieldBehaviorModel.IsCurrentlyRequiredForFormValidation(SRField.Symptom, true));
	public string ProblemCauseTitle => AppResources.ProblemCause.RequiredString(FieldBehaviorModel.IsCurrentlyRequiredForFormValidation(SRField.ProblemCause, IsCompleteDiagnosis));
	public string ResolutionTitle => AppResources.Resolution.RequiredString(FieldBehaviorModel.IsCurrentlyRequiredForFormValidation(SRField.Resolution, IsCompleteDiagnosis));
	public string ResolveBeforeTitle => AppResources.ResolveBefore.RequiredString(FieldBehaviorModel.IsRequired(SRField.ResolveBefore));
	public string IssueResolvedTitle => AppResources.IssueResolved.RequiredString(IsIssueRestoredRequired);
	public string JobNumberTitle => AppResources.JobNumber.RequiredString(FieldBehaviorModel.IsRequired(SRField.JobNumber));

	/// <summary>
	/// Field behavior configuration decides only when it is enabled and either the category is a
	/// problem or the device field has its own configured behavior. Otherwise the subclass's
	/// RequiresDevice decides. IsLocationRequired below follows the same rule.
	/// </summary>
	public bool IsDeviceRequired => FieldBehaviorModel.Enabled && (Category is { Type: MaintenanceCategoryType.Problem } || FieldBehaviorModel.HasConfiguredBehavior(SRField.Device)) ? FieldBehaviorModel.IsRequired(SRField.Device)
		: RequiresDevice;
	private bool IsDueDateRequired => FieldBehaviorModel.IsRequired(SRField.DueDate);
	public bool IsLocationRequired => FieldBehaviorModel.Enabled && (Category is { Type: MaintenanceCategoryType.Problem } || FieldBehaviorModel.HasConfiguredBehavior(SRField.Location)) ? FieldBehaviorModel.IsRequired(SRField.Location)
		: RequiresLocation;
	/// <summary>
	/// Restoration is required by this fixed rule only when the configuration is off and the step
	/// completes the diagnosis.
	/// </summary>
	public bool IsIssueRestoredRequired => !FieldBehaviorModel.Enabled && IsCompleteDiagnosis;

	protected bool IsAssignedToBehaviorVisible => FieldBehaviorModel.IsVisibleFormBehavior(SRField.Assignee, true);
	protected bool IsDeviceBehaviorVisible => FieldBehaviorModel.IsVisibleFormBehavior(SRField.Device, true);
	/// <summary>
	/// Besides being visible, the field must be writable outside create mode. During create it is
	/// shown even if it is configured as read-only.
	/// </summary>
	protected bool IsResolveBeforeBehaviorVisible => FieldBehaviorModel.IsVisibleFormBehavior(SRField.ResolveBefore, true) && (IsCreate || !FieldBehaviorModel.IsReadOnly(SRField.ResolveBefore));
	protected bool IsLocationBehaviorVisible => FieldBehaviorModel.IsVisibleFormBehavior(SRField.Location, true);
	protected bool IsSymptomBehaviorVisible => FieldBehaviorModel.IsVisibleFormBehavior(SRField.Symptom, true);
	protected bool IsProblemCauseBehaviorVisible => FieldBehaviorModel.IsVisibleFormBehavior(SRField.ProblemCause, false);

	protected bool IsResolutionBehaviorVisible => FieldBehaviorModel.IsVisibleFormBehavior(SRField.Resolution, false);

	public sealed partial class DeviceModel : ReactiveObject, IDisposable {
		/// <summary>
		/// Holds the row's own subscriptions so Dispose can end them; the owning model disposes
		/// each row.
		/// </summary>
		private readonly CompositeDisposable disposables = new();

		[Reactive] public partial string Name { get; set; }
		[Reactive] public partial string Type { get; set; }
		[Reactive] public partial string Location { get; set; }
		[Reactive] public partial string Status { get; set; }
		[Reactive] public partial string OpenCasesAndTasks { get; set; }
		/// <summary>
		/// Defaults to the moment the row object is created.
		/// </summary>
		[Reactive]
		private DateTime? issueOccurred = DateTime.Now;
		[Reactive] public partial DeviceState? ResolveBefore { get; set; }
		[Reactive] public partial ProblemCause? Cause { get; set; }
		[Reactive] public partial Resolution? Resolution { get; set; }
		[Reactive] public partial DateTime? IssueRestored { get; set; }
		[Reactive] public partial bool AreTransitionsVisible { get; set; }
		[Reactive] public partial string? SelectedTransition { get; set; }
		[Reactive] public partial string? SymptomsError { get; set; }
		[Reactive] public partial string? IssueOccurredError { get; set; }
		[Reactive] public partial string? ProblemCauseError { get; set; }
		[Reactive] public partial string? ResolutionError { get; set; }
		[Reactive] public partial string? ResolveBeforeError { get; set; }
		[Reactive] public partial string? IssueRestoredError { get; set; }

		public long Id { get; init; }
		public long? DeviceIssueId { get; init; }
		public int StatusColor { get; init; }
		public bool IsDeleteSymptomsVisible => Symptoms.Count > 0;
		public bool HideResolveBefore { get; set; }
		/// <summary>
		/// Starts as an empty immutable set, so it must be replaced with a new collection before it
		/// can hold symptoms.
		/// </summary>
		public ICollection<Symptom> Symptoms { get; set; } = ImmutableHashSet<Symptom>.Empty;
		public IList<DeviceState> ResolveBeforeStates { get; init; } = [];

		private readonly SourceList<DeviceMachineTransition> transitionsSource = new();
		public IObservableList<DeviceMachineTransition> Transitions => transitionsSource.AsObservableList();
		public bool Disabled { get; set; }
		public int StatusArgbColor => StatusColor.ToArgbColor();

		public string SymptomsName => Symptoms.Any()
			                              ? string.Join(", ", Symptoms.Select(it => it.Name))
			                              : AppResources.NotSet;

		/// <summary>
		/// Shown only when the form-level picker is not taking over and the device has states to
		/// choose from.
		/// </summary>
		public bool IsResolveBeforeVisible => !HideResolveBefore && ResolveBeforeStates.Any();
		public string ResolveBeforeName => ResolveBefore?.Name ?? AppResources.NotSet;
		public string ProblemCauseName => Cause?.Name ?? AppResources.NotSet;
		public string ResolutionName => Resolution?.Name ?? AppResources.NotSet;

		/// <summary>
		/// Both subscriptions recompute AreTransitionsVisible. WhenAnyValue emits the current value
		/// on subscribe, so the flag is set before the optional transitions are loaded, and Set
		/// then triggers the recalculation again.
		/// </summary>
		public DeviceModel(ISet<DeviceMachineTransition>? availableTransitions = null) {
			this.WhenAnyValue(m => m.SelectedTransition).Subscribe(_ => CalculateTransitionsVisibility()).DisposeWith(disposables);
			Transitions.Connect().Subscribe(_ => CalculateTransitionsVisibility()).DisposeWith(disposables);
			if (availableTransitions != null)
				transitionsSource.Set(availableTransitions);
		}

		public void Dispose() {
			disposables.Dispose();
		}

		public void ResetErrors() {
			SymptomsError = null;
			IssueOccurredError = null;
			ResolveBeforeError = null;
			ProblemCauseError = null;
			ResolutionError = null;
			ResolveBeforeError = null;
			IssueRestoredError = null;
		}

		/// <summary>
		/// Takes the owning model so the row follows that form's choice between local and contract
		/// time.
		/// </summary>
		public DateTime? IssueOccurredInTimeZone(BaseUpdateModel model) => IssueOccurred == null ? null : model.GetDateInTimeZone(IssueOccurred.Value);

		/// <summary>
		/// The transition picker shows while transitions exist and none is chosen; picking one
		/// hides it.
		/// </summary>
		private void CalculateTransitionsVisibility() =>
			AreTransitionsVisible = Transitions.Items.Any() && SelectedTransition == null;
	}
}
