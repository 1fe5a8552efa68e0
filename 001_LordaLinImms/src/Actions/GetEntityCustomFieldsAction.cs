/*
 * Builds the custom-field form model for one entity, as seen by the user with the given sync id.
 * Execute loads the user, the entity's current state, its type attributes, state behaviors, stored
 * values, details and permission rows. ToCustomField turns each attribute into a CustomField with
 * a resolved behavior and view/update rights. Execute then sorts each field into a shown or an
 * excluded list using tag filters and the Include flags. Shown fields are grouped, and conditional
 * rules are evaluated on the finished model. The static Behavior overloads resolve a field's
 * behavior either by scanning a behavior collection or through a dictionary built by
 * BuildTypeStateBehaviorIndex.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using LordaLin.Imms.Client;
using LordaLin.Imms.Client.Extensions;
using LordaLin.Imms.Client.Utilities;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions;

/// <summary>
/// Configured through init properties, of which Entity, UserSyncId and FileManager are required.
/// IsDisplayInForm, IncludeReadOnly and IncludeRestricted default to true, while IncludeHidden and
/// IsReadOnly default to false.
/// </summary>
public sealed class GetEntityCustomFieldsAction<TEntity> : IDataAction<EntityCustomFieldsModel>
	where TEntity : ICustomFieldsEntity
{
	private const string TypeName = nameof(GetEntityCustomFieldsAction<TEntity>);

	private readonly ILogger logger = Logging.GetLogger<GetEntityCustomFieldsAction<TEntity>>();

	public required long UserSyncId { get; init; }
	public bool IsDisplayInForm { get; init; } = true;
	public bool IncludeReadOnly { get; init; } = true;
	public bool IncludeRestricted { get; init; } = true;
	public bool IncludeHidden { get; init; }
	public bool IsReadOnly { get; init; }
	public required TEntity Entity { get; init; }
	/// <summary>
	/// When set, asset type attributes whose ValueOwner differs are skipped entirely, so they
	/// appear in neither the shown nor the excluded list. Attributes of other association types are
	/// not affected.
	/// </summary>
	public AssetEavValueOwner? ValueOwner { get; set; }
	public MachineTransition? Transition { get; init; }
	public required IFileManager FileManager { get; init; }
	public string DisplayTag { get; init; }
	/// <summary>
	/// A field matching the upstream or downstream tag skips the hidden and read-only exclusion
	/// checks in Execute. A match on DisplayTag only passes the tag filter.
	/// </summary>
	public string? UpstreamTag { get; set; }
	public string? DownstreamTag { get; set; }

	public async Task<EntityCustomFieldsModel?> Execute(DataContext dc, CancellationToken ct = default)
	{
		ArgumentNullException.ThrowIfNull(dc);

		var totalStartTimestamp = Stopwatch.GetTimestamp();
		logger.LogInformation("Executing {TypeName} ...", TypeName);

		// Get user and current state
		var user = await dc.GetUserForSyncIdAsync(UserSyncId, ct);
		// An unknown sync id ends the action with a null model, before any other query runs.
		if (user == null) return null;
		var currentState = await Entity.GetCurrentStateAsync(dc, ct);

		// Get EAV associations EAV state behaviors
		var typeAttributes = (await Entity.GetTypeAttributesAsync(dc, ct)).Where(it => it.Attribute.HasFullRecordData()).ToArray();
		var typeStateBehaviors = await Entity.GetTypeStateBehaviorsAsync(dc, ct);
		var customFieldValues = await Entity.GetCustomFieldValuesAsync(dc, ct);
		// Ids of attributes that already hold a stored value. The read-only rule uses it to keep
		// view-only fields that have data to show.
		var customFieldValueAttributeIds = customFieldValues.Select(it => it.AttributeId).ToHashSet();

		// Get miscellaneous things like permission and entity details
		var entityDetails = await Entity.GetEntityDetailsAsync(dc, ct);
		var notPermittedAttributesWithValues = await Entity.GetNotPermittedAttributesWithValuesAsync(dc, ct);
		// Attributes without full record data were filtered out just above, so only the remaining
		// ones contribute permission ids here.
		var customFieldPermissions = await GetCustomFieldPermissionsAsync(dc, typeAttributes, ct);

		// Check state of user select fields
		var hasUpstreamTag = !string.IsNullOrWhiteSpace(UpstreamTag);
		// Whitespace-only tags count as absent. With all three absent, tag filtering is switched
		// off.
		var hasDownstreamTag = !string.IsNullOrWhiteSpace(DownstreamTag);
		var hasDisplayTag = !string.IsNullOrWhiteSpace(DisplayTag);

		var shownFields = new List<CustomField>();
		var excludedFields = new List<CustomField>();
		foreach (var typeAttribute in typeAttributes)
		{
			// Skip attributes which do not have the same value owner as the given
			if (ValueOwner != null && typeAttribute is AssetTypeAttribute assetEav && assetEav.ValueOwner != ValueOwner) continue;

			// Every field is converted before any filtering. This means excluded fields also carry
			// a resolved behavior and permissions when returned in ExcludedFields.
			var customField = ToCustomField(
				typeAttribute,
				currentState,
				typeStateBehaviors,
				customFieldPermissions,
				customFieldValues,
				notPermittedAttributesWithValues,
				user,
				entityDetails.TimeZoneId);

			var hasUpstreamMatch = hasUpstreamTag && customField.HasDisplayTag(UpstreamTag);
			var hasDownstreamMatch = hasDownstreamTag && customField.HasDisplayTag(DownstreamTag);
			var hasDisplayMatch = hasDisplayTag && customField.HasDisplayTag(DisplayTag);

			// Starting exclusion state: if any tag is set and the field matches none of them, it
			// begins as excluded.
			var shouldExclude =
				ShouldExcludeFieldBasedOnTags(
					hasDisplayMatch,
					hasUpstreamMatch,
					hasDownstreamMatch,
					hasDisplayTag,
					hasUpstreamTag,
					hasDownstreamTag);

			// Do not exclude if the field is a match
			if (hasUpstreamMatch || hasDownstreamMatch)
			{
				// no-op
			}
			else
			{
				// Exclude fields that are forced to be hidden, unless explicitly included
				shouldExclude = shouldExclude || customField.TypeAttributeModel.DefaultBehavior == FieldBehavior.Hidden && !IncludeHidden;
				// Reached only when no upstream or downstream tag matched. A field counts as
				// read-only if its behavior is ReadOnly, or if the user can view but not update it
				// and it is not Required. Such a field is excluded when IncludeReadOnly is false.
				// It is also excluded when it would show nothing: ShowEmpty is off, it has no
				// default value, file or choice default, and no stored value.
				if (!shouldExclude)
				{
					// Exclude fields that are forced to be read-only, unless explicitly included
					shouldExclude = shouldExclude ||
						(customField.TypeAttributeModel.DefaultBehavior == FieldBehavior.ReadOnly ||
							(!customField.TypeAttributeModel.CanUpdate && customField.TypeAttributeModel.CanView &&
								customField.TypeAttributeModel.DefaultBehavior != FieldBehavior.Required)) &&
							(
								!IncludeReadOnly ||
								(
									!typeAttribute.Attribute.ShowEmpty &&
										typeAttribute.DefaultValue == null &&
										typeAttribute.DefaultFile == null &&
									(
										!typeAttribute.ChoiceDefaultValueId.HasValue &&
											!customFieldValueAttributeIds.Contains(typeAttribute.AttributeId)
									)
								)
							);
				}
			}

			// Exclude fields with permission requirements, unless explicitly included
			shouldExclude = shouldExclude || (customField.TypeAttributeModel.Attribute.RequiresPermission && !IncludeRestricted);

			// Exclude non-file fields with no values
			shouldExclude = shouldExclude || (!customField.TypeAttributeModel.Attribute.IsFile &&
				!customField.Values.Any());

			// If readonly, set default behavior to readonly
			if (IsReadOnly)
			{
				// Applied after the exclusion decision, so forcing ReadOnly changes only how the
				// kept fields display, not which fields are kept.
				customField.TypeAttributeModel.DefaultBehavior = FieldBehavior.ReadOnly;
			}

			// Exclude fields based on any exclusion criteria
			if (!shouldExclude)
			{
				shownFields.Add(customField);
			}
			else
			{
				excludedFields.Add(customField);
			}
		}

		// Groups are built from shown fields only, so excluded fields never create a group.
		var groupTypeMapping = shownFields.BuildGroupMapping(false);
		// Named groups come first, sorted by Order and then Name, followed by unnamed groups
		// sorted by Order. For example, named groups (Order 2 "B", Order 1 "Z") and an unnamed
		// group of Order 0 come out as Z, B, unnamed.
		var groups = groupTypeMapping.Keys
			.Where(it => it.Name != null)
			.OrderBy(static it => it.Order)
			.ThenBy(static it => it.Name)
			.Concat(groupTypeMapping.Keys
				.Where(static it => it.Name == null)
				.OrderBy(static it => it.Order))
			.ToArray();

		logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalStartTimestamp));

		// The empty-required and restricted flags consider shown fields only. A required field
		// that was excluded does not set HasEmptyRequiredFields.
		var model = new EntityCustomFieldsModel
		{
			EntityDetails = entityDetails,
			TransitionName = Transition?.Name ?? AppResources.Save,
			Groups = groups,
			GroupTypeMap = groupTypeMapping,
			HasEmptyRequiredFields = shownFields.Any(it => it.IsEmptyRequired),
			HasRestrictedFields = shownFields.Any(it => it.IsRestrictedEmptyRequired),
			ExcludedFields = excludedFields
		};
		// Runs after the model is assembled, because the conditional evaluation works on the
		// grouped shown fields.
		model.EvaluateConditionalFields();

		// For cases, evaluate symptom-dependent issue type field states
		if (Entity is CaseCustomFieldsEntity caseEntity)
		{
			var symptoms = await caseEntity.GetSymptomsAsync(dc, ct);
			await model.EvaluateIssueTypeFieldsApplicabilityAsync(dc, symptoms.ToHashSet(), ct);
		}

		// For devices, evaluate conditional fields dependent on location type and choice values
		if (Entity is DeviceCustomFieldsEntity && entityDetails.Id.HasValue)
		{
			// Skipped for devices without an Id, since the location-type rules need the stored
			// entity.
			await model.EvaluateLocationTypeAndChoiceConditionalFieldsApplicability(dc, entityDetails.Id.Value, ct);
		}

		return model;
	}

	/// <summary>
	/// Returns false when no tag is set or when any set tag matched. Otherwise it returns true.
	/// Example: DisplayTag "x" is set and the field carries no matching tag, so the field is
	/// excluded.
	/// </summary>
	private static bool ShouldExcludeFieldBasedOnTags(
		bool hasDisplayMatch,
		bool hasUpstreamMatch,
		bool hasDownstreamMatch,
		bool hasDisplayTag,
		bool hasUpstreamTag,
		bool hasDownstreamTag)
	{
		if (!hasDisplayTag && !hasUpstreamTag && !hasDownstreamTag)
		{
			return false;
		}

		if (hasDisplayMatch || hasUpstreamMatch || hasDownstreamMatch)
		{
			return false;
		}

		return true;
	}

	private CustomField ToCustomField(
		EavAssociation typeAttribute,
		EntityState? currentState,
		ICollection<EavStateBehavior> typeStateBehaviors,
		IDictionary<long, Permission> customFieldPermissions,
		ICollection<IEavValue> customFieldValues,
		ICollection<long> notPermittedAttributesWithValues,
		User user,
		string timeZoneId)
	{

		// Fields with Inherited behavior are marked non-editable in the model. BehaviorCore also
		// forces them to ReadOnly.
		var typeAttributeModel = typeAttribute.ToCustomFieldTypeAttributeModel(
			isEditable: typeAttribute.Behavior != FieldBehavior.Inherited
		);

		var values = customFieldValues.CustomFieldValues(typeAttribute.Attribute, FileManager);

		// Skip file fields without a default value
		if (typeAttributeModel.Attribute.IsFile && typeAttributeModel.DefaultValue == null)
		{
			// no-op
		}
		else
		{
			// Add an empty custom field values for fields with no values
			if (!values.Any())
			{
				// File fields without a default get no placeholder. Other fields with no values
				// get a default placeholder in form mode or when a default exists. Outside form
				// mode, they get an empty placeholder only if ShowEmpty is set. Otherwise the list
				// stays empty, and a non-file field is then excluded in Execute.
				if (IsDisplayInForm || typeAttributeModel.DefaultValue != null)
				{
					// Add "default" value instead of "empty" value for default values
					values.Add(typeAttributeModel.ToDefaultCustomFieldValue());
				}
				else if (!IsDisplayInForm && typeAttributeModel.Attribute.ShowEmpty)
				{
					// Add "empty" value
					values.Add(typeAttributeModel.ToEmptyCustomFieldValue());
				}
			}
		}

		// Both sides test HasCurrentValue, so this is true when any value, placeholder or not, has
		// a current value. The transition resolver uses this result.
		var hasValue = values.Any(it => !it.IsDefault && it.HasCurrentValue() || it.IsDefault && it.HasCurrentValue());
		var behavior = GetEntityCustomFieldsAction<TEntity>.Behavior(typeAttribute, currentState, Transition?.Target, typeStateBehaviors, hasValue);

		// Overwrites the model's default behavior with the state-aware result. Execute's exclusion
		// checks read this value.
		typeAttributeModel.DefaultBehavior = behavior;

		// Set field permissions
		if (typeAttributeModel.Attribute.RequiresPermission)
		{
			// A missing permission id is looked up as key 0. CanView or CanUpdate ends up false
			// whenever the row or its Entity is absent.
			var readPermission = customFieldPermissions.GetOrDefault(typeAttributeModel.Attribute.ReadPermissionId ?? 0);
			var updatePermission = customFieldPermissions.GetOrDefault(typeAttributeModel.Attribute.UpdatePermissionId ?? 0);

			typeAttributeModel.CanView = readPermission?.Entity != null &&
				user.HasPermission(readPermission.Entity, PermissionMode.Read);
			typeAttributeModel.CanUpdate = updatePermission?.Entity != null &&
				user.HasPermission(updatePermission.Entity, PermissionMode.Update);
		}

		var customField = new CustomField()
		{
			TypeAttributeModel = typeAttributeModel,
			Values = new ObservableCollection<CustomFieldValue>(values)
		};

		// Marked restricted when the attribute's SyncId appears in the set of attributes that have
		// values the user is not permitted to see.
		customField.HasRestrictedValue = typeAttributeModel.Attribute.SyncId.HasValue &&
			notPermittedAttributesWithValues.Contains(typeAttributeModel.Attribute.SyncId.Value);
		customField.TimeZoneId = timeZoneId;
		return customField;
	}

	/// <summary>
	/// Scanning overload: each state lookup filters the whole collection.
	/// </summary>
	public static FieldBehavior Behavior(EavAssociation typeAttribute, EntityState? state, EntityState? targetState, ICollection<EavStateBehavior> typeStateBehaviors,
		bool customFieldHasValues) =>
		BehaviorCore(typeAttribute, state, targetState, null, typeStateBehaviors, customFieldHasValues);

	/// <summary>
	/// Indexed overload for repeated resolution. Pairs it with a dictionary from
	/// BuildTypeStateBehaviorIndex.
	/// </summary>
	public static FieldBehavior Behavior(
		EavAssociation typeAttribute,
		EntityState? state,
		EntityState? targetState,
		IReadOnlyDictionary<(long AssociationId, long StateId), FieldBehavior?> typeStateBehaviorIndex,
		bool customFieldHasValues = false) =>
		BehaviorCore(typeAttribute, state, targetState, typeStateBehaviorIndex, null, customFieldHasValues);

	/// <summary>
	/// Rows with a null Association or State are skipped. For a duplicated (association, state)
	/// pair, TryAdd keeps the first row seen.
	/// </summary>
	public static IReadOnlyDictionary<(long AssociationId, long StateId), FieldBehavior?> BuildTypeStateBehaviorIndex(
		IEnumerable<EavStateBehavior> typeStateBehaviors)
	{
		var index = new Dictionary<(long AssociationId, long StateId), FieldBehavior?>();
		foreach (var behavior in typeStateBehaviors)
		{
			if (behavior.Association == null || behavior.State == null)
			{
				continue;
			}
			index.TryAdd((behavior.Association.Id, behavior.State.Id), behavior.Behavior);
		}

		return index;
	}

	private static FieldBehavior BehaviorCore(
		EavAssociation typeAttribute,
		EntityState? state,
		EntityState? targetState,
		IReadOnlyDictionary<(long AssociationId, long StateId), FieldBehavior?>? typeStateBehaviorIndex,
		ICollection<EavStateBehavior>? typeStateBehaviors,
		bool customFieldHasValues)
	{

		// Counter fields and inherited behaviors should behave like readonly fields
		if (typeAttribute.Attribute.Datatype == EavDatatype.Counter || typeAttribute.Behavior == FieldBehavior.Inherited)
		{
			// Counter fields and Inherited behavior always resolve to ReadOnly, whatever the
			// states.
			return FieldBehavior.ReadOnly;
		}

		// An association with no behavior counts as Hidden.
		var defaultBehavior = typeAttribute.Behavior ?? FieldBehavior.Hidden;

		// Behaviors that are not state-based apply regardless of states
		if (defaultBehavior != FieldBehavior.StateBased)
		{
			return defaultBehavior.ModifyBehavior(isEditable: true);
		}

		// Determine behavior in transitions
		var behavior = defaultBehavior.ModifyBehavior(isEditable: true);
		// Without a target state, the current state's entry decides. If there is no current state
		// either, the StateBased default itself goes through ModifyBehavior.
		if (targetState == null)
		{
			// Determine behavior in states if source state is given
			if (state != null)
			{
				behavior = GetTypeStateBehavior(typeAttribute, state.Id, typeStateBehaviorIndex, typeStateBehaviors).ModifyBehavior(isEditable: true);
			}
		}
		else
		{
			// Determine behavior of target state, resolved relative to the source state
			var desiredTargetBehavior = GetTypeStateBehavior(typeAttribute, targetState.Id, typeStateBehaviorIndex, typeStateBehaviors);
			// With both states known, the resolver combines source behavior, target behavior and
			// whether the field has values. With no source state, the target behavior is used
			// alone.
			behavior = state == null ?
				desiredTargetBehavior.ModifyBehavior(isEditable: true) :
				EavStateBasedBehaviorResolver.Resolve(
					GetTypeStateBehavior(typeAttribute, state.Id, typeStateBehaviorIndex, typeStateBehaviors),
					desiredTargetBehavior,
					customFieldHasValues)
					.ModifyBehavior(isEditable: true);
		}

		return behavior;
	}

	private static FieldBehavior GetTypeStateBehavior(EavAssociation typeAttribute, long stateId,
		IReadOnlyDictionary<(long AssociationId, long StateId), FieldBehavior?>? typeStateBehaviorIndex,
		IEnumerable<EavStateBehavior>? typeStateBehaviors)
	{
		// A missing pair or a null stored behavior falls back to the association's own behavior.
		// Inside BehaviorCore that is StateBased, because only StateBased associations reach this
		// lookup.
		var typeStateBehavior = typeStateBehaviorIndex != null
			? typeStateBehaviorIndex.GetValueOrDefault((typeAttribute.Id, stateId))
			: typeStateBehaviors!
				.Where(it => it.State.Id == stateId && it.Association.Id == typeAttribute.Id)
				.Select(it => it.Behavior)
				.FirstOrDefault();

		if (!typeStateBehavior.HasValue)
		{
			return typeAttribute.Behavior ?? FieldBehavior.Hidden;
		}
		return typeStateBehavior.Value;
	}

	private static Task<Dictionary<long, Permission>> GetCustomFieldPermissionsAsync(DataContext dc, ICollection<EavAssociation> typeAttributes, CancellationToken ct = default)
	{
		// Read and update permission ids are collected separately, then fetched together in one
		// query.
		var readPermissionIds = typeAttributes
			.Where(it => it.Attribute.ReadPermissionId.HasValue)
			.Select(it => it.Attribute.ReadPermissionId)
			.ToHashSet();
		var updatePermissionIds = typeAttributes
			.Where(it => it.Attribute.UpdatePermissionId.HasValue)
			.Select(it => it.Attribute.UpdatePermissionId)
			.ToHashSet();
		// Rows are loaded without tracking and keyed by Id, so a permission used for both reading
		// and updating appears once.
		return dc.Set<Permission>()
			.AsNoTracking()
			.Where(it => readPermissionIds.Contains(it.Id) || updatePermissionIds.Contains(it.Id))
			.ToDictionaryAsync(it => it.Id, it => it, ct);
	}
}
