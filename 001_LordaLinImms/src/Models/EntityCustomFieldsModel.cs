/*
 * Holds a device's custom fields in display groups, plus excluded fields, and works out which
 * fields and groups are visible. Visibility comes from three sources: choice conditions on other
 * fields' selected values, issue-type conditions matched against symptom IDs, and location-type or
 * location-choice conditions read from the device's location. Each evaluator sets IsVisible on
 * fields and then tells every group whether any of its fields is visible. TrackConditionalFields
 * re-runs the choice evaluation when a watched choice field changes, and FinalizeData marks values
 * of hidden fields as deleted. Issue-type evaluation keeps its first query results in instance
 * fields and reuses them on later calls.
 */
using System.Reactive.Disposables;
using DynamicData;
using DynamicData.Binding;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;
using ReactiveUI;

namespace LordaLin.Imms.Models {
    public class EntityCustomFieldsModel
        : BaseShouldReloadModel {
        /// <summary>
        /// Loaded by the first issue-type evaluation and reused by every later call on this
        /// instance; nothing in this class clears it.
        /// </summary>
        private List<SRCategoryAttributeSymptomCondition>? cachedCaseSymptomConditions;
        /// <summary>
        /// Maps symptom ID to materialized path. Loaded only when some condition includes
        /// descendants, then kept for the life of the instance.
        /// </summary>
        private Dictionary<long, string>? cachedSymptomPaths;

        /// <summary>
        /// Gets field groups associated to a device
        /// accounting for field exclusions.
        /// </summary>
        public ICollection<CustomFieldGroup> Groups { get; set; }
            = [];

        /// <summary>
        /// Gets a map of field groups to their
        /// associated type attribute models.
        /// </summary>
        /// <remarks>
        /// This takes into account field exclusions.
        /// </remarks>
        public IDictionary<CustomFieldGroup, ICollection<CustomField>>
            GroupTypeMap { get; init; } = new Dictionary<
            CustomFieldGroup,
            ICollection<CustomField>
        >();

        public EntityDetailsModel? EntityDetails { get; init; }
        public string? TransitionName { get; set; }
        public bool HasRestrictedFields { get; init; }
        public bool HasEmptyRequiredFields { get; init; }

        /// <summary>
        /// True as soon as the map has one entry, even if that group's field list is empty.
        /// </summary>
        public bool HasFields => GroupTypeMap
            .Any();

        /// <summary>
        /// These fields belong to no group, but GetAllCustomFields includes them and
        /// EvaluateConditionalFields can look them up as controlling fields.
        /// </summary>
        public ICollection<CustomField>? ExcludedFields { get; set; }

        /// <summary>
        /// Only grouped fields are checked; changes on excluded fields do not count here.
        /// </summary>
        public bool HasChanges => GroupTypeMap.SelectMany(it => it.Value)
            .HasChanges();

        public bool HasIssueTypeConditionalFields => GroupTypeMap.SelectMany(it => it.Value)
            .Any(it => it.TypeAttributeModel.IssueTypeConditionId.HasValue);

        #region Custom field management
        public ICollection<CustomField> GetAllCustomFields() =>
            GetAllCustomFields(GroupTypeMap, ExcludedFields);

        /// <summary>
        /// Returns a new array of grouped fields followed by excluded fields. A field present in
        /// both appears twice.
        /// </summary>
        public static ICollection<CustomField> GetAllCustomFields(
            IDictionary<CustomFieldGroup, ICollection<CustomField>> groupTypeMap,
            ICollection<CustomField>? excludedFields = null
        ) => groupTypeMap.SelectMany(it => it.Value)
            .Concat(excludedFields ?? Enumerable.Empty<CustomField>())
            .ToArray();

        /// <summary>
        /// Gives every field a reference to the same collection so each field can reach its peers.
        /// Fields added after this call are not seen through that reference.
        /// </summary>
        public static void InitializeFieldReferences(
            ICollection<CustomField> customFields) {
            foreach (var customField in customFields) {
                customField.AllFields = customFields;
            }
        }

        /// <summary>
        /// Passes an array snapshot, so this must run again after GroupTypeMap or ExcludedFields
        /// change.
        /// </summary>
        public void InitializeFieldReferences() =>
            InitializeFieldReferences(
                GetAllCustomFields());

        /// <summary>
        /// Hides the value, date and time pickers on the visible values of grouped fields, except
        /// on the value whose Uuid equals the argument. With null, every value that has a non-null
        /// Uuid is closed.
        /// </summary>
        public void CloseCustomFieldValuePickers(string? uuid = null) {
            foreach (var customFieldValue in GroupTypeMap.SelectMany(it => it.Value
                .SelectMany(field => field.VisibleValues))
                .Where(it => it.Uuid != uuid)) {
                customFieldValue.IsValuePickerVisible = false;
                customFieldValue.IsDatePickerVisible = false;
                customFieldValue.IsTimePickerVisible = false;
            }
        }

        /// <summary>
        /// Clears CanUpdate on grouped fields only; excluded fields keep their setting.
        /// </summary>
        public void MakeReadOnly() {
            foreach (var customField in GroupTypeMap.SelectMany(it => it.Value)) {
                customField.TypeAttributeModel.CanUpdate = false;
            }
        }

        /// <summary>
        /// For file attributes, keeps only default values. Values is replaced with a new collection
        /// rather than changed in place, so holders of the old instance do not see the reset.
        /// </summary>
        public void ResetCustomFieldFileValues() {
            foreach (var customField in GroupTypeMap.SelectMany(it => it.Value)
                .Where(it => it.TypeAttributeModel.Attribute.IsFile)) {
                customField.Values = new(customField.Values
                    .Where(it => it.IsDefault));
                customField.PreviousValues = [];
            }
        }

        /// <summary>
        /// A field with choice conditions is shown only if, for every controlling attribute its
        /// conditions name, that field exists (grouped or excluded) and is visible. It must also
        /// either show one of the required choices or be in bulk mode with differing values that
        /// are not being deleted. Choices for the same attribute are ORed; different attributes are
        /// ANDed.
        /// </summary>
        public void EvaluateConditionalFields() {
            var conditionalFields = GroupTypeMap.SelectMany(it => it.Value)
                .Where(it => it.TypeAttributeModel.ChoiceConditions?.Count > 0)
                .ToArray();

            if (conditionalFields.Length == 0) {
                return;
            }

            // ToDictionary throws on a duplicate attribute ID, so each attribute may appear only
            // once across grouped and excluded fields.
            var attributeMap = GroupTypeMap.SelectMany(it => it.Value)
                .Concat(ExcludedFields ?? Enumerable.Empty<CustomField>())
                .ToDictionary(it => it.TypeAttributeModel.Attribute.Id);

            foreach (var customField in conditionalFields) {
                // Conditions lacking a choice or a choice attribute are dropped. If all are
                // dropped, the inner loop does not run and the field stays eligible.
                var attributeConditionChoiceIdMap = customField.TypeAttributeModel.ChoiceConditions!
                    .Where(it => it.Choice is not null && it.Choice.AttributeId is not null)
                    .GroupToLists(it => it.Choice!.AttributeId!.Value, it => it);
                var isVisible = true;
                foreach (var conditions in attributeConditionChoiceIdMap) {
                    // Example: conditions require choice 5 or 6 of attribute 10, and choice 9 of
                    // attribute 20. The field stays visible only if attribute 10 shows 5 or 6 and
                    // attribute 20 shows 9. The first failing attribute stops the loop.
                    isVisible = attributeMap.TryGetValue(conditions.Key, out var otherField)
                        && otherField.IsVisible
                        && ((otherField.BulkHasDifferentValues && !otherField.BulkDeletePreviousValues)
                            || otherField.VisibleValues.Select(it => it.Value)
                                .OfType<AttributeChoice>()
                                .Any(it => conditions.Value.Any(v => v.Choice?.Id == it.Id)));
                    if (!isVisible) {
                        break;
                    }
                }
                // ANDing with IsIssueApplicable keeps a field hidden by its issue-type condition
                // hidden, whatever its choices are.
                customField.IsVisible = isVisible && customField.IsIssueApplicable;
            }

            // Runs after all fields are settled, so each group sees the final visibility of its
            // members.
            foreach (var group in GroupTypeMap) {
                group.Key.UpdateVisibility(
                    group.Value.Any(it => it.IsVisible));
            }
        }

        /// <summary>
        /// Subscribes to value/visibility changes on conditional fields
        /// and re-evaluates conditions when they fire.
        /// </summary>
        /// <returns>Disposable that unsubscribes all watchers</returns>
        public IDisposable TrackConditionalFields() {
            // Subscriptions made before an exception are disposed by the catch, then the exception
            // is rethrown; nothing stays attached on failure.
            var subscriptions = new CompositeDisposable();
            try {
                // Only grouped fields are mapped here, unlike EvaluateConditionalFields, so an
                // excluded controlling field is not watched. A duplicate attribute ID throws and
                // goes through the catch.
                var attributeMap = GroupTypeMap.SelectMany(it => it.Value)
                    .ToDictionary(it => it.TypeAttributeModel.Attribute.Id);
                // The set holds distinct controlling attribute IDs, so each controlling field gets
                // one pair of subscriptions no matter how many conditions point at it.
                foreach (var attributeId in GroupTypeMap.SelectMany(it => it.Value)
                    .Where(it => it.TypeAttributeModel.ChoiceConditions != null)
                    .SelectMany(it => it.TypeAttributeModel.ChoiceConditions!)
                    .Where(it => it.Choice?.AttributeId.HasValue == true)
                    .Select(it => it.Choice!.AttributeId!.Value)
                    .ToHashSet()) {
                    if (!attributeMap.TryGetValue(attributeId, out var customField)) {
                        continue;
                    }
                    // Only choice fields can satisfy choice conditions, so other datatypes are not
                    // watched.
                    if (customField.TypeAttributeModel.Attribute.Datatype is not EavDatatype.Choice) {
                        continue;
                    }
                    // AutoRefresh turns a change of any value's Value property into a change-set
                    // notification. Together with adds and removes, each notification re-runs the
                    // full evaluation.
                    customField.Values
                        .ToObservableChangeSet()
                        .AutoRefresh(it => it.Value)
                        .Subscribe(_ => { EvaluateConditionalFields(); })
                        .DisposeWith(subscriptions);
                    // WhenAnyValue also emits the current value on subscribe, so subscribing
                    // triggers an evaluation right away.
                    customField.WhenAnyValue(it => it.BulkDeletePreviousValues)
                        .Subscribe(_ => { EvaluateConditionalFields(); })
                        .DisposeWith(subscriptions);
                }
            } catch {
                subscriptions.Dispose();
                throw;
            }
            // The caller owns this disposable; re-evaluation continues until it is disposed.
            return subscriptions;
        }

        /// <summary>
        /// Reads IsVisible, so run it after the last visibility evaluation. Every value of each
        /// hidden grouped field gets IsDeleted set; excluded fields are untouched.
        /// </summary>
        public void FinalizeData() {
            GroupTypeMap.SelectMany(it => it.Value)
                .Where(it => !it.IsVisible)
                .ForAll(it => it.Values.ForAll(v => v.IsDeleted = true));
        }
        #endregion

        #region Field condition evaluation
        /// <summary>
        /// Applies issue-type conditions to fields: computes
        /// IsIssueApplicable for each conditional field based on
        /// the supplied symptom IDs, then refreshes conditional visibility.
        /// </summary>
        public Task EvaluateIssueTypeFieldsApplicabilityAsync(
            DataContext dc,
            ISet<long> symptomIds,
            CancellationToken ct
        ) => EvaluateIssueTypeFieldsApplicabilityAsync(
            dc,
            symptomIds,
            ct,
            publish => publish());

        /// <summary>
        /// All writes to fields happen inside the closure passed to publishIfCurrent. A caller can
        /// run it or drop it, and nothing changes unless it runs. The public overload always runs
        /// it at once.
        /// </summary>
        internal async Task EvaluateIssueTypeFieldsApplicabilityAsync(
            DataContext dc,
            ISet<long> symptomIds,
            CancellationToken ct,
            Action<Action> publishIfCurrent
        ) {
            ArgumentNullException.ThrowIfNull(dc);
            ArgumentNullException.ThrowIfNull(symptomIds);
            ArgumentNullException.ThrowIfNull(publishIfCurrent);
            // Only fields with an issue-type condition take part; every other field keeps its
            // state.
            var conditionalFields = GroupTypeMap.SelectMany(it => it.Value)
                .Where(it => it.TypeAttributeModel.IssueTypeConditionId is not null)
                .ToArray();
            if (conditionalFields.Length == 0) {
                return;
            }

            // Conditions are looked up by TypeAttributeModel.Id, not Attribute.Id. Once cached,
            // later calls reuse them even if the conditional fields have changed.
            var caseSymptomConditions = cachedCaseSymptomConditions
                ?? (cachedCaseSymptomConditions = await GetCaseSymptomConditionsAsync(dc, [.. conditionalFields.Select(it => it.TypeAttributeModel.Id)], ct));
            // Cancellation is checked after each await, so a cancelled call leaves fields
            // untouched.
            ct.ThrowIfCancellationRequested();
            if (caseSymptomConditions.Count == 0) {
                return;
            }

            // Only fetch paths when at least one condition requires descendant matching
            var symptomDictionary = caseSymptomConditions.Any(it => it.IncludeDescendants)
                ? cachedSymptomPaths
                    ?? (cachedSymptomPaths = await GetSymptomPathsAsync(dc, caseSymptomConditions
                        .Where(it => it.IncludeDescendants && it.Symptoms is not null)
                        .SelectMany(it => it.Symptoms!.Select(s => s.SymptomId))
                        .ToHashSet(), ct))
                : [];
            ct.ThrowIfCancellationRequested();

            // AssociationId links a condition to a type attribute model. Only the first condition
            // per field is used below.
            var attributeIdToCondition = caseSymptomConditions
                .Where(it => it.AssociationId is not null)
                .ToLookup(it => it.AssociationId!.Value);

            // A null entry means no condition was found for the field, and the publish step then
            // skips it.
            var visibility = new bool?[conditionalFields.Length];
            for (var i = 0; i < conditionalFields.Length; i++) {
                var customField = conditionalFields[i];
                var condition = attributeIdToCondition[customField.TypeAttributeModel.Id].FirstOrDefault();

                // Example: symptomIds {3} and a non-descendant Equals condition on symptoms {3, 7}
                // overlap, so the field is shown. NotEquals with no symptoms yields true. IsNull
                // shows the field only when no symptoms are given. An unknown criterion throws,
                // while a missing condition yields null.
                visibility[i] = condition?.Criteria switch {
                    EavConditionCriteria.IsNull => symptomIds.Count == 0,
                    EavConditionCriteria.NotNull => symptomIds.Count > 0,
                    EavConditionCriteria.Equals => condition.IncludeDescendants
                        ? symptomIds.Overlaps(ResolveConditionSymptoms(condition, symptomDictionary))
                        : symptomIds.Count > 0 && symptomIds.Overlaps(condition.Symptoms!.Select(s => s.SymptomId).ToHashSet()),
                    EavConditionCriteria.NotEquals => condition.IncludeDescendants
                        ? !symptomIds.Overlaps(ResolveConditionSymptoms(condition, symptomDictionary))
                        : symptomIds.Count == 0 || !symptomIds.Overlaps(condition.Symptoms!.Select(s => s.SymptomId).ToHashSet()),
                    _ => condition is null ? null : throw new ArgumentOutOfRangeException(nameof(condition.Criteria)),
                };
            }

            // A final check before publishing, so the closure is never handed out after
            // cancellation.
            ct.ThrowIfCancellationRequested();

            publishIfCurrent(() => {
                for (var i = 0; i < conditionalFields.Length; i++) {
                    // Fields without a matching condition keep their current applicability and
                    // visibility.
                    if (visibility[i] is not { } vis) {
                        continue;
                    }
                    var customField = conditionalFields[i];
                    customField.IsIssueApplicable = vis;
                    // Non-cascading fields: issue type also drives visibility directly
                    if (customField.TypeAttributeModel.ChoiceConditions?.Count is null or 0) {
                        customField.IsVisible = vis;
                    }
                }

                // Re-evaluates cascading fields, which AND their choice result with the new
                // IsIssueApplicable.
                EvaluateConditionalFields();

                // Needed even after the call above: EvaluateConditionalFields returns before
                // updating groups when no field has choice conditions.
                foreach (var group in GroupTypeMap) {
                    group.Key.UpdateVisibility(
                        group.Value.Any(it => it.IsVisible));
                }
            });
        }

        /// <summary>
        /// An empty ID set gives an empty list without a query. Symptoms is included because the
        /// evaluator dereferences condition.Symptoms.
        /// </summary>
        private static Task<List<SRCategoryAttributeSymptomCondition>> GetCaseSymptomConditionsAsync(
            DataContext dc,
            HashSet<long> typeAttributeIds,
            CancellationToken ct
        ) => typeAttributeIds.Count == 0
            ? Task.FromResult(new List<SRCategoryAttributeSymptomCondition>())
            : dc.Set<SRCategoryAttributeSymptomCondition>()
                .Include(it => it.Symptoms)
                .Where(it => it.AssociationId != null && typeAttributeIds.Contains(it.AssociationId.Value))
                .AsNoTracking()
                .ToListAsync(ct);

        /// <summary>
        /// Loads the materialized paths of the given symptoms and of all their
        /// descendants. Called only when <c>IncludeDescendants</c> is true.
        /// </summary>
        private static Task<Dictionary<long, string>> GetSymptomPathsAsync(
            DbContext dc,
            HashSet<long> symptomIds,
            CancellationToken ct
        ) {
            // This query is not run by itself; it is composed into the next query as a subquery.
            var symptomMaterializedPaths = dc.Set<Symptom>()
                .Where(it => symptomIds.Contains(it.Id))
                .AsNoTracking()
                .Select(it => it.MaterializedPath.Path);
            // A symptom is kept when its path starts with any selected path. That includes the
            // selected symptom itself and every symptom below it.
            return dc.Set<Symptom>()
                .Where(it => symptomMaterializedPaths
                    .Any(p => it.MaterializedPath.Path.StartsWith(p)))
                .AsNoTracking()
                .ToDictionaryAsync(it => it.Id, it => it.MaterializedPath.Path, ct);
        }

        /// <summary>
        /// Returns the IDs of symptoms that are, or are descendants of, any of the symptom
        /// IDs referenced by a case condition.
        /// </summary>
        private static ISet<long> ResolveConditionSymptoms(
            SRCategoryAttributeSymptomCondition condition,
            Dictionary<long, string> symptomDictionary
        ) {
            // Each condition symptom found in the dictionary adds every ID whose path begins with
            // its path. Symptoms absent from the dictionary add nothing. Repeats collapse in the
            // final set.
            var symptomIds = new List<long>();
            foreach (var symptomId in condition!.Symptoms!.Select(it => it.SymptomId)) {
                var symptomPath = symptomDictionary.GetOrDefault(symptomId);
                if (!string.IsNullOrEmpty(symptomPath)) {
                    symptomIds.Add([.. symptomDictionary
                        .Where(it => it.Value.StartsWith(symptomPath))
                        .Select(it => it.Key)]);
                }
            }
            return symptomIds.ToHashSet();
        }

        /// <summary>
        /// Hides this model's conditional attributes whose location-type and
        /// location-choice conditions are not satisfied by the device's location.
        /// </summary>
        /// <remarks>
        /// When the device has no location with a type, all of these attributes are hidden.
        /// </remarks>
        public async Task EvaluateLocationTypeAndChoiceConditionalFieldsApplicability(
            DataContext dc,
            long deviceId,
            CancellationToken ct
        ) {
            // Keyed by Attribute.Id, unlike issue-type conditions, which use
            // TypeAttributeModel.Id.
            HashSet<long> attributeIds = [.. GroupTypeMap.SelectMany(it => it.Value).Select(it => it.TypeAttributeModel.Attribute.Id)];
            var attributeIdToConditionLocationTypeIdMap = await ResolveDeviceAttributeLocationTypeConditions(
                dc,
                attributeIds,
                ct);
            var attributeChoiceCondition = await ResolveDeviceAttributeLocationChoiceConditions(
                dc,
                attributeIds,
                ct);
            // A field counts as location-conditional if it has a type condition, a choice
            // condition, or both.
            var locationConditionalAttributeIds = attributeIdToConditionLocationTypeIdMap
                .Keys
                .Union(attributeChoiceCondition.Keys)
                .ToHashSet();
            var customFields = GroupTypeMap.SelectMany(it => it.Value)
                .Where(it => locationConditionalAttributeIds.Contains(it.TypeAttributeModel.Attribute.Id))
                .ToArray();
            if (customFields.Length == 0) {
                return;
            }
            // The inner join drops locations without a type, so a device with no location or an
            // untyped location yields null.
            var deviceLocation = await dc.Set<Device>()
                .AsNoTracking()
                .Where(it => it.Id == deviceId)
                .Join(
                    dc.Set<Location>().AsNoTracking().Where(it => it.TypeId != null),
                    device => device.LocationId,
                    location => location.Id,
                    (device, location) => new {
                        DeviceId = device.Id,
                        LocationId = location.Id,
                        LocationTypeId = location.TypeId!.Value,
                    })
                .FirstOrDefaultAsync(ct);
            // Location field values are loaded only when a typed location exists; otherwise the
            // loop below hides every field before it reads them.
            var locationCustomFieldsEntity = deviceLocation is not null
                ? new LocationCustomFieldsEntity(deviceLocation.LocationId)
                : null;
            var locationValues = locationCustomFieldsEntity is not null
                ? await locationCustomFieldsEntity.GetCustomFieldValuesAsync(dc, ct)
                : null;
            // This loop only hides fields and never shows them, so a field hidden earlier stays
            // hidden.
            foreach (var customField in customFields) {
                // Hidden when there is no typed location, or when the attribute limits location
                // types and this type is not among them. A field with no type condition goes on to
                // the choice check.
                if (deviceLocation is null
                    || (attributeIdToConditionLocationTypeIdMap.TryGetValue(customField.TypeAttributeModel.Attribute.Id, out var locationTypeIds)
                        && !locationTypeIds.Contains(deviceLocation.LocationTypeId))
                ) {
                    customField.IsVisible = false;
                } else if (attributeChoiceCondition.TryGetValue(customField.TypeAttributeModel.Attribute.Id, out var attributeChoices)) {
                    // Every controlling attribute must be satisfied. Example: if attribute 30 must
                    // be choice 4 or 5, the location needs a choice value of attribute 30 with ID
                    // 4 or 5; otherwise the field is hidden.
                    foreach (var attributeId in attributeChoices.Keys) {
                        if (!attributeChoices.TryGetValue(attributeId, out var choiceIds)) {
                            continue;
                        }
                        if (!locationValues!.OfType<LocationAttributeChoice>()
                            .Any(it => it.AttributeId == attributeId
                                    && choiceIds.Contains(it.Value.Id))) {
                            customField.IsVisible = false;
                            break;
                        }
                    }
                }
            }
            // Refreshes every group, not only those holding location-conditional fields.
            foreach (var group in GroupTypeMap) {
                group.Key.UpdateVisibility(
                    group.Value.Any(it => it.IsVisible));
            }
        }

        /// <summary>
        /// The cache key joins the sorted IDs with ':', so the same set in any order hits the same
        /// entry. The result maps attribute ID to its allowed location type IDs; rows lacking
        /// either ID are skipped.
        /// </summary>
        private static Task<Dictionary<long, HashSet<long>>> ResolveDeviceAttributeLocationTypeConditions(
            DataContext dc,
            HashSet<long> attributeIds,
            CancellationToken ct
        ) => SessionMemoryCache.Default.GetOrCreateAsync(
            CacheKey.For<EntityCustomFieldsModel>(
                nameof(ResolveDeviceAttributeLocationTypeConditions),
                string.Join(':', attributeIds.OrderBy(it => it))),
            entry => {
                entry.WithProlongedExpiration();
                return dc.Set<DeviceAttributeLocationType>()
                    .Where(it => it.AttributeId.HasValue
                        && it.LocationTypeId.HasValue
                        && attributeIds.Contains(it.AttributeId!.Value))
                    .AsNoTracking()
                    .GroupBy(it => it.AttributeId!.Value)
                    .ToDictionaryAsync(it => it.Key, it => it
                        .Where(deviceAttributeLocationType => deviceAttributeLocationType.LocationTypeId.HasValue)
                        .Select(deviceAttributeLocationType => deviceAttributeLocationType.LocationTypeId!.Value)
                        .ToHashSet(), ct);
            });

        /// <summary>
        /// Maps attribute ID to a map from controlling attribute ID to the allowed choice IDs. The
        /// join to AttributeChoice supplies each choice's own attribute, which the evaluator uses
        /// to match location values.
        /// </summary>
        private static Task<Dictionary<long, Dictionary<long, HashSet<long>>>> ResolveDeviceAttributeLocationChoiceConditions(
            DataContext dc,
            HashSet<long> attributeIds,
            CancellationToken ct
            ) => SessionMemoryCache.Default.GetOrCreateAsync(
                CacheKey.For<EntityCustomFieldsModel>(
                    nameof(ResolveDeviceAttributeLocationChoiceConditions),
                    string.Join(':', attributeIds.OrderBy(it => it))),
                entry => {
                    entry.WithProlongedExpiration();
                    return dc.Set<DeviceAttributeLocationChoice>()
                        .Join(dc.Set<AttributeChoice>(),
                            locationChoice => locationChoice.ChoiceId,
                            attributeChoice => attributeChoice.Id,
                            (locationChoice, attributeChoice) => new {
                                locationChoice.AttributeId,
                                ChoiceId = attributeChoice.Id,
                                ChoiceAttributeId = attributeChoice.AttributeId,
                            })
                        .Where(it => it.AttributeId.HasValue
                            && attributeIds.Contains(it.AttributeId!.Value))
                        .AsNoTracking()
                        .GroupBy(it => it.AttributeId!.Value)
                        .ToDictionaryAsync(it => it.Key, it => it
                            .Where(locationChoice => locationChoice.ChoiceAttributeId.HasValue)
                            .GroupBy(locationChoice => locationChoice.ChoiceAttributeId!.Value)
                            .ToDictionary(locationChoice => locationChoice.Key, locationChoice => locationChoice
                                .Select(group => group.ChoiceId)
                                .ToHashSet()), ct);
                });
        #endregion

        /// <summary>
        /// Evaluates choice value filters for all choice fields.
        /// Returns true if any field's visible values changed.
        /// </summary>
        public bool ApplyChoiceValueFilters() {
            // Refreshes AllFields the same way as InitializeFieldReferences before filtering, so
            // each filter sees the current fields.
            var customFields = GetAllCustomFields();
            foreach (var customField in customFields) {
                customField.AllFields = customFields;
            }
            // The filter call comes before || in the aggregate, so every choice field is filtered
            // even after an earlier one reported a change.
            return customFields
                .Where(it => it.TypeAttributeModel.Attribute
                    .Datatype is EavDatatype.Choice)
                .Aggregate(false, (changed, customField) =>
                    customField.ApplyChoiceValueFilters(customFields)
                    || changed);
        }
    }
}
