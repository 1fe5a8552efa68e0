/*
 * Builds the native form model for an entity's task. It loads the task, the entity's type
 * attributes and its stored form values: the current values, values copied from the last completed
 * task, or no values when the form is cleared. It can also load values from the most recent
 * completed task and show them as previous values, along with preload data keyed by field path.
 * For each attribute it builds a custom field and fills it from stored values, preload data or the
 * attribute's default. The fields are then grouped, and the groups are split into pages from the
 * form revision, or put on one page if there is no usable revision. The caller sets the init
 * properties before calling Execute.
 */
using System.Diagnostics;
using DynamicData;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Models.Validators;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Actions;

public sealed class GetEntityNativeFormModelAction<TEntity>(IHasUserSession hasUserSession) : IDataAction<EntityNativeFormModel>
    where TEntity : INativeFormEntity
{
    private const string TypeName = "GetEntityNativeFormModelAction";

    private readonly ILogger logger = Logging.GetLogger<GetEntityNativeFormModelAction<TEntity>>();
    /// <summary>
    /// Fails at construction on a null session, because Execute later reads the last used effective
    /// time from it.
    /// </summary>
    private readonly IHasUserSession hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));

    public async Task<EntityNativeFormModel?> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc, nameof(dc));

        var start = Stopwatch.GetTimestamp();
        logger.LogInformation("Executing {TypeName} ...", TypeName);

        // When the task cannot be found, the method logs a warning and returns null before
        // anything else is loaded.
        var task = await Entity.GetTaskAsync(dc, ct);

        if (task == null)
        {
            logger.LogWarning("Task with Id: {EntityId} is not available", Entity.EntityId);
            return null;
        }

        var previousEntityTypeAttributes = await Entity.GetTypeAttributesAsync(dc, ct);
        // IsCleared is checked first, so a cleared form uses no stored values even when IsCopied
        // is also set.
        var previousFormFieldValues = IsCleared
            ? ArraySegment<IEavValue>.Empty
            : IsCopied
                ? await Entity.GetFormFieldValuesFromLastCompletedTaskAsync(dc, ct)
                : await Entity.GetFormFieldValuesAsync(dc, ct);

        // Values from the previous task are only loaded when the form is editable and
        // IncludePreviousTask is set, so read-only forms never show previous values.
        var btFormFieldValues = IncludePreviousTask && IsEditable
            ? await Entity.GetFormFieldValuesFromMostRecentCompletedTaskAsync(dc, ct)
            : ArraySegment<IEavValue>.Empty;
        // In other cases the dictionary is empty, so every preload lookup below misses and string
        // field-path attributes fall back to stored or default values.
        var preLoadData = task.Status == TaskStatus.Open || IsCopied || IsCleared || ForcePreload
            ? await Entity.GetPreloadDataAsync(dc, null, ct)
            : new Dictionary<string, object?>();

        var entityDetailsModel = await Entity.GetEntityDetailsAsync(dc, ct);

        // The previous task's attributes are only fetched when previous values exist, because they
        // are needed only to resolve those values.
        List<WorkFormAttribute> previousTypeAttributes = btFormFieldValues.Any()
            ? await Entity.GetMostRecentCompletedTaskTypeAttributesAsync(dc, ct)
            : [];
        // String attributes that have a field path are filled from preload data. Their
        // previous-task values are dropped below so they are not offered as previous values.
        var previousWellKnownTypeAttributeIds = previousTypeAttributes
            .Where(it => it.Attribute is { FieldPath: not null, Datatype: EavDatatype.String })
            .Select(it => it.AttributeId)
            .ToHashSet();

        if (previousWellKnownTypeAttributeIds.Any())
        {
            // This filter also drops values that have no AttributeId. When the set is empty
            // nothing is filtered here, and the loop below skips those values instead.
            var copy = btFormFieldValues.Where(it => it.AttributeId.HasValue &&
                             !previousWellKnownTypeAttributeIds.Contains(it.AttributeId.Value))
                         .ToList();

            btFormFieldValues = copy;
        }

        // map of attribute IDs to form field values
        var attributeIdFormFieldValuesMap = previousFormFieldValues
            .Where(it => it.AttributeId.HasValue)
            .ToLookup(it => it.AttributeId!.Value);

        // create and populate map of previous type attributes
        var previousTypeAttributesById = new Dictionary<long, WorkFormAttribute>();
        foreach (var atr in previousTypeAttributes)
        {
            // TryAdd keeps the first attribute seen for each Id, so a duplicate Id does not throw.
            previousTypeAttributesById.TryAdd(atr.Attribute.Id, atr);
        }

        // attribute name-datatype tuple to form field value map
        var previousFormFieldValuesByAttribute = new Dictionary<(string Name, EavDatatype? Datatype), List<IEavValue>>();
        // Previous values are keyed by attribute name and datatype rather than by Id, so a current
        // attribute matches a previous-task attribute that has the same name and type.
        foreach (var formFieldValue in btFormFieldValues)
        {
            if (formFieldValue.AttributeId is null) continue;

            // Values whose attribute is not among the previous task's attributes cannot be keyed
            // by name and are ignored.
            if (!previousTypeAttributesById.TryGetValue(formFieldValue.AttributeId.Value, out var atr)) continue;

            var key = (atr.Attribute.Name, atr.Attribute.Datatype);

            if (!previousFormFieldValuesByAttribute.TryGetValue(key, out var formFieldValues))
            {
                formFieldValues = [];
                previousFormFieldValuesByAttribute[key] = formFieldValues;
            }

            formFieldValues.Add(formFieldValue);
        }

        var customFields = new List<CustomField>();
        foreach (var attribute in previousEntityTypeAttributes.Where(it => it.Attribute.HasFullRecordData()))
        {
            var modelAttribute = attribute.ToCustomFieldTypeAttributeModel(attribute.Section, IsEditable);
            // A lookup returns an empty sequence for a missing key, so attributes with no stored
            // value get an empty list rather than an exception.
            var customFieldValues = attributeIdFormFieldValuesMap[attribute.Attribute.Id]
                .CustomFieldValues(attribute.Attribute, FileManager, false);

            if (!customFieldValues.Any() || IsCopied || IsCleared)
            {
                if (modelAttribute.Attribute is WorkFormAttributeDefinition { FieldPath: not null, Datatype: EavDatatype.String } fieldAttribute)
                {
                    // When copying or clearing, any loaded value of a string field-path attribute
                    // is discarded so that the preload value replaces it.
                    if (IsCopied || IsCleared)
                    {
                        customFieldValues.Clear();
                    }

                    // The preloaded value becomes both Value and OldValue and is marked as a
                    // default with a fresh Uuid.
                    if (preLoadData.TryGetValue(fieldAttribute.FieldPath, out var val))
                    {
                        customFieldValues.Add(new CustomFieldValue()
                        {
                            Attribute = attribute.Attribute,
                            Uuid = Guid.NewGuid().ToString(),
                            IsDefault = true,
                            Value = val,
                            OldValue = val
                        });
                    }
                }
            }

            // A default value is added when the list is still empty, except for file attributes
            // that have no default value. Those stay empty.
            if (!customFieldValues.Any() && (!modelAttribute.Attribute.IsFile || modelAttribute.DefaultValue != null))
            {
                customFieldValues.Add(modelAttribute.ToDefaultCustomFieldValue());
            }

            var previousCustomFieldValues = GetPreviousCustomFieldValues(
                attribute.Attribute, previousFormFieldValuesByAttribute, previousTypeAttributesById);

            customFields.Add(new CustomField()
            {
                TypeAttributeModel = modelAttribute,
                Values = [.. customFieldValues],
                PreviousValues = previousCustomFieldValues,
                TimeZoneId = entityDetailsModel.TimeZoneId,
                Type = CustomFieldType.Form
            });
        }

        // Build group-to-field mapping first (needed for visibility evaluation of pages)
        var groupTypeMap = customFields.BuildGroupMapping(false);

        // Order groups: named groups (sorted by Order, Name), then ungrouped (Order)
        var named = groupTypeMap.Keys
            .Where(it => it.Name != null)
            .OrderBy(it => it.Order)
            .ThenBy(it => it.Name);

        var ungrouped = groupTypeMap.Keys
            .Where(it => it.Name == null)
            .OrderBy(it => it.Order);

        // For example, named groups (Order 1, "B"), (1, "A") and (0, "C") come out as C, A, B,
        // followed by the ungrouped groups in Order.
        var groups = named.Concat(ungrouped).ToList();

        // load revision
        var revision = await Entity.GetFormRevisionAsync(dc, ct) as WorkFormNativeRevision;
        IList<IList<CustomFieldGroup>> pageGroupMap;
        if (revision is not null)
        {
            var device = await Entity.GetDeviceAsync(dc, ct);
            // The device type may be null when no device is found.
            pageGroupMap = groups.BuildPageGroups(revision, device?.Type);
            if (pageGroupMap.Count == 0)
            {
                logger.LogWarning("Native form revision contains no sections; using single-page fallback (EntityId={EntityId}).", Entity?.EntityId);
                pageGroupMap = [groups];
            }
        }
        else
        {
            logger.LogWarning("Native form revision is null; using single-page fallback (EntityId={EntityId}).", Entity?.EntityId);
            pageGroupMap = [groups];
        }

        // set group visibility
        groups.Except(from it in pageGroupMap from x in it select x)
              .ForAll(it =>
                  {
                      // Groups that were not placed on any page are hidden, and then their fields'
                      // visibility is recalculated using the group map.
                      it.UpdateVisibility(false);
                      it.UpdateCustomFieldsVisibility(groupTypeMap);
                  });


        // A cleared or copied form starts with autosave already initialized and enabled, so the
        // reset state is saved.
        var model = new EntityNativeFormModel
        {
            Entity = Entity,
            TransitionDetails = TransitionDetails,
            GroupTypeMap = groupTypeMap,
            PageGroupMap = pageGroupMap,
            PageNumber = await Entity.GetFormPageAsync(dc, ct),
            EffectiveTime = hasUserSession.GetLastUsedEffectiveTime(),
            FileManager = FileManager,
            AutoSaveInitialized = IsCleared || IsCopied,
            ShouldAutoSave = IsCleared || IsCopied,
            IncludePreviousTask = IncludePreviousTask
        };

        var parentEntity = await Entity.GetPreviousEntityAsync(dc, ct);
        var parentEntityName = parentEntity is not null
            ? await parentEntity.GetParentEntityNameAsync(dc, ct)
            : null;
        // The parent name is shown with the Item resource label in front of it. A blank or missing
        // name shows nothing.
        var parentEntityNameToDisplay = !string.IsNullOrWhiteSpace(parentEntityName)
            ? $"{AppResources.Item}: {parentEntityName}"
            :  null;

        // Cleared without copy gives no description. Copied with a parent uses the parent's
        // comments. Otherwise the entity's own comments are used, and a null result falls back to
        // the transition description.
        var transitionDescription = IsCleared && !IsCopied
            ? null
            : (IsCopied && parentEntity is not null
                ? await parentEntity.GetFormCommentsAsync(dc, ct)
                : await Entity.GetFormCommentsAsync(dc, ct))
                  ?? TransitionDetails?.Description;

        await model.SetupModelAsync(dc, IsEditable, CanExecuteAction, IsBulk, transitionDescription, parentEntityNameToDisplay, ct);

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(start));
        return model;
    }

    /// <summary>
    /// Finds the previous-task values for an attribute by its name and datatype, then converts and
    /// de-duplicates them.
    /// </summary>
    private List<CustomFieldValue> GetPreviousCustomFieldValues(
        WorkFormAttributeDefinition attribute,
        IReadOnlyDictionary<(string Name, EavDatatype? Datatype), List<IEavValue>> previousFormFieldValuesByAttribute,
        IReadOnlyDictionary<long, WorkFormAttribute> previousTypeAttributesById)
    {
        var values = previousFormFieldValuesByAttribute.TryGetValue((attribute.Name, attribute.Datatype), out var previousFormFieldValues)
            ? previousFormFieldValues
                .PreviousCustomFieldValues(attribute, previousTypeAttributesById)
                .ToList()
            : [];

        var count = values.Count;
        values = RemoveDuplicateValues(values);
        if (values.Count != count)
        {
            Logging.GetLogger(GetType()).LogInformation("Removed {Count} duplicates from {DataType} field values",
                count - values.Count, attribute.Datatype);
        }

        // A single-instance attribute only shows a previous value when exactly one distinct value
        // remains. For example, two distinct values give an empty list.
        return attribute.MultiInstance || values.Count <= 1
            ? values
            : [];
    }

    private static List<CustomFieldValue> RemoveDuplicateValues(List<CustomFieldValue> customFieldValues)
    {
        // An item is marked as a duplicate when an equal item, by the validator's comparer,
        // appears later in the list. For example, in [a, b, a2] with a equal to a2, only a is
        // marked. The check compares every pair, so its cost grows with the square of the list
        // length.
        var duplicates = customFieldValues
            .Where((x, i) => customFieldValues
                .Skip(i + 1)
                .Any(y => CustomFieldValidator.CustomFieldValueEqualityComparer.Instance.Equals(x, y)))
            .ToArray();

        // The list passed in is changed in place, and the same list is returned.
        customFieldValues.RemoveMany(duplicates);
        return customFieldValues;
    }

    /// <summary>
    /// Must be set before Execute, which uses it throughout without a null check.
    /// </summary>
    public TEntity Entity { get; init; }
    public TransitionDetailsModel? TransitionDetails { get; init; }
    public IFileManager FileManager { get; init; }
    public bool IsEditable { get; init; }
    public bool CanExecuteAction { get; init; }
    /// <summary>
    /// Clearing resets the stored values, enables preload and suppresses the description unless
    /// IsCopied is also set.
    /// </summary>
    public bool IsCleared { get; init; }
    public bool IsCopied { get; init; }
    public bool ForcePreload { get; init; }
    public bool IsBulk { get; init; }
    public bool IncludePreviousTask { get; init; }
}
