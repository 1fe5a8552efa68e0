/*
 * Turns stored EAV values into CustomFieldValue models for form editing. CustomFieldValues takes
 * one attribute's values, ordered by SyncId then Id, and maps each through ToCustomFieldValue. In
 * copy mode that method gives the value a new Uuid, a zero Id and no SyncId or old value.
 * PreviousCustomFieldValues carries values from other form attributes over to a definition by
 * matching attribute name and datatype. It skips file attributes, and for choice attributes it
 * keeps only enabled choices, re-pointed at the definition's own choice objects.
 */
using System.Collections.Generic;
using System.Linq;
using FluentValidation.Results;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Data;

public static class EavValueExtensions
{
    public static IList<CustomFieldValue> CustomFieldValues(this IEnumerable<IEavValue> customFieldValues, EavAttribute attribute, IFileManager fileManager, bool isCopy = false)
    {
        ArgumentNullException.ThrowIfNull(attribute);
        ArgumentNullException.ThrowIfNull(fileManager);

        // Values are matched by attribute ID here, unlike the name and datatype match used for
        // previous values.
        return customFieldValues
            .Where(it => it.AttributeId == attribute.Id)
            .OrderBy(it => it.SyncId)
            .ThenBy(it => it.Id)
            .Select(it => it.ToCustomFieldValue(attribute, fileManager, isCopy))
            .ToList();
    }

    public static IEnumerable<CustomFieldValue> PreviousCustomFieldValues(this IEnumerable<IEavValue> customFieldValues, WorkFormAttributeDefinition attribute, IReadOnlyDictionary<long, WorkFormAttribute> typeAttributesById)
    {
        ArgumentNullException.ThrowIfNull(attribute);
        ArgumentNullException.ThrowIfNull(typeAttributesById);

        // File attributes never carry previous values over.
        if (attribute.IsFile)
        {
            return [];
        }

        var results = customFieldValues
            .Where(it => it.HasMatchingAttribute(typeAttributesById, attribute))
            .OrderBy(it => it.SyncId)
            .ThenBy(it => it.Id)
            .Select(it => it.ToPreviousCustomFieldValue(attribute))
            .ToList();
        // Only choice attributes need the filtering and re-mapping below, and an empty result has
        // nothing to filter.
        if (!results.Any() || attribute.Datatype != EavDatatype.Choice)
        {
            return results;
        }

        var choiceValues = attribute.ChoiceValues.Where(it => !it.Disabled).Select(it => it.Value).ToHashSet();
        var choiceByValue = new Dictionary<string, AttributeChoice>();
        AttributeChoice? nullValueChoice = null;
        // Builds a lookup from choice value to the definition's choice. The first choice wins for
        // a repeated value, and the first null-valued choice is kept separately.
        foreach (var choice in attribute.ChoiceValues)
        {
            if (choice.Value is null)
            {
                nullValueChoice ??= choice;
            }
            else
            {
                choiceByValue.TryAdd(choice.Value, choice);
            }
        }
        // Drops values that are not an AttributeChoice, or whose choice value is not enabled in
        // the definition.
        results = results
            .Where(it => it.Value is AttributeChoice choice && choiceValues.Contains(choice.Value))
            .ToList();
        results.ForAll(cf =>
        {
            if (cf.Value is AttributeChoice choice)
            {
                // Replaces each choice with the definition's instance. Every kept value is an
                // enabled value and so is in choiceByValue, so the indexer finds it.
                cf.Value = choice.Value is null ? nullValueChoice : choiceByValue[choice.Value];
            }
        });
        return results;
    }

    public static CustomFieldValue ToCustomFieldValue(this IEavValue value, EavAttribute attribute, IFileManager fileManager, bool isCopy = false)
    {
        var result = new CustomFieldValue
        {
            Attribute = attribute,
            Uuid = isCopy ? Guid.NewGuid().ToString() : value.Uuid,
            Id = isCopy ? 0 : value.Id,
            SyncId = isCopy ? null : value.SyncId,
            IsCopied = isCopy,
        };
        if (attribute.IsFile && value is EavFile file)
        {
            // A copy has no old file, so its file counts as new while keeping the same data and
            // name.
            result.OldFileData = isCopy ? null : file.Value;
            result.FileData = file.Value;
            result.FileName = file.FileName;
            // The thumbnail counts as downloaded when the file manager has one stored under the
            // file's digest.
            result.IsThumbnailDownloaded = fileManager?.Exists(FileManagerType.Thumbnail, file.Value.Digest) ?? false;
        }
        else
        {
            result.OldValue = isCopy ? null : value.Value;
            result.Value = value.Value;
        }
        return result;
    }

    private static bool HasMatchingAttribute(this IEavValue value, IReadOnlyDictionary<long, WorkFormAttribute> typeAttributesById, EavAttribute attribute)
    {
        // A value with no attribute ID never matches. Otherwise its attribute is looked up and
        // compared by name and datatype, not by ID.
        return (value.AttributeId is not null) && typeAttributesById.TryGetValue(value.AttributeId.Value, out var attr) && attr.Attribute.Name == attribute.Name && attr.Attribute.Datatype == attribute.Datatype;
    }

    private static CustomFieldValue ToPreviousCustomFieldValue(this IEavValue value, EavAttribute attribute)
    {
        // The carried-over value gets a new Uuid and no Id or SyncId, and its OldValue starts
        // equal to its Value.
        return new CustomFieldValue
        {
            Attribute = attribute,
            Uuid = Guid.NewGuid().ToString(),
            OldValue = value.Value,
            Value = value.Value
        };
    }
}
