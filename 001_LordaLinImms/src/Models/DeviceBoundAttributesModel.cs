/*
 * Compares and copies attribute values from an asset onto the device attributes bound to it. The
 * constructor turns a device-to-asset attribute id map, the attribute sets and the stored EAV
 * values into lookup tables, including a reverse map that lets one asset attribute reach several
 * device attributes. The AttributesToOverwrite overloads and AttributesWithDifferentValues compare
 * values with CustomFieldValidator's equality comparer and return comma-joined attribute names, or
 * null when nothing differs. The UpdateDeviceCustomFields and GetDeviceCustomFields overloads
 * first reshape their input into AttributeValue records, then pass them to private workers. Those
 * workers either change the given device custom fields in place or build new ones.
 */
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models.Validators;
using LordaLin.Imms.ViewModels;
using Microsoft.EntityFrameworkCore;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;

namespace LordaLin.Imms.Models;

public sealed class DeviceBoundAttributesModel
{
    /// <summary>
    /// Keyed by device attribute id, holding the asset attribute id it is bound to; several device
    /// ids may point at the same asset id.
    /// </summary>
    private readonly Dictionary<long, long> deviceToAssetAttributeIdMap;
    private readonly Dictionary<long, AssetAttribute> assetAttributeMap;
    private readonly HashSet<IEavValue> assetEavValues;
    private readonly Dictionary<long, DeviceAttribute> deviceAttributeMap;
    private readonly HashSet<IEavValue> deviceEavValues;
    /// <summary>
    /// Inverse of deviceToAssetAttributeIdMap, built in the constructor; for example {10→5, 11→5,
    /// 12→6} becomes {5→{10,11}, 6→{12}}.
    /// </summary>
    private readonly Dictionary<long, HashSet<long>> assetToDeviceAttributeIdMap;
    /// <summary>
    /// Stored device values grouped by attribute id; values whose AttributeId is null appear in no
    /// group.
    /// </summary>
    private readonly Dictionary<long, HashSet<IEavValue>> deviceEavValueMap;

    public DeviceBoundAttributesModel(
        Dictionary<long, long> deviceToAssetAttributeIdMap,
        HashSet<AssetAttribute> assetAttributes,
        HashSet<IEavValue> assetEavValues,
        HashSet<DeviceAttribute> deviceAttributes,
        HashSet<IEavValue> deviceEavValues)
    {
        ArgumentNullException.ThrowIfNull(deviceToAssetAttributeIdMap);
        ArgumentNullException.ThrowIfNull(assetAttributes);
        ArgumentNullException.ThrowIfNull(assetEavValues);
        ArgumentNullException.ThrowIfNull(deviceAttributes);
        ArgumentNullException.ThrowIfNull(deviceEavValues);

        // The map and both value sets are stored by reference, so later changes to them by the
        // caller show up here, while the derived maps below do not change.
        this.deviceToAssetAttributeIdMap = deviceToAssetAttributeIdMap;
        // ToDictionary throws ArgumentException if two attributes share an Id.
        this.assetAttributeMap = assetAttributes.ToDictionary(it => it.Id, it => it);
        this.assetEavValues = assetEavValues;

        this.deviceAttributeMap = deviceAttributes.ToDictionary(it => it.Id, it => it);
        this.deviceEavValues = deviceEavValues;

        // Grouping the pairs by their value, the asset attribute id, and collecting the keys
        // inverts the map.
        this.assetToDeviceAttributeIdMap = deviceToAssetAttributeIdMap!
            .GroupBy(it => it.Value)
            .ToDictionary(
                it => it.Key,
                it => it.Select(keyValuePair => keyValuePair.Key).ToHashSet());

        // Built once, so GetDeviceCustomFields and the first AttributesToOverwrite read the device
        // values as they were at construction.
        this.deviceEavValueMap = deviceEavValues
            .Where(it => it.AttributeId.HasValue)
            .GroupBy(it => it.AttributeId!.Value)
            .ToDictionary(it => it.Key, it => it.ToHashSet());
    }

    /// <summary>
    /// With every collection empty, each comparison returns null, both UpdateDeviceCustomFields
    /// overloads change nothing, and GetDeviceCustomFields returns an empty list.
    /// </summary>
    public static DeviceBoundAttributesModel CreateEmpty()
        => new(
            new(),
            new(),
            new(),
            new(),
            new());

    /// <summary>
    /// Compares stored asset values with stored device values and reports a device attribute when
    /// it has stored values and none of them equals the asset value. For example, asset attribute 5
    /// holds "A" and bound device attribute 10 holds {"B"}, so the name of 10 is reported; with
    /// {"A","B"} it is not. A device attribute with no stored values is skipped, so filling an
    /// empty field is not reported.
    /// </summary>
    public string? AttributesToOverwrite()
    {
        var conflictingAttributes = new HashSet<string>();
        
        foreach (var assetEavValue in assetEavValues)
        {
            if (assetEavValue.AttributeId.HasValue && this.assetToDeviceAttributeIdMap.TryGetValue(assetEavValue.AttributeId.Value, out var deviceAttributeIds))
            {
                foreach (var deviceAttributeId in deviceAttributeIds)
                {
                    if (false == this.deviceAttributeMap.TryGetValue(deviceAttributeId, out var deviceAttribute) ||
                        false == this.deviceEavValueMap.TryGetValue(deviceAttributeId, out var deviceEavValues) ||
                        conflictingAttributes.Contains(deviceAttribute.Name))
                    {
                        continue;
                    }
                    
                    var equal = false;
                    foreach (var deviceEavValue in deviceEavValues)
                    {
                        if (CustomFieldValidator.CustomFieldValueEqualityComparer.AreEqual(deviceAttribute.Datatype, assetEavValue.Value, deviceEavValue.Value))
                        {
                            equal = true;
                            break;
                        }
                    }
                    
                    if (false == equal)
                    {
                        conflictingAttributes.Add(deviceAttribute.Name);
                    }
                }
            }
        }

        // HashSet enumeration order is not specified, so the order of names in the joined text is
        // not fixed.
        return conflictingAttributes.Count == 0
            ? null
            : string.Join(", ", conflictingAttributes);
    }

    /// <summary>
    /// Same check as the parameterless overload, but it reads the custom fields passed in and every
    /// not-deleted asset value. ToDictionary throws if two device fields share an attribute id.
    /// </summary>
    public string? AttributesToOverwrite(
        IList<CustomField> deviceCustomFields,
        IList<CustomField> assetCustomFields)
    {
        ArgumentNullException.ThrowIfNull(deviceCustomFields);
        ArgumentNullException.ThrowIfNull(assetCustomFields);

        var deviceCustomFieldMap = deviceCustomFields
            .ToDictionary(it => it.TypeAttributeModel.Attribute.Id, it => it);
        var conflictingAttributes = new HashSet<string>();
        
        foreach (var assetCustomField in assetCustomFields)
        {
            if (this.assetToDeviceAttributeIdMap.TryGetValue(assetCustomField.TypeAttributeModel.Attribute.Id, out var deviceAttributeIds))
            {
                foreach (var assetCustomFieldValue in assetCustomField.NotDeletedValues)
                {
                    foreach (var deviceAttributeId in deviceAttributeIds)
                    {
                        // Device fields without any not-deleted value are skipped, as are device
                        // attribute ids that are bound but have no field in the list.
                        if (false == deviceCustomFieldMap.TryGetValue(deviceAttributeId, out var deviceCustomField) ||
                            false == deviceCustomField.NotDeletedValues.Any() ||
                            conflictingAttributes.Contains(deviceCustomField.TypeAttributeModel.Attribute.Name))
                        {
                            continue;
                        }
                        
                        var equal = false;
                        foreach (var deviceCustomFieldValue in deviceCustomField.NotDeletedValues)
                        {
                            // Each non-deleted asset value must match some device value. For
                            // example, an asset field holding "A" and "B" compared with a device
                            // field holding {"A"} reports the device attribute, because "B" finds
                            // no match. File attributes compare FileData, other attributes compare
                            // Value.
                            if (CustomFieldValidator.CustomFieldValueEqualityComparer.AreEqual(
                                deviceCustomFieldValue.Attribute.Datatype,
                                assetCustomFieldValue.Attribute.IsFile
                                    ? assetCustomFieldValue.FileData
                                    : assetCustomFieldValue.Value,
                                deviceCustomFieldValue.Attribute.IsFile
                                    ? deviceCustomFieldValue.FileData
                                    : deviceCustomFieldValue.Value))
                            {
                                equal = true;
                                break;
                            }
                        }
                        
                        if (false == equal)
                        {
                            conflictingAttributes.Add(deviceCustomField.TypeAttributeModel.Attribute.Name);
                        }
                    }
                }
            }
        }

        return conflictingAttributes.Count == 0
            ? null
            : string.Join(", ", conflictingAttributes);
    }

    /// <summary>
    /// Compares stored asset values with the given device fields and returns both the device and
    /// the asset names that differ. Unlike the other overloads, a bound device field with no
    /// not-deleted values is not skipped. Its inner loop finds no match, so it counts as differing.
    /// </summary>
    public DeviceAssetAttributes? AttributesWithDifferentValues(IList<CustomField> deviceCustomFields)
    {
        ArgumentNullException.ThrowIfNull(deviceCustomFields);

        var deviceCustomFieldMap = deviceCustomFields
            .ToDictionary(it => it.TypeAttributeModel.Attribute.Id, it => it);
        var conflictingAttributes = new HashSet<string>();
        var conflictingAssetAttributes = new HashSet<string>();
        
        foreach (var assetEavValue in assetEavValues)
        {
            if (assetEavValue.AttributeId.HasValue && this.assetToDeviceAttributeIdMap.TryGetValue(assetEavValue.AttributeId.Value, out var deviceAttributeIds))
            {
                foreach (var deviceAttributeId in deviceAttributeIds)
                {
                    if (false == deviceCustomFieldMap.TryGetValue(deviceAttributeId, out var deviceCustomField) ||
                        conflictingAttributes.Contains(deviceCustomField.TypeAttributeModel.Attribute.Name))
                    {
                        continue;
                    }
                    
                    var equal = false;
                    foreach (var deviceCustomFieldValue in deviceCustomField.NotDeletedValues)
                    {
                        if (CustomFieldValidator.CustomFieldValueEqualityComparer.AreEqual(
                            deviceCustomFieldValue.Attribute.Datatype,
                            assetEavValue.Value,
                            deviceCustomFieldValue.Attribute.IsFile
                                ? deviceCustomFieldValue.FileData
                                : deviceCustomFieldValue.Value))
                        {
                            equal = true;
                            break;
                        }
                    }
                    
                    if (false == equal)
                    {
                        // Names are added only as pairs, so an asset attribute id missing from
                        // assetAttributeMap leaves the difference unreported.
                        if (this.assetAttributeMap.TryGetValue(assetEavValue.AttributeId.Value, out var assetAttribute))
                        {
                            conflictingAttributes.Add(deviceCustomField.TypeAttributeModel.Attribute.Name);
                            conflictingAssetAttributes.Add(assetAttribute.Name);
                        }
                    }
                }
            }
        }

        return conflictingAttributes.Count == 0
            ? null
            : new DeviceAssetAttributes
            {
                DeviceAttributeNames = string.Join(", ", conflictingAttributes),
                AssetAttributeNames = string.Join(", ", conflictingAssetAttributes)
            };
    }

    /// <summary>
    /// Keys the stored device values by Uuid. Values with a blank or null Uuid are left out, and
    /// for duplicate Uuids the first one in the set's enumeration wins.
    /// </summary>
    public Dictionary<string, IEavValue> GetDeviceEavValueMap()
        => this.deviceEavValues
            .Where(it => false == string.IsNullOrWhiteSpace(it.Uuid))
            .GroupBy(it => it.Uuid!)
            .ToDictionary(it => it.Key, it => it.First());

    /// <summary>
    /// Uses the stored asset values; FileName is filled only for values that are EavFile instances.
    /// </summary>
    public void UpdateDeviceCustomFields(IList<CustomField> deviceCustomFields)
    {
        ArgumentNullException.ThrowIfNull(deviceCustomFields);

        var assetAttributeValues = this.assetEavValues
            .Where(it => it.AttributeId.HasValue)
            .Select(it => new AttributeValue
                {
                    AttributeId = it.AttributeId!.Value,
                    Value = it.Value,
                    FileName = (it as EavFile)?.FileName
                });

        UpdateDeviceCustomFields(deviceCustomFields, assetAttributeValues);
    }

    public void UpdateDeviceCustomFields(
        IList<CustomField> deviceCustomFields,
        IList<CustomField> assetCustomFields)
    {
        ArgumentNullException.ThrowIfNull(deviceCustomFields);
        ArgumentNullException.ThrowIfNull(assetCustomFields);

        // Flattens all not-deleted asset values. FileData is preferred over Value so that file
        // attributes carry FileMetaData, which UpdateCustomFieldValue needs to set file data.
        var assetAttributeValues = assetCustomFields
            .SelectMany(it => it.NotDeletedValues)
            .Select(it => new AttributeValue
            {
                AttributeId = it.Attribute.Id,
                Value = it.FileData ?? it.Value,
                FileName = it.FileName
            });

        this.UpdateDeviceCustomFields(deviceCustomFields, assetAttributeValues);
    }

    public IList<CustomField> GetDeviceCustomFields(IList<IEavValue> currentAssetEavValues)
    {
        ArgumentNullException.ThrowIfNull(currentAssetEavValues);

        // Values without an AttributeId are dropped because they cannot be matched to a binding.
        var assetAttributeValues = currentAssetEavValues
            .Where(it => it.AttributeId.HasValue)
            .Select(it => new AttributeValue
                {
                    AttributeId = it.AttributeId!.Value,
                    Value = it.Value,
                    FileName = (it as EavFile)?.FileName
                });

        return GetDeviceCustomFields(assetAttributeValues);
    }

    /// <summary>
    /// Same reshaping as the UpdateDeviceCustomFields overload that takes asset custom fields, but
    /// the result is used to build new device fields instead of changing existing ones.
    /// </summary>
    public IList<CustomField> GetDeviceCustomFields(IList<CustomField> assetCustomFields)
    {
        var assetAttributeValues = assetCustomFields
            .SelectMany(it => it.NotDeletedValues)
            .Select(it => new AttributeValue
            {
                AttributeId = it.Attribute.Id,
                Value = it.FileData ?? it.Value,
                FileName = it.FileName
            });

        return GetDeviceCustomFields(assetAttributeValues);
    }

    /// <summary>
    /// Confirm text is Proceed and dismiss text is Abort; the confirm button is the preferred
    /// action and not styled as destructive.
    /// </summary>
    public static MessageViewModel.Parameter GetAssetInstallBoundValuesMessageParameter([DisallowNull] string message)
    {
        ArgumentNullException.ThrowIfNull(message);

        return new MessageViewModel.Parameter
        {
            MessageText = message,
            ConfirmationButtonText = AppResources.Proceed,
            DismissButtonText = AppResources.Abort,
            HasConfirmButton = true,
            IsConfirmButtonDestructiveStyle = false,
            IsConfirmButtonPreferredAction = true
        };
    }

    /// <summary>
    /// Differs from the install variant by the Cancel dismiss text; the style flags keep their
    /// default values.
    /// </summary>
    public static MessageViewModel.Parameter GetDeviceUpdateBoundValuesMessageParameter([DisallowNull] string message)
    {
        ArgumentNullException.ThrowIfNull(message);

        return new MessageViewModel.Parameter
        {
            MessageText = message,
            ConfirmationButtonText = AppResources.Proceed,
            DismissButtonText = AppResources.Cancel,
            HasConfirmButton = true
        };
    }

    /// <summary>
    /// Writes each asset value into every bound device field found in the list, changing those
    /// fields' Values in place. Values equal to an existing not-deleted value are skipped.
    /// Multi-instance fields always get a new value with a fresh Uuid. ToDictionary throws if two
    /// device fields share an attribute id.
    /// </summary>
    private void UpdateDeviceCustomFields(
        IList<CustomField> deviceCustomFields,
        IEnumerable<AttributeValue> assetAttributeValues)
    {
        var deviceCustomFieldMap = deviceCustomFields
            .ToDictionary(it => it.TypeAttributeModel.Attribute.Id, it => it);

        // The sequence is a lazy projection from the caller, so it is enumerated here exactly
        // once.
        foreach (var assetAttributeValue in assetAttributeValues)
        {
            if (false == this.assetToDeviceAttributeIdMap.TryGetValue(assetAttributeValue.AttributeId, out var deviceAttributeIds))
            {
                continue;
            }

            foreach (var deviceAttributeId in deviceAttributeIds)
            {
                if (false == deviceCustomFieldMap.TryGetValue(deviceAttributeId, out var deviceCustomField))
                {
                    continue;
                }

                // Skip if a value for this device custom field has already been set
                var equal = false;
                foreach (var customFieldValue in deviceCustomField.NotDeletedValues)
                {
                    if (CustomFieldValidator.CustomFieldValueEqualityComparer.AreEqual(
                        customFieldValue.Attribute.Datatype,
                        assetAttributeValue.Value,
                        customFieldValue.Attribute.IsFile
                            ? customFieldValue.FileData
                            : customFieldValue.Value))
                    {
                        equal = true;
                        break;
                    }
                }
                if (equal)
                {
                    continue;
                }

                // Single-instance, non-file: the first not-deleted value is overwritten in place,
                // so "A" becomes "B" on the same object. Single-instance file: a new value is
                // always added, and the old one is then marked deleted.
                if (false == deviceCustomField.TypeAttributeModel.Attribute.MultiInstance)
                {
                    var existingValue = deviceCustomField.Values.FirstOrDefault(it => false == it.IsDeleted);
                    var isNewValue = existingValue == null || deviceCustomField.TypeAttributeModel.Attribute.IsFile;
                    var value = isNewValue
                        ? new CustomFieldValue
                        {
                            Attribute = deviceCustomField.TypeAttributeModel.Attribute,
                            Uuid = Guid.NewGuid().ToString()
                        }
                        : existingValue!;
                    UpdateCustomFieldValue(value, assetAttributeValue);

                    if (isNewValue)
                    {
                        deviceCustomField.Values.Add(value);
                    }

                    // Runs after the new file value has been added, so the field never lacks a
                    // live value in between.
                    if (existingValue != null && existingValue.Attribute.IsFile)
                    {
                        UpdateCustomFieldValueFileForDeletion(existingValue);
                    }
                }
                else
                {
                    var newValue = new CustomFieldValue
                    {
                        Attribute = deviceCustomField.TypeAttributeModel.Attribute,
                        Uuid = Guid.NewGuid().ToString()
                    };
                    UpdateCustomFieldValue(newValue, assetAttributeValue);

                    deviceCustomField.Values.Add(newValue);
                }
            }
        }
    }

    /// <summary>
    /// Builds new CustomField objects without changing any input. It covers each device attribute
    /// whose bound asset attribute has values, and compares them with the device values stored at
    /// construction. Each returned field sets only Values, so the attribute is known through each
    /// value's Attribute.
    /// </summary>
    private IList<CustomField> GetDeviceCustomFields(IEnumerable<AttributeValue> assetAttributeValues)
    {
        // Groups the asset values so that a multi-instance asset attribute brings all of its
        // values.
        var assetAttributeValueMap = assetAttributeValues
            .GroupBy(it => it.AttributeId)
            .ToDictionary(it => it.Key, it => it.ToArray());
        var deviceCustomFields = new List<CustomField>();
        
        foreach (var deviceAttribute in deviceAttributeMap.Values)
        {
            if (this.deviceToAssetAttributeIdMap.TryGetValue(deviceAttribute.Id, out var assetAttributeId) &&
                assetAttributeValueMap.TryGetValue(assetAttributeId, out var attributeValues))
            {
                var existingValues = deviceEavValueMap.GetValueOrDefault(deviceAttribute.Id) ?? new HashSet<IEavValue>();
                // When several values are stored, the one taken from the HashSet is not a fixed
                // choice.
                var existingValue = existingValues.FirstOrDefault();

                var values = new ObservableCollection<CustomFieldValue>();

                foreach (var attributeValue in attributeValues)
                {
                    // Skip if a value for this device custom field has already been set
                    var equal = false;
                    foreach (var existingValue2 in existingValues)
                    {
                        if (CustomFieldValidator.CustomFieldValueEqualityComparer.AreEqual(
                            deviceAttribute.Datatype,
                            attributeValue.Value,
                            existingValue2.Value))
                        {
                            equal = true;
                            break;
                        }
                    }
                    if (equal)
                    {
                        continue;
                    }

                    if (deviceAttribute.MultiInstance)
                    {
                        var newValue = new CustomFieldValue
                        {
                            Attribute = deviceAttribute,
                            Uuid = Guid.NewGuid()!.ToString()
                        };
                        UpdateCustomFieldValue(newValue, attributeValue);
                        values.Add(newValue);
                    }
                    else
                    {
                        CustomFieldValue customFieldValue;
                        // A non-file attribute starts from the stored value through
                        // ToCustomFieldValue rather than a new value with a fresh Uuid.
                        // UpdateCustomFieldValue then overwrites it with the asset value.
                        if (existingValue != null && false == deviceAttribute.IsFile)
                        {
                            customFieldValue = existingValue.ToCustomFieldValue(deviceAttribute, null, false);
                        }
                        else
                        {
                            customFieldValue = new CustomFieldValue
                            {
                                Attribute = deviceAttribute,
                                Uuid = Guid.NewGuid()!.ToString()
                            };
                        }
                        UpdateCustomFieldValue(customFieldValue, attributeValue);
                        values.Add(customFieldValue);
                        
                        // A file attribute yields two entries: the new file value and a copy of
                        // the old value marked deleted with its FileData cleared.
                        if (existingValue != null && deviceAttribute.IsFile)
                        {
                            var deletedValue = existingValue.ToCustomFieldValue(deviceAttribute, null, false);
                            UpdateCustomFieldValueFileForDeletion(deletedValue);

                            values.Add(deletedValue);
                        }
                    }
                }

                // Attributes whose asset values all matched stored values produce no field.
                if (values.Count != 0)
                {
                    deviceCustomFields.Add(new CustomField
                    {
                        Values = values
                    });
                }
            }
        }

        return deviceCustomFields;
    }

    /// <summary>
    /// A file attribute whose value is FileMetaData sets FileData and FileName and leaves Value
    /// untouched. Any other case, including a file attribute whose value is null or of another
    /// type, writes Value.
    /// </summary>
    private static void UpdateCustomFieldValue(CustomFieldValue customFieldValue, AttributeValue attributeValue)
    {
        if (customFieldValue.Attribute.IsFile)
        {
            if (attributeValue.Value is FileMetaData fileMetaData)
            {
                customFieldValue.FileData = fileMetaData;
                customFieldValue.FileName = attributeValue.FileName;
                return;
            }
        }

        customFieldValue.Value = attributeValue.Value;
    }

    /// <summary>
    /// Does nothing for non-file attributes. For files it clears FileData and sets IsDeleted, so
    /// the value stays in the collection only as a deletion marker.
    /// </summary>
    private static void UpdateCustomFieldValueFileForDeletion(CustomFieldValue customFieldValue)
    {
        if (false == customFieldValue.Attribute.IsFile)
        {
            return;
        }

        customFieldValue.FileData = null;
        customFieldValue.IsDeleted = true;
    }

    /// <summary>
    /// Common shape for asset values taken from either EAV values or custom field values;
    /// AttributeId is the asset attribute id used to look up bindings.
    /// </summary>
    public sealed class AttributeValue
    {
        public long AttributeId { get; init; }
        public object? Value { get; init; }
        public string? FileName { get; init; }
    }

    /// <summary>
    /// Result of AttributesWithDifferentValues: comma-joined device names and the matching asset
    /// names.
    /// </summary>
    public sealed class DeviceAssetAttributes
    {
        public string? DeviceAttributeNames { get; init; }
        public string? AssetAttributeNames { get; init; }
    }
}
