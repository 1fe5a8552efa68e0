/*
 * Given one device, loads the attributes of its device type that carry a BoundToId, and optionally
 * the attributes they point to plus the stored values of one asset and of the device. Execute
 * looks up the device's type, fetches those attributes, maps each attribute id to its BoundToId,
 * and then picks one of four branches from IncludeAssetData and IncludeDeviceData. The two private
 * helpers run six value-table queries each, for choice, double, file, long, string and datetime
 * values, and merge the rows into one set. TrackEntities picks the tracking mode passed to the
 * attribute and value queries, and every return path logs the elapsed time.
 */
using System.Diagnostics;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using static LordaLin.Imms.Data.Extensions.DataEntityExtensions;
using static LordaLin.Imms.Diagnostics.Logging;
using static LordaLin.Imms.Utilities.StopwatchUtils;

namespace LordaLin.Imms.Actions;

public class GetDeviceBoundAttributesModelAction : IDataAction<DeviceBoundAttributesModel>
{
    /// <summary>
    /// Supplies the TypeName placeholder in the start and completion log messages, so all of them
    /// name this action the same way.
    /// </summary>
    private const string TypeName = nameof(GetDeviceBoundAttributesModelAction);
    private readonly ILogger logger = GetLogger<GetDeviceBoundAttributesModelAction>();
    
    public long AssetId { get; init; }
    public long DeviceId { get; init; }
    public bool IncludeAssetData { get; init; }
    public bool IncludeDeviceData { get; init; }
    public bool TrackEntities { get; init; }

    /// <summary>
    /// True gives Tracking, false gives NoTrackingWithIdentityResolution. The value is passed to
    /// WithChangeTrackingEnabled on the device attribute query and on every value query in both
    /// helpers.
    /// </summary>
    private ChangeTrackingType TrackingType =>
        TrackEntities
            ? ChangeTrackingType.Tracking
            : ChangeTrackingType.NoTrackingWithIdentityResolution;    

    public async Task<DeviceBoundAttributesModel> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        var totalStartTimestamp = Stopwatch.GetTimestamp();
        logger.LogInformation("Executing {TypeName} ...", TypeName);
        // FirstOrDefaultAsync yields null both when no device has DeviceId and when the device's
        // TypeId is null. Both cases fall into the empty-model branch below.
        var typeId = await dc.Set<Device>().Where(it => it.Id == DeviceId)
            .Select(it => it.TypeId)
            .FirstOrDefaultAsync(ct);

        if (typeId is null)
        {
            logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName,
                totalStartTimestamp.GetElapsedTime());
            return DeviceBoundAttributesModel.CreateEmpty();
        }

        // Attributes are reached through the DeviceTypeAttribute link rows for the device's type,
        // and only those with a BoundToId are kept. The hash set removes an attribute that comes
        // back more than once.
        var deviceAttributes = await dc.Set<DeviceTypeAttribute>()
            .Include(it => it.Attribute)
            .Where(it => it.Attribute.BoundToId.HasValue && it.DeviceTypeId == typeId.Value)
            .Select(it => it.Attribute)
            .WithChangeTrackingEnabled(TrackingType)
            .ToHashSetAsync(ct);

        // A device type whose attributes have no BoundToId ends up with the same empty model as a
        // missing device.
        if (deviceAttributes.Count == 0)
        {
            logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName,
                totalStartTimestamp.GetElapsedTime());
            return DeviceBoundAttributesModel.CreateEmpty();
        }

        // Keys are device attribute ids and values are their BoundToId. For example, attributes
        // {Id 10 → 3, Id 11 → 3} give the map {10: 3, 11: 3}, and the asset id set built from
        // Values is {3}. Several device attributes can point at one asset attribute.
        var deviceAssetAttributeIdMap = deviceAttributes
            .Where(it => it.BoundToId.HasValue)
            .ToDictionary(it => it.Id, it => it.BoundToId!.Value);

        // Early return cases for performance optimization

        // Case 1: No additional data requested - just return the entity mapping
        if (!IncludeAssetData && !IncludeDeviceData)
        {
            // Neither flag is set, so only the id map is filled. Both attribute sets and both
            // value sets stay empty, and no further queries run.
            var deviceAssetAttributeMapOnlyModel = new DeviceBoundAttributesModel(
                deviceAssetAttributeIdMap,
                [],
                [],
                [],
                []);

            logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName,
                totalStartTimestamp.GetElapsedTime());

            return deviceAssetAttributeMapOnlyModel;
        }

        // Case 2: Only need device data (no asset attributes)
        if (IncludeDeviceData && !IncludeAssetData)
        {
            // The device value lookup is filtered by the map keys, which are the device attribute
            // ids, and by DeviceId. The device attributes loaded above fill the fourth argument,
            // and both asset slots stay empty.
            var deviceAssetAttributesModelDeviceOnly = new DeviceBoundAttributesModel(
                deviceAssetAttributeIdMap, [], [], deviceAttributes,
                await GetDeviceCustomFieldsAsync(
                    dc, DeviceId, deviceAssetAttributeIdMap.Keys.ToHashSet(), ct));

            logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName,
                totalStartTimestamp.GetElapsedTime());

            return deviceAssetAttributesModelDeviceOnly;
        }

        // Case 3: Only need asset data (no device attributes)
        if (IncludeAssetData && !IncludeDeviceData)
        {
            // The map values, deduplicated, are the asset attribute ids. They filter both the
            // AssetAttribute rows and the asset value tables.
            var assetAttributeIdsAssetData = deviceAssetAttributeIdMap.Values.ToHashSet();
            var assetAttributesResults = await dc.Set<AssetAttribute>()
                .Where(it => assetAttributeIdsAssetData.Contains(it.Id))
                .ToHashSetAsync(ct);

            // Asset values are filtered by AssetId, the action's input, not by anything derived
            // from the device.
            var assetCustomFieldsResults =
                await GetAssetCustomFieldsAsync(dc, AssetId, assetAttributeIdsAssetData, ct);

            // Return model with only asset data
            var deviceAssetAttributesModelAssetOnly = new DeviceBoundAttributesModel(
                deviceAssetAttributeIdMap,
                assetAttributesResults,
                assetCustomFieldsResults,
                [],
                []);

            logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName,
                totalStartTimestamp.GetElapsedTime());

            return deviceAssetAttributesModelAssetOnly;
        }

        // Case 4: Need both device and asset data
        // Get asset attribute IDs (only if needed)
        var assetAttributeIds = IncludeAssetData
            ? deviceAssetAttributeIdMap.Values.ToHashSet()
            : [];

        // Both flags are set when control reaches here. The asset attribute, asset value and
        // device value lookups are awaited one after another because they share one DataContext,
        // and EF Core does not allow concurrent operations on a single context.
        var assetAttributes = await dc.Set<AssetAttribute>()
            .Where(it => assetAttributeIds.Contains(it.Id))
            .ToHashSetAsync(ct);

        // The asset values use the asset ids from the map values, and the device values use the
        // device ids from the map keys. The two sets therefore cover different attribute ids.
        var assetCustomFields = await GetAssetCustomFieldsAsync(dc, AssetId, assetAttributeIds, ct);
        var deviceCustomFields =
            await GetDeviceCustomFieldsAsync(dc, DeviceId, deviceAssetAttributeIdMap.Keys.ToHashSet(), ct);

        // Final model construction
        var deviceAssetAttributesModel = new DeviceBoundAttributesModel(
            deviceAssetAttributeIdMap,
            assetAttributes,
            assetCustomFields,
            deviceAttributes,
            deviceCustomFields);

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName,
            totalStartTimestamp.GetElapsedTime());

        return deviceAssetAttributesModel;
    }

    /// <summary>
    /// Each value query keeps rows whose AssetId matches, whose AttributeId is non-null and whose
    /// AttributeId is in attributeIds. The six result groups are unioned into one set, so an empty
    /// attributeIds, or an asset with no values, returns an empty set rather than null.
    /// </summary>
    private async Task<HashSet<IEavValue>> GetAssetCustomFieldsAsync(
        DataContext dc,
        long assetId,
        HashSet<long> attributeIds,
        CancellationToken ct)
    {
        var eavResults = new HashSet<IEavValue>();

        // The inner join pairs each choice value row with the AttributeChoice whose Id equals its
        // ValueId, so a row with no matching choice is not returned. The pairs are materialised
        // first, and the projection then runs in memory.
        var choiceResults = (await dc.Set<AssetAttributeChoice>()
            .Join(
                dc.Set<AttributeChoice>(),
                attributeChoice => attributeChoice.ValueId,
                value => value.Id,
                (attributeChoice, value) => new { attributeChoice, value })
            .Where(it =>
                it.attributeChoice.AssetId == assetId &&
                it.attributeChoice.AttributeId!.HasValue &&
                attributeIds.Contains(it.attributeChoice.AttributeId!.Value))
            .Select(it => new { attributeChoice = it.attributeChoice, value = it.value })
            .WithChangeTrackingEnabled(TrackingType)
            .ToHashSetAsync(ct))
            .Select(it =>
            {
                // Attaches the joined choice to the value row, so callers can read it without
                // another query. This lazy Select runs only when UnionWith below enumerates it.
                it.attributeChoice.Value = it.value;
                return it.attributeChoice;
            });

        // Rows are added using the element type's own equality, so a row equal to one already in
        // the set is dropped.
        eavResults.UnionWith(choiceResults);

        // Double, long, string and datetime values hold their value on the row, so these queries
        // need no join.
        var doubleResults = await dc.Set<AssetAttributeDouble>()
            .Where(it =>
                it.AssetId == assetId &&
                it.AttributeId!.HasValue &&
                attributeIds.Contains(it.AttributeId!.Value))
            .WithChangeTrackingEnabled(TrackingType)
            .ToHashSetAsync(ct);

        eavResults.UnionWith(doubleResults);

        // Uses the same join-then-assign pattern as the choices, pairing ValueId with a
        // FileMetaData row. A file value whose metadata row is missing is left out.
        var fileResults = (await dc.Set<AssetAttributeFile>()
            .Join(
                dc.Set<FileMetaData>(),
                attributeFile => attributeFile.ValueId,
                value => value.Id,
                (attributeFile, value) => new { attributeFile, value })
            .Where(it =>
                it.attributeFile.AssetId == assetId &&
                it.attributeFile.AttributeId!.HasValue &&
                attributeIds.Contains(it.attributeFile.AttributeId!.Value))
            .Select(it => new { attributeFile = it.attributeFile, value = it.value })
            .WithChangeTrackingEnabled(TrackingType)
            .ToHashSetAsync(ct))
            .Select(it =>
            {
                // Runs when UnionWith enumerates the projection, after the join has been
                // materialised.
                it.attributeFile.Value = it.value;
                return it.attributeFile;
            });

        eavResults.UnionWith(fileResults);

        var longResults = await dc.Set<AssetAttributeLong>()
            .Where(it =>
                it.AssetId == assetId &&
                it.AttributeId!.HasValue &&
                attributeIds.Contains(it.AttributeId!.Value))
            .WithChangeTrackingEnabled(TrackingType)
            .ToHashSetAsync(ct);

        eavResults.UnionWith(longResults);

        var stringResults = await dc.Set<AssetAttributeString>()
            .Where(it =>
                it.AssetId == assetId &&
                it.AttributeId!.HasValue &&
                attributeIds.Contains(it.AttributeId!.Value))
            .WithChangeTrackingEnabled(TrackingType)
            .ToHashSetAsync(ct);

        eavResults.UnionWith(stringResults);

        var dateTimeResults = await dc.Set<AssetAttributeDatetime>()
            .Where(it =>
                it.AssetId == assetId &&
                it.AttributeId!.HasValue &&
                attributeIds.Contains(it.AttributeId!.Value))
            .WithChangeTrackingEnabled(TrackingType)
            .ToHashSetAsync(ct);

        eavResults.UnionWith(dateTimeResults);

        return eavResults;
    }

    /// <summary>
    /// Mirrors the asset helper against the six device value tables, filtered by DeviceId. The
    /// attributeIds passed in here are device attribute ids, the map keys, not the BoundToId
    /// values.
    /// </summary>
    private async Task<HashSet<IEavValue>> GetDeviceCustomFieldsAsync(
        DataContext dc,
        long deviceId,
        HashSet<long> attributeIds,
        CancellationToken ct)
    {
        var eavResults = new HashSet<IEavValue>();

        // As on the asset side, choice rows are inner-joined to AttributeChoice on ValueId.
        // Unmatched rows are dropped and the choice is assigned to Value after materialisation.
        var choiceResults = (await dc.Set<DeviceAttributeChoice>()
            .Join(
                dc.Set<AttributeChoice>(),
                attributeChoice => attributeChoice.ValueId,
                value => value.Id,
                (attributeChoice, value) => new { attributeChoice, value })
            .Where(it =>
                it.attributeChoice.DeviceId == deviceId &&
                it.attributeChoice.AttributeId!.HasValue &&
                attributeIds.Contains(it.attributeChoice.AttributeId!.Value))
            .Select(it => new { attributeChoice = it.attributeChoice, value = it.value })
            .WithChangeTrackingEnabled(TrackingType)
            .ToHashSetAsync(ct))
            .Select(it =>
            {
                it.attributeChoice.Value = it.value;
                return it.attributeChoice;
            });

        eavResults.UnionWith(choiceResults);

        var doubleResults = await dc.Set<DeviceAttributeDouble>()
            .Where(it =>
                it.DeviceId == deviceId &&
                it.AttributeId!.HasValue &&
                attributeIds.Contains(it.AttributeId!.Value))
            .WithChangeTrackingEnabled(TrackingType)
            .ToHashSetAsync(ct);

        eavResults.UnionWith(doubleResults);

        // File rows are joined to FileMetaData in the same way, and Value is set in memory when
        // UnionWith enumerates them.
        var fileResults = (await dc.Set<DeviceAttributeFile>()
            .Join(
                dc.Set<FileMetaData>(),
                attributeFile => attributeFile.ValueId,
                value => value.Id,
                (attributeFile, value) => new { attributeFile, value })
            .Where(it =>
                it.attributeFile.DeviceId == deviceId &&
                it.attributeFile.AttributeId!.HasValue &&
                attributeIds.Contains(it.attributeFile.AttributeId!.Value))
            .Select(it => new { attributeFile = it.attributeFile, value = it.value })
            .WithChangeTrackingEnabled(TrackingType)
            .ToHashSetAsync(ct))
            .Select(it =>
            {
                it.attributeFile.Value = it.value;
                return it.attributeFile;
            });

        eavResults.UnionWith(fileResults);

        var longResults = await dc.Set<DeviceAttributeLong>()
            .Where(it =>
                it.DeviceId == deviceId &&
                it.AttributeId!.HasValue &&
                attributeIds.Contains(it.AttributeId!.Value))
            .WithChangeTrackingEnabled(TrackingType)
            .ToHashSetAsync(ct);

        eavResults.UnionWith(longResults);

        var stringResults = await dc.Set<DeviceAttributeString>()
            .Where(it =>
                it.DeviceId == deviceId &&
                it.AttributeId!.HasValue &&
                attributeIds.Contains(it.AttributeId!.Value))
            .WithChangeTrackingEnabled(TrackingType)
            .ToHashSetAsync(ct);

        eavResults.UnionWith(stringResults);

        var dateTimeResults = await dc.Set<DeviceAttributeDatetime>()
            .Where(it =>
                it.DeviceId == deviceId &&
                it.AttributeId!.HasValue &&
                attributeIds.Contains(it.AttributeId!.Value))
            .WithChangeTrackingEnabled(TrackingType)
            .ToHashSetAsync(ct);

        eavResults.UnionWith(dateTimeResults);

        // The set holds rows of up to six concrete types, which callers tell apart only through
        // IEavValue.
        return eavResults;
    }
}
