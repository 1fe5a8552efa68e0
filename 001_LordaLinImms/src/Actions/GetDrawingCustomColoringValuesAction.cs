/*
 * Builds the legend entries that color a drawing's devices by device type, by custom field value,
 * by location or by category, and looks only at devices in DeviceIds. Execute picks one resolver
 * from Option.ColoringType. Each resolver returns a header entry that covers every matched device,
 * then one entry per group, with colors taken in turn from the shared palette. The custom field
 * resolver also adds a transparent "no value" entry. Last, the first entry gets a map that links
 * each device id to its group number and color.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Graphics;
using System.Diagnostics;

namespace LordaLin.Imms.Actions;

/// <summary>
/// Option must be set before Execute runs; the device ids it filters on come from DeviceIdsisn't in
/// this class, they come from DeviceListAction.
/// </summary>
public class GetDrawingCustomColoringValuesAction : DeviceListAction, IDataAction<List<DrawingCustomColoringValueModel>> {
    private const string TypeName = nameof(GetDrawingCustomColoringValuesAction);

    private readonly ILogger logger = Logging.GetLogger<GetDrawingCustomColoringValuesAction>();

    public DrawingCustomColoringOption Option { get; init; }

    /// <summary>
    /// Returns an empty list only when the custom field resolver finds no attribute or no
    /// queryable. In that case no device color map is attached.
    /// </summary>
    public async Task<List<DrawingCustomColoringValueModel>> Execute(DataContext dc, CancellationToken ct = default) {
        ArgumentNullException.ThrowIfNull(dc);
        // The Option check comes before timing and logging, so a missing option throws before
        // anything is logged.
        if (Option == null)
            throw new InvalidOperationException(nameof(Option));

        var totalWatchStartTimestamp = Stopwatch.GetTimestamp();
        logger.LogInformation("Executing {TypeName} ...", TypeName);

        // Any coloring type other than the four handled here throws instead of returning an empty
        // legend.
        List<DrawingCustomColoringValueModel> models = Option.ColoringType switch {
            DrawingCustomColoringType.DeviceType => await ResolveModelsForDeviceTypeAsync(dc, ct),
            DrawingCustomColoringType.CustomField => await ResolveModelsForCustomFieldsAsync(dc, ct),
            DrawingCustomColoringType.Location => await ResolveModelsForLocationAsync(dc, ct),
            DrawingCustomColoringType.Category => await ResolveModelsForCategoryAsync(dc, ct),
            _ => throw new ArgumentOutOfRangeException(nameof(Option.ColoringType)),
        };

        var firstModel = models.FirstOrDefault();
        if (firstModel != null) {
            // Only the header entry carries the full device-to-color map. The per-group entries
            // keep their own DeviceIds sets.
            firstModel.AllDeviceColors = CreateAllDeviceColorsMap(models);
        }

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));
        return models;
    }

    /// <summary>
    /// Because of the inner join, devices whose TypeId matches no DeviceType get no entry at all,
    /// not even in the header.
    /// </summary>
    private async Task<List<DrawingCustomColoringValueModel>> ResolveModelsForDeviceTypeAsync(DbContext dc, CancellationToken ct = default) {
        // The groups are sorted by type name inside the query, and each group's device ids are
        // collected into a set.
        var dictionary = await dc.Set<Device>()
            .Join(
                dc.Set<DeviceType>(),
                device => device.TypeId,
                deviceType => deviceType.Id,
                (device, deviceType) => new { DeviceId = device.Id, DeviceType = deviceType })
            .Where(it => DeviceIds.Contains(it.DeviceId))
            .GroupBy(it => it.DeviceType)
            .OrderBy(it => it.Key.Name)
            .Select(
                it => new {
                    it.Key,
                    Value = it.Select(d => d.DeviceId).ToHashSet(),
                })
            .AsNoTracking()
            .ToDictionaryAsync(it => it.Key, it => it.Value, ct);
        var allIds = dictionary.Values.SelectMany(it => it).ToHashSet();

        // The header has the same completed and total counts, because it covers every grouped
        // device. Each group entry uses that same total, so a group of 3 out of 10 devices shows 3
        // of 10.
        var models = new List<DrawingCustomColoringValueModel>() {
            new() {
                Indented = false,
                Name = AppResources.Type,
                DeviceIds = allIds,
                CompletedItemsCount = allIds.Count,
                TotalItemsCount = allIds.Count,
            },
        };
        // One palette enumerator is shared by all groups, so the colors follow the group order and
        // start again at the first color when the palette runs out.
        using var paletteEnumerator = DrawingColorPaletteUtils.PaletteColors.GetEnumerator();
        models.AddRange(dictionary.Select(
            pair => new DrawingCustomColoringValueModel() {
                Name = pair.Key.Name,
                StatusColor = GetNext(paletteEnumerator),
                DeviceIds = pair.Value,
                CompletedItemsCount = pair.Value.Count,
                TotalItemsCount = allIds.Count,
            }));
        return models;
    }

    private async Task<List<DrawingCustomColoringValueModel>> ResolveModelsForCustomFieldsAsync(DataContext dc, CancellationToken ct = default) {
        // An attribute id of zero means no custom field was chosen, so it counts as a setup error,
        // not as an empty result.
        if (Option.CustomFieldAttributeId == 0)
            throw new InvalidOperationException(nameof(Option.CustomFieldAttributeId));

        var attribute = await dc.Set<EavAttribute>().FirstOrDefaultAsync(it => it.Id == Option.CustomFieldAttributeId, ct);
        if (attribute == null)
            return [];

        // When no queryable is returned for the attribute's datatype, that datatype cannot be
        // grouped here, so the legend stays empty.
        var queryable = GetDeviceAttributeQueryableFromDatatype(dc, attribute);
        if (queryable == null)
            return [];

        // Finds the device types that carry this attribute. Only devices of those types can hold a
        // value for it.
        var deviceTypeIds = await dc.Set<DeviceTypeAttribute>()
            .Where(it => it.DeviceTypeId != null && it.AttributeId != null && it.AttributeId == Option.CustomFieldAttributeId)
            .Select(it => it.DeviceTypeId!.Value)
            .ToHashSetAsync(ct);
        var deviceIdsInType = await dc.Set<Device>()
            .Where(it => DeviceIds.Contains(it.Id) && it.TypeId != null && deviceTypeIds.Contains(it.TypeId.Value))
            .Select(it => it.Id)
            .ToHashSetAsync(ct);

        // The rows are loaded first and grouped in memory, because GroupByValue is ordinary C# and
        // cannot be turned into SQL.
        var dictionary = (await queryable
            .Where(it => it.AttributeId == Option.CustomFieldAttributeId && it.DeviceId != null && deviceIdsInType.Contains(it.DeviceId.Value))
            .AsNoTracking()
            .ToListAsync(ct))
            .GroupBy(it => GroupByValue(attribute, it.Value))
            .OrderBy(it => it.Key)
            .Select(
                it => new {
                    it.Key,
                    Ids = it.Select(d => d.DeviceId!.Value).ToHashSet(),
                })
            .ToDictionary(it => it.Key, it => it.Ids);
        var allIds = dictionary.Values.SelectMany(it => it).ToHashSet();
        // Devices of a linked type that have no stored value for the attribute. They make up the
        // "no value" entry.
        var allIdsInType = deviceIdsInType.Except(allIds).ToHashSet();

        // Unlike the other resolvers, this header counts every device of a linked type, with or
        // without a value. So the group entries plus the "no value" entry add up to this total.
        var models = new List<DrawingCustomColoringValueModel>() {
            new() {
                Indented = false,
                Name = attribute.Name,
                DeviceIds = deviceIdsInType,
                CompletedItemsCount = deviceIdsInType.Count,
                TotalItemsCount = deviceIdsInType.Count,
            },
        };
        using var paletteEnumerator = DrawingColorPaletteUtils.PaletteColors.GetEnumerator();
        models.AddRange(dictionary.Select(
            pair => new DrawingCustomColoringValueModel() {
                Name = pair.Key.ToString(),
                StatusColor = GetNext(paletteEnumerator),
                DeviceIds = pair.Value,
                CompletedItemsCount = pair.Value.Count,
                TotalItemsCount = deviceIdsInType.Count,
            }));
        // Uses Colors.Transparent, so devices with no value get a group number in the color map
        // but show no visible color.
        models.Add(new DrawingCustomColoringValueModel() {
            Name = AppResources.NoValue,
            StatusColor = Colors.Transparent.ToInt(),
            DeviceIds = allIdsInType,
            CompletedItemsCount = allIdsInType.Count,
            TotalItemsCount = deviceIdsInType.Count,
        });
        return models;
    }

    private async Task<List<DrawingCustomColoringValueModel>> ResolveModelsForLocationAsync(DbContext dc, CancellationToken ct = default) {
        // Devices with no location are filtered out, and the groups are sorted by the location's
        // SortName, not by its displayed Name.
        var dictionary = await dc.Set<Device>()
            .Include(it => it.Location)
            .Where(it => DeviceIds.Contains(it.Id) && it.Location != null)
            .GroupBy(it => it.Location)
            .OrderBy(it => it.Key!.SortName)
            .Select(
                it => new {
                    it.Key,
                    Value = it.Select(d => d.Id).ToHashSet(),
                })
            .AsNoTracking()
            .ToDictionaryAsync(it => it.Key!, it => it.Value, ct);
        var allIds = dictionary.Values.SelectMany(it => it).ToHashSet();

        var models = new List<DrawingCustomColoringValueModel>() {
            new() {
                Indented = false,
                Name = AppResources.Location,
                DeviceIds = allIds,
                CompletedItemsCount = allIds.Count,
                TotalItemsCount = allIds.Count,
            },
        };
        using var paletteEnumerator = DrawingColorPaletteUtils.PaletteColors.GetEnumerator();
        models.AddRange(dictionary.Select(
            pair => new DrawingCustomColoringValueModel() {
                Name = pair.Key.Name,
                StatusColor = GetNext(paletteEnumerator),
                DeviceIds = pair.Value,
                CompletedItemsCount = pair.Value.Count,
                TotalItemsCount = allIds.Count,
            }));
        return models;
    }

    private async Task<List<DrawingCustomColoringValueModel>> ResolveModelsForCategoryAsync(DataContext dc, CancellationToken ct = default) {
        // Devices whose type has no DeviceClass are left out. The groups are sorted by the class
        // value, and each group's name is that value's ToString.
        var dictionary = await dc.Set<Device>()
            .Join(
                dc.Set<DeviceType>(),
                device => device.TypeId,
                deviceType => deviceType.Id,
                (device, deviceType) => new { DeviceId = device.Id, DeviceType = deviceType })
            .Where(it => DeviceIds.Contains(it.DeviceId) && it.DeviceType != null && it.DeviceType.DeviceClass != null)
            .GroupBy(it => it.DeviceType.DeviceClass!.Value)
            .OrderBy(it => it.Key)
            .Select(
                it => new {
                    it.Key,
                    Value = it.Select(d => d.DeviceId).ToHashSet(),
                })
            .AsNoTracking()
            .ToDictionaryAsync(it => it.Key, it => it.Value, ct);
        var allIds = dictionary.Values.SelectMany(it => it).ToHashSet();

        var models = new List<DrawingCustomColoringValueModel>() {
            new() {
                Indented = false,
                Name = AppResources.Category,
                DeviceIds = allIds,
                CompletedItemsCount = allIds.Count,
                TotalItemsCount = allIds.Count,
            },
        };
        using var paletteEnumerator = DrawingColorPaletteUtils.PaletteColors.GetEnumerator();
        models.AddRange(dictionary.Select(
            pair => new DrawingCustomColoringValueModel() {
                Name = pair.Key.ToString(),
                StatusColor = GetNext(paletteEnumerator),
                DeviceIds = pair.Value,
                CompletedItemsCount = pair.Value.Count,
                TotalItemsCount = allIds.Count,
            }));
        return models;
    }

    /// <summary>
    /// Skips the header entry and numbers the remaining entries from 1 in list order. For example,
    /// entries [header, A, B] give A's devices group 1 and B's devices group 2.
    /// </summary>
    private static Dictionary<long, DrawingCustomColoringGroupModel> CreateAllDeviceColorsMap(IEnumerable<DrawingCustomColoringValueModel> models) {
        var dictionary = new Dictionary<long, DrawingCustomColoringGroupModel>();
        var groupId = 1;
        foreach (var model in models.Skip(1)) {
            foreach (var id in model.DeviceIds) {
                // TryAdd keeps the first group a device was put in. A device id that appears again
                // in a later entry keeps its earlier group and color.
                dictionary.TryAdd(id, new() {
                    GroupId = groupId,
                    ArgbColor = model.StatusArgbColor,
                });
            }
            groupId++;
        }
        return dictionary;
    }

    private static object GroupByValue(EavAttribute attribute, object? value) {
        // Turns a raw attribute value into the key used to group devices. For Boolean, only a
        // value equal to the boxed long 1 counts as yes; null and every other value count as no.
        // Long, Double and Counter values are grouped by their raw boxed value. Dates are grouped
        // by their formatted text, so two datetimes that format the same end up in one group.
        return attribute.Datatype switch {
            EavDatatype.Boolean => value?.Equals(1L) == true ? AppResources.YesInternal : AppResources.NoInternal,
            EavDatatype.Long => value!,
            EavDatatype.Choice => (value as AttributeChoice)?.Value ?? string.Empty,
            EavDatatype.Date => value is DateTime date ? date.ToString(AppConstants.DateFormat) : string.Empty,
            EavDatatype.Datetime => value is DateTime datetime ? datetime.ToString(AppConstants.DateTimeFormat12Hour) : string.Empty,
            EavDatatype.Double => value!,
            EavDatatype.Counter => value!,
            EavDatatype.Email => value as string ?? string.Empty,
            EavDatatype.Phone => value as string ?? string.Empty,
            EavDatatype.String => value as string ?? string.Empty,
            EavDatatype.Url => value as string ?? string.Empty,
            _ => throw new ArgumentOutOfRangeException(nameof(attribute)),
        };
    }

    /// <summary>
    /// Moves to the next palette color. At the end it calls Reset and then takes the first color,
    /// so with three colors and five groups the order is 1, 2, 3, 1, 2.
    /// </summary>
    private static int GetNext(IEnumerator<int> enumerator) {
        if (enumerator.MoveNext())
            return enumerator.Current;

        enumerator.Reset();
        _ = enumerator.MoveNext();
        return enumerator.Current;
    }
}
