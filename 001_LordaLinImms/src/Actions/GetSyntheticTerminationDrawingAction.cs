/*
 * Builds the list of termination points to draw for one parent device, with one candidate for each
 * task of the chosen template on each enabled child device. Children are loaded with their custom
 * field values and only the matching tasks, then a second query loads the attributes of their
 * device types, keyed by type id. Each task passes through a chain of Try helpers that each need
 * exactly one recognised custom field value: conductor, landing type, set number and, for bars,
 * bar position. Any missing, ambiguous or unknown value drops that task, and the points left are
 * ordered by set number, then task id.
 */
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Actions;

public sealed class GetSyntheticTerminationDrawingAction : IDataAction<IReadOnlyList<SyntheticTerminationPoint>>
{
    public long ParentDeviceId { get; init; }

    public long TaskTemplateId { get; init; }

    /// <summary>
    /// Handed to every CustomFieldValues read below; its initializer is null!, so it has no usable
    /// default.
    /// </summary>
    public IFileManager FileManager { get; init; } = null!;

    public async Task<IReadOnlyList<SyntheticTerminationPoint>> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        // The filtered Include keeps only tasks of TaskTemplateId, so a child without such a task
        // adds no points.
        var children = await dc.Set<Device>()
            .Where(it => it.ParentId == ParentDeviceId && !it.Disabled)
            .GetCustomFieldValues()
            .Include(it => it.DeviceTasks.Where(task => task.TaskTemplateId == TaskTemplateId))
            .AsNoTrackingWithIdentityResolution()
            .ToListAsync(ct);

        var childDeviceTypeIds = children.Where(it => it.TypeId.HasValue)
            .Select(it => it.TypeId!.Value)
            .ToHashSet();

        // Skips the second query when no child has a type id.
        var allDeviceTypeAttributes = childDeviceTypeIds.Count == 0
            ? []
            : await dc.Set<DeviceTypeAttribute>()
                .Where(it => it.DeviceTypeId.HasValue && childDeviceTypeIds.Contains(it.DeviceTypeId.Value))
                .Include(it => it.Attribute)
                .AsNoTrackingWithIdentityResolution()
                .ToListAsync(ct);

        // The lookup indexer gives an empty sequence for a key it lacks, null included, so an
        // untyped child finds no fields and each of its tasks is dropped.
        var typeAttributesByDeviceTypeId = allDeviceTypeAttributes.ToLookup(it => it.DeviceTypeId);

        return children
            .SelectMany(child =>
                (child.DeviceTasks ?? [])
                .Select(task => TryCreatePoint(child, task, typeAttributesByDeviceTypeId[child.TypeId])))
            .Where(point => point != null)
            .Select(point => point!)
            .OrderBy(point => point.SetNumber)
            .ThenBy(point => point.TaskId)
            .ToList();
    }

    /// <summary>
    /// Returns null as soon as any step fails. The category must be known before the landing field
    /// is read, because it decides which field name is searched.
    /// </summary>
    private SyntheticTerminationPoint? TryCreatePoint(
        Device child,
        DeviceTask task,
        IEnumerable<DeviceTypeAttribute> typeAttributes)
    {
        if (!TryGetCanonicalValue(child, typeAttributes, TorqueManagementConfiguration.IsConductorTypeField,
                out var conductor))
        {
            return null;
        }

        if (!TryGetCategory(conductor!, out var category))
        {
            return null;
        }

        if (!TryGetCanonicalValue(child, typeAttributes, GetLandingFieldMatcher(category), out var landingValue))
        {
            return null;
        }

        if (!TryGetLandingType(landingValue!, category, out var landingType))
        {
            return null;
        }

        if (!TryGetSetNumber(child, typeAttributes, out var setNumber))
        {
            return null;
        }

        // Only bar landings read a bar position; breaker landings leave it null.
        SyntheticTerminationBarPosition? barPosition = null;
        if (landingType is SyntheticTerminationLandingType.OneHole or SyntheticTerminationLandingType.TwoHole)
        {
            if (!TryGetCanonicalValue(child, typeAttributes, TorqueManagementConfiguration.IsBarPositionField,
                    out var barPositionValue))
            {
                return null;
            }

            if (!TryGetBarPosition(barPositionValue!, out var resolvedBarPosition))
            {
                return null;
            }

            // A 1-Hole Bar is accepted only at Top, so a 1-Hole Bar with Bottom drops the task; a
            // 2-Hole Bar takes either position.
            if (landingType == SyntheticTerminationLandingType.OneHole &&
                resolvedBarPosition != SyntheticTerminationBarPosition.Top)
            {
                return null;
            }

            barPosition = resolvedBarPosition;
        }

        return new SyntheticTerminationPoint
        {
            TaskId = task.Id,
            Conductor = conductor!,
            Label = child.DisplayName ?? child.Name,
            SetNumber = setNumber,
            Category = category,
            LandingType = landingType,
            BarPosition = barPosition,
            State = SyntheticTerminationPoint.MapState(task.Status)
        };
    }

    /// <summary>
    /// Gathers the string values of every type attribute whose name passes isField, across all such
    /// fields, and succeeds only when exactly one distinct value remains. For example, "ground" and
    /// "Ground" merge into one value, while "Ground" with "Neutral" fails, as does finding no
    /// value.
    /// </summary>
    private bool TryGetCanonicalValue(
        Device child,
        IEnumerable<DeviceTypeAttribute> typeAttributes,
        Func<string, bool> isField,
        out string? value)
    {
        var values = CanonicalizeValues(typeAttributes
            .Where(typeAttribute => typeAttribute.Attribute != null && isField(typeAttribute.Attribute.Name))
            .SelectMany(typeAttribute => child.GetCustomFieldValues()
                .CustomFieldValues(typeAttribute.Attribute!, FileManager)
                .Select(it => it.StringValue())));

        if (values.Count != 1)
        {
            value = null;
            return false;
        }

        value = values[0];
        return true;
    }

    /// <summary>
    /// Reads the set-number fields the same way, but counts only values that are long; any other
    /// value type is ignored. Equal numbers collapse through Distinct, and zero or several distinct
    /// numbers fail.
    /// </summary>
    private bool TryGetSetNumber(
        Device child,
        IEnumerable<DeviceTypeAttribute> typeAttributes,
        out long setNumber)
    {
        var values = typeAttributes
            .Where(typeAttribute =>
                typeAttribute.Attribute != null &&
                TorqueManagementConfiguration.IsSetNumberField(typeAttribute.Attribute.Name))
            .SelectMany(typeAttribute => child.GetCustomFieldValues()
                .CustomFieldValues(typeAttribute.Attribute!, FileManager)
                .Select(field => field.Value))
            .OfType<long>()
            .Distinct()
            .ToList();

        if (values.Count != 1)
        {
            setNumber = 0;
            return false;
        }

        setNumber = values[0];
        return true;
    }

    /// <summary>
    /// Drops blank strings and merges values that differ only in case. Each group keeps its
    /// ordinal-first spelling, so the result does not depend on input order: "ground" and "Ground"
    /// yield "Ground", since 'G' sorts before 'g'.
    /// </summary>
    private static List<string> CanonicalizeValues(IEnumerable<string> values)
    {
        return values
            .Where(it => !string.IsNullOrWhiteSpace(it))
            .GroupBy(it => it, StringComparer.OrdinalIgnoreCase)
            .Select(group => group.OrderBy(it => it, StringComparer.Ordinal).First())
            .ToList();
    }

    /// <summary>
    /// Only whole-string matches, ignoring case, are recognised; any other conductor value returns
    /// false, and the Conductor written to out is not used.
    /// </summary>
    private static bool TryGetCategory(string conductor, out SyntheticTerminationCategory category)
    {
        if (Matches(conductor, "Ground"))
        {
            category = SyntheticTerminationCategory.Ground;
            return true;
        }

        if (Matches(conductor, "Neutral"))
        {
            category = SyntheticTerminationCategory.Neutral;
            return true;
        }

        if (Matches(conductor, "A-Phase") || Matches(conductor, "B-Phase") || Matches(conductor, "C-Phase"))
        {
            category = SyntheticTerminationCategory.Conductor;
            return true;
        }

        category = SyntheticTerminationCategory.Conductor;
        return false;
    }

    /// <summary>
    /// An unknown category gets a matcher that accepts no field name, so the landing lookup then
    /// fails.
    /// </summary>
    private static Func<string, bool> GetLandingFieldMatcher(SyntheticTerminationCategory category) => category switch
    {
        SyntheticTerminationCategory.Conductor => TorqueManagementConfiguration.IsPhaseLandingTypeField,
        SyntheticTerminationCategory.Ground => TorqueManagementConfiguration.IsGroundLandingTypeField,
        SyntheticTerminationCategory.Neutral => TorqueManagementConfiguration.IsNeutralLandingTypeField,
        _ => _ => false
    };

    /// <summary>
    /// Bar landings are valid for every category, while breaker landings are valid only for phase
    /// conductors.
    /// </summary>
    private static bool TryGetLandingType(
        string landingValue,
        SyntheticTerminationCategory category,
        out SyntheticTerminationLandingType landingType)
    {
        if (Matches(landingValue, "1-Hole Bar"))
        {
            landingType = SyntheticTerminationLandingType.OneHole;
            return true;
        }

        if (Matches(landingValue, "2-Hole Bar"))
        {
            landingType = SyntheticTerminationLandingType.TwoHole;
            return true;
        }

        // Ground and neutral stop here, so a ground marked "Breaker Top" is rejected.
        if (category != SyntheticTerminationCategory.Conductor)
        {
            landingType = SyntheticTerminationLandingType.BreakerTop;
            return false;
        }

        if (Matches(landingValue, "Breaker Top"))
        {
            landingType = SyntheticTerminationLandingType.BreakerTop;
            return true;
        }

        if (Matches(landingValue, "Breaker Bottom"))
        {
            landingType = SyntheticTerminationLandingType.BreakerBottom;
            return true;
        }

        if (Matches(landingValue, "Breaker Left"))
        {
            landingType = SyntheticTerminationLandingType.BreakerLeft;
            return true;
        }

        if (Matches(landingValue, "Breaker Right"))
        {
            landingType = SyntheticTerminationLandingType.BreakerRight;
            return true;
        }

        landingType = SyntheticTerminationLandingType.BreakerTop;
        return false;
    }

    /// <summary>
    /// Values other than Top or Bottom fail, and the caller then drops the task.
    /// </summary>
    private static bool TryGetBarPosition(string barPositionValue, out SyntheticTerminationBarPosition barPosition)
    {
        if (Matches(barPositionValue, "Top"))
        {
            barPosition = SyntheticTerminationBarPosition.Top;
            return true;
        }

        if (Matches(barPositionValue, "Bottom"))
        {
            barPosition = SyntheticTerminationBarPosition.Bottom;
            return true;
        }

        barPosition = SyntheticTerminationBarPosition.Top;
        return false;
    }

    /// <summary>
    /// Compares the whole string without trimming, so " Top" with a leading space does not match
    /// "Top".
    /// </summary>
    private static bool Matches(string value, string expected) =>
        string.Equals(value, expected, StringComparison.OrdinalIgnoreCase);
}
