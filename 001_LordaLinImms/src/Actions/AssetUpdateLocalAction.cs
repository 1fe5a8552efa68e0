/*
 * Local half of an asset update: it records an AssetUpdate against the asset and builds the DTO to
 * upload. UpdateLocalEntityUpdate fills and tracks the new entity, maps it, trims the DTO down to
 * an asset reference and attaches files. ProcessCustomFieldsAsync writes edited custom field
 * values onto the asset and copies them into the client action. Derived actions call these helpers
 * and can override the asset loader and the custom field step. GetDeviceIdAsync finds a device
 * linked to the same entity id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Client.Utilities;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using EntityUpdateType = LordaLin.Imms.Actions.Queue.EntityUpdateType;

namespace LordaLin.Imms.Actions;

public abstract class AssetUpdateLocalAction<TServerAction, TSnapshot>(IHasUserSession hasUserSession, IFileManager fileManager) 
    : EntityUpdateLocalAction<TSnapshot>(hasUserSession, fileManager)
    where TServerAction : EntityUpdateAction<Asset_MDTO, AssetAttributeString_DTO, AssetAttributeLong_DTO,
        AssetAttributeDouble_DTO, AssetAttributeChoice_DTO, AssetAttributeDatetime_DTO, AssetAttributeFile_DTO, AssetUpdate_DTO>
    where TSnapshot : AssetUpdateSnapshot<TServerAction>
{
    /// <summary>
    /// Loads the asset named by EntityId with its custom fields; it is virtual so a subclass can
    /// load it differently.
    /// </summary>
    protected virtual Task<Asset> LoadAssetAsync(DataContext dc, CancellationToken ct) => 
        AssetQueries.GetAssetForUpdateWithCustomFieldsAsync(dc, EntityId, ct);

    protected async Task<AssetUpdate_DTO> UpdateLocalEntityUpdate(DataContext dc, Asset asset, Data.Entities.AssetUpdate assetUpdate, AssetUpdateModel model, User user, IMapper mapper, DateTime date, CancellationToken ct)
    {
        assetUpdate.Asset = asset;
        // EffectiveTime and Created both take the same date passed in by the caller.
        assetUpdate.EffectiveTime = date;
        // A fresh Uuid on every call, so two updates built from one model become distinct records.
        assetUpdate.Uuid = Guid.NewGuid().ToString();
        assetUpdate.Created = date;
        assetUpdate.CreatedBy = user;
        assetUpdate.Description = model.Description;
        // Registers the new update as an addition with the base class's change tracking before it
        // is mapped.
        TrackChanges(EntityUpdateType.Add, assetUpdate);

        //whatever we're posting back to the server, we can leave off all the local stuff
        var assetUpdateDto = mapper.Map<AssetUpdate_DTO>(assetUpdate);
        // The server only needs to know which asset this is; if the asset has no SyncId yet, the
        // Id sent is 0.
        assetUpdateDto.Asset = new Asset_DTO { Id = asset.SyncId.GetValueOrDefault(), ReferenceOnly = true };
        mapper.Reset();
        // Files are attached after the asset reference is set, using the mapper after its reset.
        await AddUpdateFilesAsync(dc, mapper, assetUpdate, assetUpdateDto, model.Files, ct);

        /*
         * Set empty lists to null.
         * The mapper will still have created
         * these lists for record-keeping purposes,
         * but we don't need to upload them if they're
         * empty.
         */
        if (assetUpdateDto.Activities != null && !assetUpdateDto.Activities.Any())
            assetUpdateDto.Activities = null;
        if (assetUpdateDto.MaterialUsages != null && !assetUpdateDto.MaterialUsages.Any())
            assetUpdateDto.MaterialUsages = null;
        if (assetUpdateDto.MiscellaneousUsages != null && !assetUpdateDto.MiscellaneousUsages.Any())
            assetUpdateDto.MiscellaneousUsages = null;

        return assetUpdateDto;
    }
    /// <summary>
    /// Does nothing when CustomFields is null or holds no fields, because the flattened array is
    /// then empty.
    /// </summary>
    protected virtual async Task ProcessCustomFieldsAsync(DataContext dc, Asset asset, Client.AssetUpdate action,
        CancellationToken ct)
    {
        var entityCfVals = asset.GetCustomFieldValues();
        var customFields = CustomFields?.GroupTypeMap.SelectMany(it => it.Value).ToArray() ?? [];
        if (customFields.Any())
        {
            await PreProcessCustomFieldFileDigestsAsync(dc, customFields, false, ct);
            // Current values are keyed by Uuid: blank Uuids are dropped, and if two values share a
            // Uuid only the first is kept, so ToDictionary never meets a duplicate key.
            var updatedCustomFields = entityCfVals
                .Where(it => !string.IsNullOrWhiteSpace(it.Uuid))
                .GroupBy(it => it.Uuid!)
                .Where(it => it.Any())
                .ToDictionary(it => it.Key, it => it.First());
            // Each field is converted to an asset attribute value bound to this asset.
            await UpdateCustomFieldsAsync(dc, updatedCustomFields, customFields, it => it.ToAssetAttributeValue(asset), ct);
            // Adds the same processed fields to the outgoing client action.
            new AssetUpdateActionBuilder(action).AddRange(customFields).Build();
            // FileValues is replaced with the result computed from the action's current file
            // values and the fields.
            action.FileValues = GetNewFileValues<AssetAttributeFile_DTO>(action.FileValues, customFields);
        }
    }
    /// <summary>
    /// Returns the id of a device whose AssetId equals EntityId, or 0 when none exists; no ordering
    /// is applied if several match.
    /// </summary>
    protected async Task<long> GetDeviceIdAsync(DataContext dc, CancellationToken ct) => await dc.Set<Device>()
        .Where(it => it.AssetId == EntityId)
        .Select(it => it.Id)
        .FirstOrDefaultAsync(ct);
}
