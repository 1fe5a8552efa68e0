/*
 * Holds the values of one attribute on a form or bulk edit and derives its display state from the
 * attribute metadata and permissions: visibility, read-only, required, description, lock text and
 * hyperlink display. OnActivated binds every value's Value and FileData changes into ChangedValue,
 * and values added later are bound through the collection-changed handler until OnDeactivated. All
 * bindings go into the CompositeDisposable passed to OnActivated. For choice attributes, the
 * offered choices can depend on what another field in AllFields has selected, and
 * ApplyChoiceValueFilters clears or deletes selections that are no longer allowed. ValidateAsync
 * runs CustomFieldValidator and returns the ErrorMessage it leaves.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Threading.Tasks;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DynamicData;
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models.Validators;
using LordaLin.Imms.Utilities;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using WorkFormDefinitionEntity = LordaLin.Imms.Data.Entities.WorkFormAttributeDefinition;

namespace LordaLin.Imms.Models;

public sealed partial class CustomField : ReactiveObject
{
    /// <summary>
    /// Limit for UseCustomFieldChoiceWearable: an attribute with four enabled choices exceeds it,
    /// so the property is false.
    /// </summary>
    private const int WearableChoiceCustomFieldMaximumValues = 3;

    /// <summary>
    /// Set by OnActivated; until then HandleValuesChange binds nothing, so values added earlier are
    /// bound only by the initial pass in OnActivated.
    /// </summary>
    private CompositeDisposable disposables;

    public CustomFieldType Type;

    [Reactive]
    private bool bulkDeletePreviousValues;

    [Reactive]
    private object changedValue;

    [Reactive]
    private string errorMessage;

    [Reactive]
    private bool isCreateFieldCaseEnabled;

    [Reactive]
    private bool hasRelatedCase;

    [Reactive]
    private bool lockEnabled;

    [Reactive]
    private bool isVisible = true;

    [Reactive]
    private bool isIssueApplicable = true;

    public CustomFieldTypeAttributeModel TypeAttributeModel { get; init; }

    public CustomFieldValue DefaultValue { get; set; }

    public ObservableCollection<CustomFieldValue> Values { get; set; } = [];

    public ICollection<CustomField> AllFields { get; set; } = ArraySegment<CustomField>.Empty;

    public bool BulkHasDifferentValues { get; init; }
    public bool BulkAllHasDifferentValues { get; init; }

    /// <summary>
    /// True only when every bulk item differed and the user has not opted to delete the previous
    /// values.
    /// </summary>
    public bool BulkHasPreviousValues => BulkAllHasDifferentValues && !BulkDeletePreviousValues;

    public string TimeZoneId { get; set; }

    public bool HasRestrictedValue { get; set; }

    /// <summary>
    /// Indicates whether current customfield have 'Lock' property in attribute description
    /// </summary>
    public bool HasLock { get; set; }

    /// <summary>
    /// Indicates whether current customfield is candidate for lock
    /// </summary>
    /// <remarks>
    /// Every lock datatype is candidate for lock.<br />
    /// If current attribute is downstream lock and another customfield with CanLock = true is upstream lock and makes to current field readonly, then current field has 'CanLock' is set as true
    /// </remarks>
    public bool CanLock { get; set; }

    /// <summary>
    /// Disabled choices are not counted toward the limit.
    /// </summary>
    public bool UseCustomFieldChoiceWearable => TypeAttributeModel.Attribute.ChoiceValues.Count(it => !it.Disabled) <= WearableChoiceCustomFieldMaximumValues;

    /// <summary>
    /// Checks if the custom field has the specified display tag.
    /// </summary>
    /// <param name="tag">The display tag to check for.</param>
    /// <returns>True if the custom field has the specified display tag, false otherwise.</returns>
    public bool HasDisplayTag(string tag) => TypeAttributeModel.Attribute?.Description?.Contains(tag, StringComparison.InvariantCultureIgnoreCase) == true;

    /// <summary>
    /// Gets a value indicating whether this instance is upstream.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is upstream; otherwise, <c>false</c>.
    /// </value>
    public bool IsUpstream => HasDisplayTag("DISPLAY_UPSTREAM_LOTO");

    /// <summary>
    /// Gets a value indicating whether this instance is downstream.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is downstream; otherwise, <c>false</c>.
    /// </value>
    public bool IsDownstream => HasDisplayTag("DISPLAY_DOWNSTREAM_LOTO");

    /// <summary>
    /// Without a lock this is empty; otherwise the quoted Text value is taken from the description,
    /// falling back to the default text.
    /// </summary>
    public string LockText => HasLock ? ExtractLockText(TypeAttributeModel.Attribute?.Description) : string.Empty;

    public FormDisplayType? FormDisplayType { get; set; }

    /// <summary>
    /// The initial values are bound before the handler is subscribed, so the handler only has to
    /// deal with values added later.
    /// </summary>
    public void OnActivated(CompositeDisposable compositeDisposable)
    {
        disposables = compositeDisposable;

        BindCustomFieldValues(Values);

        Values.CollectionChanged += HandleValuesChange;
    }

    /// <summary>
    /// Only stops binding new values; existing bindings last until the owner disposes the
    /// CompositeDisposable.
    /// </summary>
    public void OnDeactivated()
    {
        Values.CollectionChanged -= HandleValuesChange;
    }

    private void HandleValuesChange(object sender, NotifyCollectionChangedEventArgs e)
    {
        // Removals and resets such as Clear carry no NewItems, so nothing is bound for them.
        if (disposables is null || e.NewItems is null)
        {
            return;
        }

        BindCustomFieldValues(e.NewItems.OfType<CustomFieldValue>());
    }

    private void BindCustomFieldValues(IEnumerable<CustomFieldValue> values)
    {
        // WhenAnyValue emits the current pair on subscription, so ChangedValue is updated as soon
        // as a value is bound and again on every later change.
        values.ForAll(value => value
            .WhenAnyValue(cfv => cfv.Value, cfv => cfv.FileData)
            .BindTo(this, cf => cf.ChangedValue)
            .DisposeWith(disposables));
    }

    public List<AttributeChoice> GetSortedChoiceValues() => GetSortedChoiceValues(AllFields);

    public List<AttributeChoice> GetSortedChoiceValues(ICollection<CustomField> customFields)
    {
        // Non-choice attributes offer no choices.
        if (TypeAttributeModel.Attribute.Datatype != EavDatatype.Choice)
        {
            return [];
        }

        List<AttributeChoice> choiceValuesList = TypeAttributeModel.Attribute.ChoiceValues
            .Where(it => !it.Disabled)
            .ToList();

        // The scalar FilterById takes precedence over the navigation's Id.
        long? filterByAttributeId = TypeAttributeModel.Attribute.FilterById ?? TypeAttributeModel.Attribute.FilterBy?.Id;

        // With no filter attribute or no fields to search, all enabled choices are kept.
        if (filterByAttributeId.HasValue && customFields is { Count: > 0 })
        {
            // If the source field is not found, selectedSourceChoices is empty and only unfiltered
            // choices survive.
            CustomField sourceField = customFields.FirstOrDefault(it => it.TypeAttributeModel.Attribute.Id == filterByAttributeId.Value);

            // Only non-deleted values holding an AttributeChoice count as source selections.
            AttributeChoice[] selectedSourceChoices = sourceField?.VisibleValues
                .Select(it => it.Value)
                .OfType<AttributeChoice>()
                .ToArray() ?? [];

            choiceValuesList = choiceValuesList
                .Where(it => IsChoiceAvailable(it, selectedSourceChoices))
                .ToList();
        }

        return SortChoiceValues(choiceValuesList);
    }

    /// <summary>
    /// Returns true if at least one current selection was found disallowed and changed.
    /// </summary>
    public bool ApplyChoiceValueFilters(ICollection<CustomField> customFields)
    {
        if (TypeAttributeModel.Attribute.Datatype != EavDatatype.Choice)
        {
            return false;
        }

        List<AttributeChoice> allowedChoices = GetSortedChoiceValues(customFields);

        List<CustomFieldValue> removedDraftValues = new();
        bool changed = false;

        foreach (CustomFieldValue customFieldValue in VisibleValues.ToArray())
        {
            if (customFieldValue.Value is not AttributeChoice selectedChoice)
            {
                continue;
            }

            if (IsAllowedChoice(selectedChoice, allowedChoices))
            {
                continue;
            }

            changed = true;

            // Keeps at least one visible entry. VisibleValues is recomputed on each access, so
            // values flagged deleted already drop out of it, while queued drafts stay in Values
            // and are subtracted by hand. Example: a multi-instance field with three new
            // disallowed values gives 3-0 and 3-1, so the first two are queued, then 3-2=1, so the
            // third is cleared in place.
            if (!TypeAttributeModel.Attribute.MultiInstance || VisibleValues.Count - removedDraftValues.Count <= 1)
            {
                // The emptied value stays visible as the field's placeholder entry.
                customFieldValue.Value = null;
                customFieldValue.IsDeleted = false;
            }
            else if (customFieldValue.IsNew)
            {
                // Unsaved values are removed outright instead of being flagged.
                removedDraftValues.Add(customFieldValue);
            }
            else
            {
                customFieldValue.IsDeleted = true;
            }
        }

        // Removal waits until after the loop so the count arithmetic above still sees the queued
        // drafts.
        Values.RemoveMany(removedDraftValues);

        return changed;
    }

    /// <summary>
    /// The call comes before `|| changed` so every choice field is filtered; the reverse order
    /// would short-circuit after the first change. This is a single pass, so a field is filtered
    /// against the selections other fields held when it was reached.
    /// </summary>
    public bool ApplyChoiceValueFilters() => AllFields
        .Where(it => it.TypeAttributeModel.Attribute.Datatype == EavDatatype.Choice)
        .Aggregate(false, (changed, customField) => customField.ApplyChoiceValueFilters(AllFields) || changed);

    private static bool IsAllowedChoice(AttributeChoice selectedChoice, ICollection<AttributeChoice> allowedChoices) => allowedChoices.Any(it => MatchesChoice(it, selectedChoice));

    /// <summary>
    /// A choice with no filters is always offered. A filtered choice needs at least one source
    /// selection that matches one of its filters.
    /// </summary>
    private static bool IsChoiceAvailable(AttributeChoice choice, ICollection<AttributeChoice> selectedSourceChoices)
    {
        AttributeChoiceFilter[] filters = choice.FilterBy?
            .Where(it => it.FilterBy is not null)
            .ToArray() ?? [];

        if (filters.Length == 0)
        {
            return true;
        }

        if (selectedSourceChoices.Count == 0)
        {
            return false;
        }

        return filters.Any(filter => selectedSourceChoices.Any(selectedChoice => MatchesChoice(filter.FilterBy, selectedChoice)));
    }

    /// <summary>
    /// A null side never matches. Otherwise equal Ids match, and failing that the Value strings are
    /// compared with the current culture.
    /// </summary>
    private static bool MatchesChoice(AttributeChoice left, AttributeChoice right)
    {
        if (left is null || right is null)
        {
            return false;
        }

        if (left.Id == right.Id)
        {
            return true;
        }

        return string.Equals(left.Value, right.Value, StringComparison.CurrentCulture);
    }

    private List<AttributeChoice> SortChoiceValues(List<AttributeChoice> choiceValuesList)
    {
        // Magnitude order applies only when the attribute is ordinal and every choice has a
        // magnitude; a single missing magnitude switches the whole list to culture-aware ordering
        // by Value.
        if (TypeAttributeModel.Attribute.OrdinalChoice && choiceValuesList.All(it => it.Magnitude.HasValue))
        {
            // Order attribute by magnitude first
            return choiceValuesList.OrderBy(it => it.Magnitude).ToList();
        }

        return choiceValuesList.OrderBy(attributeChoice => attributeChoice.Value, StringComparer.CurrentCulture).ToList();
    }

    /// <summary>
    /// Non-file attributes allow no uploads. Example: a multi-instance file field with a maximum of
    /// 5, 3 visible values and 2 new ones gives Min(5-3, 10-2) = 2. A missing maximum means
    /// int.MaxValue, and a single-instance field allows 1 minus its visible count.
    /// </summary>
    public int GetMaxAllowedNewFiles() => !TypeAttributeModel.Attribute.IsFile
        ? 0
        : Math.Min(
            (TypeAttributeModel.Attribute.MultiInstance
                 ? TypeAttributeModel.InstanceCountMax.GetValueOrDefault(int.MaxValue)
                 : 1) - VisibleValues.Count, 10 - NewValues.Count);

    public bool IsRestricted => !TypeAttributeModel.CanUpdate || !TypeAttributeModel.CanView;

    public bool IsUpdateForbidden => !TypeAttributeModel.CanUpdate;

    public bool IsViewingForbidden => !TypeAttributeModel.CanView;

    /// <summary>
    /// Gets if custom field contains empty but required value
    /// </summary>
    public bool IsEmptyRequired => IsRequired && TypeAttributeModel.DefaultValue is null && VisibleValues.Any(v => !v.HasValue());

    /// <summary>
    /// Gets if custom field is restricted and contains empty but required value
    /// </summary>
    public bool IsRestrictedEmptyRequired => IsRestricted && IsEmptyRequired && !HasRestrictedValue;
    /// <summary>
    /// Gets if custom field has only read only values
    /// </summary>
    public bool IsReadOnly => TypeAttributeModel.DefaultBehavior == FieldBehavior.ReadOnly || IsUpdateForbidden;

    /// <summary>
    /// Gets if custom field should be hidden
    /// </summary>
    public bool IsHidden => TypeAttributeModel.DefaultBehavior == FieldBehavior.Hidden;

    /// <summary>
    /// Gets if custom field is required
    /// </summary>
    public bool IsRequired => TypeAttributeModel.DefaultBehavior == FieldBehavior.Required;

    /// <summary>
    /// True for string attributes of a work-form definition entity that have a FieldPath.
    /// </summary>
    public bool IsWellKnown => TypeAttributeModel.Attribute is WorkFormDefinitionEntity
    {
        Datatype: EavDatatype.String,
        FieldPath: not null
    };

    /// <summary>
    /// Non-deleted values are ordered by file LastModified. Null dates sort first, and because
    /// OrderBy is stable, values without files keep their collection order.
    /// </summary>
    public ICollection<CustomFieldValue> VisibleValues => this.Values.Where(it => !it.IsDeleted).OrderBy(it => it.FileData?.LastModified).ToArray();

    public ICollection<CustomFieldValue> NewValues => Values.Where(it => it.IsNew).ToArray();

    public ICollection<CustomFieldValue> NotDeletedValues => Values.Where(it => it.HasNotDeletedValue()).ToArray();

    public string AttributeName => TypeAttributeModel.Attribute?.Name ?? string.Empty;

    /// <summary>
    /// Required fields get " *" appended.
    /// </summary>
    public string Name => AttributeName + (IsRequired ? " *" : string.Empty);

    public string Description => GetDescription();

    /// <summary>
    /// In bulk edit, differing values block updates unless they are being deleted, or unless a
    /// multi-instance field allows more than one instance. A missing maximum means no limit, so
    /// updates are allowed.
    /// </summary>
    public bool UpdateForbidden => Type == CustomFieldType.Bulk && BulkHasDifferentValues && !BulkDeletePreviousValues
        && (TypeAttributeModel.Attribute.MultiInstance
          ? TypeAttributeModel.InstanceCountMax.GetValueOrDefault() == 1
          : true);

    /// <summary>
    /// URL fields show a hyperlink on forms whenever FormDisplayType is set, and for other field
    /// types only when read-only.
    /// </summary>
    public bool ShouldDisplayHyperlink => TypeAttributeModel.Attribute.Datatype == EavDatatype.Url && (Type switch
    {
        CustomFieldType.Form => FormDisplayType switch
        {
            null => false,
            _ => true
        },
        _ => IsReadOnly
    });

    /// <summary>
    /// Example: a File attribute named Photos gives: Delete previous "Photos" uploads.
    /// </summary>
    public string GetDeleteValuesLabelText()
    {
        var deleteValueLabelBuilder = new StringBuilder();

        deleteValueLabelBuilder.Append($"Delete previous \"{AttributeName}\" ");
        deleteValueLabelBuilder.Append(TypeAttributeModel.Attribute.Datatype == EavDatatype.File ? "uploads" : "values");

        return deleteValueLabelBuilder.ToString();
    }

    /// <summary>
    /// Each copy gets a fresh Uuid, so it is distinct from the previous value it came from.
    /// </summary>
    public void CopyPreviousValues()
    {
        Values.Clear();

        Values.AddRange(
            PreviousValues.Select(
                it => new CustomFieldValue
                {
                    Attribute = it.Attribute,
                    Uuid = Guid.NewGuid().ToString(),
                    Value = it.Value
                }
            )
        );
    }

    public ICollection<CustomFieldValue> AllBulkValuesForValidation { get; set; } = ArraySegment<CustomFieldValue>.Empty;
    public ICollection<CustomFieldValue> PreviousValues { get; set; } = ArraySegment<CustomFieldValue>.Empty;

    /// <summary>
    /// Returns ErrorMessage as it stands once the validator has run.
    /// </summary>
    public async Task<string> ValidateAsync(DbContext dc, bool checkRequired = true, CancellationToken ct = default)
    {
        await new CustomFieldValidator(dc, checkRequired).ValidateAsync(this, ct);
        return ErrorMessage;
    }

    /// <summary>
    /// For a required field, true only if some other non-deleted value holds a value, so the given
    /// value is not the only one meeting the requirement.
    /// </summary>
    public bool HasValidValue(CustomFieldValue customFieldValue) => !IsRequired || Values.Any(it => it.Uuid != customFieldValue.Uuid && !it.IsDeleted && it.HasValue());

    public IList<FileMetaData> Placeholders { get; set; } = [];

    /// <summary>
    /// Resets custom field and each value error states and messages
    /// </summary>
    public void ResetCustomFieldValuesErrorMessage()
    {
        Values.ForAll(it => it.ErrorMessage = null);
        ErrorMessage = null;
    }
    
    private string GetDescription()
    {
        // A line is kept only if it starts with none of the description tokens.
        bool Check(string line) => AppConstants.CustomFieldDescriptionTokens.All(it => !line.StartsWith(it));

        if (TypeAttributeModel.Attribute?.Description is null)
        {
            // A missing description yields null, not an empty string.
            return null;
        }

        // Form fields keep line breaks; other field types join the kept lines with spaces.
        string joinChar = Type == CustomFieldType.Form ? Environment.NewLine : " ";
        // Line endings are normalised first so splitting on Environment.NewLine works for any
        // input.
        string[] lines = TypeAttributeModel.Attribute.Description.ReplaceLineEndings().Split(Environment.NewLine);

        return string.Join(joinChar, lines.Where(Check));
    }

    /// <summary>
    /// Example: a description containing Text="Isolate pump" yields Isolate pump. An empty
    /// description, a missing marker, a missing closing quote or empty quotes (endIndex 0) all give
    /// AppResources.MakeSafe.
    /// </summary>
    private static string ExtractLockText(string description)
    {
        if (string.IsNullOrEmpty(description))
        {
            return AppResources.MakeSafe;
        }

        var span = description.AsSpan();
        int startIndex = span.IndexOf("Text=\"".AsSpan(), StringComparison.OrdinalIgnoreCase);

        if (startIndex < 0)
        {
            return AppResources.MakeSafe;
        }

        var remaining = span[(startIndex + "Text=\"".Length)..];
        int endIndex = remaining.IndexOf('"');

        return endIndex > 0 ? remaining[..endIndex].ToString() : AppResources.MakeSafe;
    }
}
