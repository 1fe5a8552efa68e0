/*
 * Builds the torque-management details for one device task. It loads the task's device, then uses
 * the task template and the device type to decide whether to return nothing, a bare enabled model,
 * or full display rows. The rows come from the attributes on the device type, added in this order:
 * conductor, set number, bar position (hidden for breaker landings), task name, expected torque
 * and recorded torque. Expected-torque fields are grouped by a prefix parsed from their names and
 * filtered to the conductor type. When exactly one prefix has both a value and a units field, that
 * pair becomes the entry target; its state behaviors decide editability, and its unit choices are
 * optionally loaded.
 */
namespace LordaLin.Imms.Actions;

public sealed class GetTorqueManagementTaskDetailsAction(
    DeviceTask task,
    IFileManager fileManager,
    IHasUserSession hasUserSession)
    : IDataAction<TorqueManagementTaskDetailsModel>
{
    /// <summary>
    /// When true, and the entry target's units attribute is a choice field, Execute queries that
    /// attribute's enabled choices; otherwise the unit choice list is empty.
    /// </summary>
    public bool IncludeUnitChoices { get; init; }

    /// <summary>
    /// Returns null when the device or its type is missing and torque is disabled for the template.
    /// It also returns null when the type neither uses the termination UI nor has torque enabled. A
    /// missing device with torque enabled gives a model carrying only the enabled flag.
    /// </summary>
    public async Task<TorqueManagementTaskDetailsModel> Execute(Data.DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        // An unmatched task.DeviceId yields null here, which the type check below turns into one
        // of the early returns.
        var device = await dc.Set<Device>()
            .GetCustomFieldValues()
            .Include(it => it.Type)
            .Include(it => it.State)
            .FirstOrDefaultAsync(it => it.Id == task.DeviceId, ct);
        // Computed before the device check because it alone decides the result when the device or
        // its type is missing.
        bool torqueEnabled = hasUserSession.IsBteTorqueEnabled(task.TaskTemplate?.Description);
        if (device?.Type == null)
        {
            return torqueEnabled
                ? new TorqueManagementTaskDetailsModel { IsBteTorqueEnabled = true }
                : null;
        }

        bool usesTerminationUi = TorqueManagementConfiguration.UsesTerminationUi(device.Type.Description);
        if (!usesTerminationUi && !torqueEnabled)
            return null;

        // The association rows are kept, not just their attributes, because their Ids are later
        // needed to look up state behaviors for the expected-torque pair.
        var pairTypeAttributes = await dc.Set<DeviceTypeAttribute>()
            .Where(it => it.DeviceTypeId == device.TypeId)
            .Include(it => it.Attribute)
            .ToListAsync(ct);
        // Null attributes are dropped, and the case-insensitive name sort fixes which attribute
        // each FirstOrDefault lookup below picks when several names satisfy the same matcher.
        var attributes = pairTypeAttributes
            .Select(it => it.Attribute)
            .Where(it => it != null)
            .OrderBy(it => it.Name, StringComparer.OrdinalIgnoreCase)
            .ToList();
        var rows = new List<TorqueManagementTaskDetailsRow>();

        // Looked up once and reused to choose the landing field and to filter expected-torque
        // prefixes; null when no conductor field exists, in which case no row is added.
        string conductorType = FindMatchingAttributeValue(
            attributes,
            device,
            TorqueManagementConfiguration.IsConductorTypeField);
        AddValueRow(rows, conductorType, AppResources.Conductor);

        AddValueRow(
            rows,
            attributes,
            device,
            TorqueManagementConfiguration.IsSetNumberField,
            AppResources.SetNumber);
        // The bar position is still read and returned in the model when the landing is a breaker;
        // only its row is left out.
        bool isBreakerLanded = IsBreakerLanded(attributes, device, conductorType);
        string barPosition = FindMatchingAttributeValue(
            attributes,
            device,
            TorqueManagementConfiguration.IsBarPositionField);
        if (!isBreakerLanded)
            AddValueRow(rows, barPosition, AppResources.Position);

        AddTaskRows(rows);
        var (expectedTorqueUnit, expectedTorqueEntries, expectedTorqueEntryPrefix, expectedValueAttribute, expectedUnitsAttribute) =
            AddExpectedTorqueRows(rows, attributes, device, conductorType);
        AddRecordedTorqueRow(rows, attributes, device, expectedTorqueUnit);

        IReadOnlyList<string> expectedTorqueUnitChoices = IncludeUnitChoices && expectedUnitsAttribute?.Datatype == EavDatatype.Choice
            ? await LoadUnitChoicesAsync(dc, expectedUnitsAttribute.Id, ct)
            : Array.Empty<string>();

        // The && skips the behavior query when there is no entry target. FindEntryTarget sets both
        // attributes or neither, so expectedUnitsAttribute is non-null here. The filter normally
        // leaves the two associations that the editability check requires.
        bool isExpectedTorqueEditable = expectedValueAttribute != null && await IsExpectedTorqueEditableAsync(
            dc,
            device,
            pairTypeAttributes
                .Where(it => it.AttributeId == expectedValueAttribute.Id
                    || it.AttributeId == expectedUnitsAttribute.Id)
                .ToList(),
            ct);

        return new TorqueManagementTaskDetailsModel
        {
            Rows = rows,
            ExpectedTorqueEntries = expectedTorqueEntries,
            ExpectedTorqueEntryPrefix = expectedTorqueEntryPrefix,
            ExpectedTorqueUnitChoices = expectedTorqueUnitChoices,
            IsExpectedTorqueEditable = isExpectedTorqueEditable,
            IsBreakerLanded = isBreakerLanded,
            BarPosition = barPosition,
            IsBteTorqueEnabled = torqueEnabled,
            UsesTerminationUi = usesTerminationUi
        };
    }

    private void AddValueRow(
        List<TorqueManagementTaskDetailsRow> rows,
        IEnumerable<DeviceAttribute> attributes,
        Device device,
        Func<string, bool> fieldMatcher,
        string label)
    {
        string value = FindMatchingAttributeValue(attributes, device, fieldMatcher);
        AddValueRow(rows, value, label);
    }

    /// <summary>
    /// A null value means no attribute name matched. A matched field with no value comes back from
    /// GetValue as string.Empty, so it still adds a row with an empty value.
    /// </summary>
    private static void AddValueRow(List<TorqueManagementTaskDetailsRow> rows, string value, string label)
    {
        if (value == null)
            return;

        rows.Add(new TorqueManagementTaskDetailsRow(label, value));
    }

    /// <summary>
    /// Takes the first matching attribute in the given order and returns null only when none
    /// matches.
    /// </summary>
    private string FindMatchingAttributeValue(
        IEnumerable<DeviceAttribute> attributes,
        Device device,
        Func<string, bool> fieldMatcher)
    {
        var attribute = attributes.FirstOrDefault(it => fieldMatcher(it.Name));
        return attribute == null ? null : GetValue(device, attribute);
    }

    private void AddTaskRows(List<TorqueManagementTaskDetailsRow> rows)
    {
        // The task name falls back to task.GetName() when there is no template or the template has
        // no name.
        rows.Add(new TorqueManagementTaskDetailsRow(
            AppResources.Task,
            task.TaskTemplate?.Name ?? task.GetName(),
            false,
            false,
            true));
    }

    private bool IsBreakerLanded(
        IEnumerable<DeviceAttribute> attributes,
        Device device,
        string conductorType)
    {
        string landingType = FindMatchingAttributeValue(
            attributes,
            device,
            GetLandingFieldMatcher(conductorType));
        // Trimming first means a value such as " breaker panel" counts as landed, while "Bus" or a
        // missing landing field does not.
        return landingType != null
            && landingType.Trim().StartsWith("Breaker", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// "Ground" and "Neutral", compared trimmed and case-insensitively, get their own landing
    /// fields. Any other value, including null or "Phase A", uses the phase landing field.
    /// </summary>
    private static Func<string, bool> GetLandingFieldMatcher(string conductorType)
    {
        string normalized = conductorType?.Trim();
        if (string.Equals(normalized, "Ground", StringComparison.OrdinalIgnoreCase))
            return TorqueManagementConfiguration.IsGroundLandingTypeField;

        if (string.Equals(normalized, "Neutral", StringComparison.OrdinalIgnoreCase))
            return TorqueManagementConfiguration.IsNeutralLandingTypeField;

        return TorqueManagementConfiguration.IsPhaseLandingTypeField;
    }

    private (
        string expectedTorqueUnit,
        IReadOnlyList<ExpectedTorqueEntry> entries,
        string entryPrefix,
        DeviceAttribute entryValueAttribute,
        DeviceAttribute entryUnitsAttribute) AddExpectedTorqueRows(
            List<TorqueManagementTaskDetailsRow> rows,
            IReadOnlyCollection<DeviceAttribute> attributes,
            Device device,
            string conductorType)
    {
        // Prefixes that differ only in case collapse into one key. Among the attributes sharing a
        // key, the one whose name sorts first ordinally wins.
        var expectedValuesByPrefix = attributes
            .Where(it => TorqueManagementConfiguration.TryGetExpectedTorqueValuePrefix(it.Name, out _))
            .Select(it => new ExpectedTorqueAttribute(it, GetPrefix(
                it.Name,
                TorqueManagementConfiguration.TryGetExpectedTorqueValuePrefix)))
            .GroupBy(it => it.Prefix, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(
                group => group.Key,
                group => group.OrderBy(it => it.Attribute.Name, StringComparer.Ordinal).First(),
                StringComparer.OrdinalIgnoreCase);

        var expectedUnitsByPrefix = attributes
            .Where(it => TorqueManagementConfiguration.TryGetExpectedTorqueValueUnitsPrefix(it.Name, out _))
            .Select(it => new ExpectedTorqueAttribute(it, GetPrefix(
                it.Name,
                TorqueManagementConfiguration.TryGetExpectedTorqueValueUnitsPrefix)))
            .GroupBy(it => it.Prefix, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(
                group => group.Key,
                group => group.OrderBy(it => it.Attribute.Name, StringComparer.Ordinal).First(),
                StringComparer.OrdinalIgnoreCase);

        // With no expected-torque fields at all, no row is added. This differs from the case below
        // where fields exist but none is identified.
        if (expectedValuesByPrefix.Count == 0 && expectedUnitsByPrefix.Count == 0)
            return (string.Empty, Array.Empty<ExpectedTorqueEntry>(), null, null, null);

        // Prefixes from both maps are unioned, so a prefix with only a value field or only a units
        // field is still listed, and later shown as not identified.
        var prefixesForConductor = FilterExpectedTorquePrefixes(
                expectedValuesByPrefix.Keys.Union(expectedUnitsByPrefix.Keys, StringComparer.OrdinalIgnoreCase).ToList(),
                conductorType)
            .OrderBy(it => it, StringComparer.OrdinalIgnoreCase)
            .ToList();
        var entryTarget = FindEntryTarget(prefixesForConductor, expectedValuesByPrefix, expectedUnitsByPrefix);
        var entryPrefix = entryTarget.Prefix;
        var entryValueAttribute = entryTarget.ValueAttribute;
        var entryUnitsAttribute = entryTarget.UnitsAttribute;

        string expectedTorqueUnit = string.Empty;
        var valueParts = new List<string>();
        var entries = new List<ExpectedTorqueEntry>();
        int identifiedCount = 0;
        // Each prefix adds one display part. For example, prefix A with value "10" and unit "Nm"
        // plus prefix B lacking units gives "10 Nm, " followed by the not-identified text.
        foreach (var prefix in prefixesForConductor)
        {
            if (!expectedValuesByPrefix.TryGetValue(prefix, out var valueAttribute)
                || !expectedUnitsByPrefix.TryGetValue(prefix, out var unitsAttribute))
            {
                valueParts.Add(AppResources.NotIdentified);
                continue;
            }

            string value = GetValue(device, valueAttribute.Attribute);
            string unit = GetValue(device, unitsAttribute.Attribute);
            if (string.IsNullOrWhiteSpace(value) || string.IsNullOrWhiteSpace(unit))
            {
                valueParts.Add(AppResources.NotIdentified);
                continue;
            }

            entries.Add(new ExpectedTorqueEntry(prefix, value, unit));
            valueParts.Add($"{value} {unit}");
            identifiedCount++;

            // Only the first identified unit is kept; the recorded row uses it as its suffix.
            if (string.IsNullOrWhiteSpace(expectedTorqueUnit))
                expectedTorqueUnit = unit;
        }

        if (identifiedCount == 0)
        {
            rows.Add(new TorqueManagementTaskDetailsRow(
                AppResources.ExpectedValue,
                AppResources.NotIdentified,
                IsExpectedValue: true));
            // The entry target is still returned, so a value can be entered even though nothing is
            // identified yet.
            return (string.Empty, Array.Empty<ExpectedTorqueEntry>(), entryPrefix, entryValueAttribute, entryUnitsAttribute);
        }

        rows.Add(new TorqueManagementTaskDetailsRow(
            AppResources.ExpectedValue,
            string.Join(", ", valueParts),
            IsExpectedValue: true));
        return (expectedTorqueUnit, entries, entryPrefix, entryValueAttribute, entryUnitsAttribute);
    }

    /// <summary>
    /// Only when exactly one prefix has both fields is there a target. For example, two complete
    /// prefixes, or none, give all-null results and so no editable entry.
    /// </summary>
    private static (string Prefix, DeviceAttribute ValueAttribute, DeviceAttribute UnitsAttribute) FindEntryTarget(
        IReadOnlyList<string> prefixes,
        IReadOnlyDictionary<string, ExpectedTorqueAttribute> expectedValuesByPrefix,
        IReadOnlyDictionary<string, ExpectedTorqueAttribute> expectedUnitsByPrefix)
    {
        var complete = prefixes
            .Where(it => expectedValuesByPrefix.ContainsKey(it) && expectedUnitsByPrefix.ContainsKey(it))
            .ToList();
        if (complete.Count != 1)
            return (null, null, null);

        string prefix = complete[0];
        return (prefix, expectedValuesByPrefix[prefix].Attribute, expectedUnitsByPrefix[prefix].Attribute);
    }

    private static async Task<bool> IsExpectedTorqueEditableAsync(
        Data.DataContext dc,
        Device device,
        IReadOnlyList<DeviceTypeAttribute> pairTypeAttributes,
        CancellationToken ct)
    {
        // Requires exactly the value and units associations and a current device state; otherwise
        // the value is not editable.
        if (pairTypeAttributes.Count != 2 || device.StateId == null)
            return false;

        var associationIds = pairTypeAttributes.Select(it => it.Id).ToList();
        long stateId = device.StateId.Value;
        // Only behavior rows for the current state are fetched, then indexed by (association,
        // state), the key form passed to Behavior.
        var behaviorRows = await dc.Set<DeviceTypeAttributeStateBehavior>()
            .AsNoTracking()
            .Where(it => associationIds.Contains(it.AssociationId!.Value) && it.StateId == stateId)
            .Select(it => new { it.AssociationId, it.StateId, it.Behavior })
            .ToListAsync(ct);
        var stateBehaviorIndex = behaviorRows.ToDictionary(
            it => (it.AssociationId!.Value, it.StateId!.Value),
            it => it.Behavior);

        // The value is editable only if every association in the pair resolves to a shown behavior
        // (Optional, Required or ReadOnly) for the device's current state.
        return pairTypeAttributes.All(it => GetEntityCustomFieldsAction<DeviceCustomFieldsEntity>
            .Behavior(it, device.State, null, stateBehaviorIndex) is FieldBehavior.Optional or FieldBehavior.Required or FieldBehavior.ReadOnly);
    }

    /// <summary>
    /// Blank and disabled choices are dropped. Choices are ordered by Magnitude with missing
    /// magnitudes last, then by value; for example, magnitudes 2, none and 1 come out as 1, 2,
    /// none.
    /// </summary>
    private static async Task<IReadOnlyList<string>> LoadUnitChoicesAsync(
        Data.DataContext dc,
        long unitsAttributeId,
        CancellationToken ct)
    {
        var choices = await dc.Set<AttributeChoice>()
            .AsNoTracking()
            .Where(it => it.AttributeId == unitsAttributeId && !it.Disabled)
            .ToListAsync(ct);
        return choices
            .Where(it => !string.IsNullOrWhiteSpace(it.Value))
            .OrderBy(it => it.Magnitude.GetValueOrDefault(int.MaxValue))
            .ThenBy(it => it.Value, StringComparer.OrdinalIgnoreCase)
            .Select(it => it.Value)
            .ToList();
    }

    /// <summary>
    /// All prefixes are returned when the conductor is blank or no prefix matches it. Otherwise
    /// only the matches of the greatest trimmed length are kept, so if "Phase" and "Phase A" both
    /// match, only "Phase A" remains and ties are all kept.
    /// </summary>
    private static IEnumerable<string> FilterExpectedTorquePrefixes(IReadOnlyCollection<string> prefixes, string conductorType)
    {
        if (string.IsNullOrWhiteSpace(conductorType) || prefixes.Count == 0)
            return prefixes;

        var matchingPrefixes = prefixes
            .Where(prefix => TorqueManagementConfiguration.ConductorTypeMatchesExpectedTorquePrefix(conductorType, prefix))
            .OrderByDescending(prefix => prefix.Trim().Length)
            .ToList();
        if (matchingPrefixes.Count == 0)
            return prefixes;

        int longestLength = matchingPrefixes[0].Trim().Length;
        return matchingPrefixes.Where(prefix => prefix.Trim().Length == longestLength);
    }

    /// <summary>
    /// No row is added when the field is missing or blank. Otherwise the expected unit is appended;
    /// for example, "25" with "Nm" shows "25 Nm".
    /// </summary>
    private void AddRecordedTorqueRow(
        List<TorqueManagementTaskDetailsRow> rows,
        IEnumerable<DeviceAttribute> attributes,
        Device device,
        string expectedTorqueUnit)
    {
        var attribute = attributes.FirstOrDefault(it => TorqueManagementConfiguration.IsRecordedTorqueValueField(it.Name));
        if (attribute == null)
            return;

        string value = GetValue(device, attribute);
        if (string.IsNullOrWhiteSpace(value))
            return;

        string displayValue = string.IsNullOrWhiteSpace(expectedTorqueUnit)
            ? value
            : $"{value} {expectedTorqueUnit}";

        rows.Add(new TorqueManagementTaskDetailsRow(
            AppResources.RecordedValue,
            displayValue,
            IsRecordedValue: true));
    }

    /// <summary>
    /// The Try result is ignored because callers pass only names that already passed the same Try
    /// method in their Where filter.
    /// </summary>
    private static string GetPrefix(string fieldName, TryGetPrefix tryGetPrefix)
    {
        tryGetPrefix(fieldName, out string prefix);
        return prefix;
    }

    /// <summary>
    /// Returns the first non-blank string among the attribute's values, or string.Empty, and is
    /// never null.
    /// </summary>
    private string GetValue(Device device, DeviceAttribute attribute)
        => device.GetCustomFieldValues()
            .CustomFieldValues(attribute, fileManager)
            .Select(it => it.StringValue())
            .FirstOrDefault(it => !string.IsNullOrWhiteSpace(it))
            ?? string.Empty;

    private sealed record ExpectedTorqueAttribute(DeviceAttribute Attribute, string Prefix);

    /// <summary>
    /// Matches the signatures of both prefix parsers in TorqueManagementConfiguration, so GetPrefix
    /// can take either.
    /// </summary>
    private delegate bool TryGetPrefix(string fieldName, out string prefix);
}
