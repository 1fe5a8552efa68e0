/*
 * Base class for local asset edits: it copies an edited asset model onto a loaded Asset entity,
 * replaces its contract links, syncs custom field values and looks up the asset's device. Derived
 * actions pick the server action and snapshot types and call these helpers with their own
 * DataContext and cancellation token. The contract and custom field steps report each change
 * through the base class's TrackChanges and custom field helpers instead of saving.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Client.Utilities;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Data.Utility;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EntityUpdateType = LordaLin.Imms.Actions.Queue.EntityUpdateType;

namespace LordaLin.Imms.Actions
{
    public abstract class AssetEditLocalAction<TServerAction, TSnapshot> : EntityUpdateLocalAction<TSnapshot>
        where TServerAction : EntityEavEditAction<Asset_MDTO, AssetAttributeString_DTO, AssetAttributeLong_DTO, AssetAttributeDouble_DTO, AssetAttributeChoice_DTO, AssetAttributeDatetime_DTO, AssetAttributeFile_DTO>
        where TSnapshot : AssetEditSnapshot<TServerAction>
    {
        protected AssetEditLocalAction(
            IHasUserSession hasUserSession,
            IFileManager fileManager) : base(hasUserSession, fileManager)
        {

        }

        /// <summary>
        /// Virtual so derived actions can load the asset differently; by default the asset is
        /// fetched for update with its custom fields, keyed by the base class's EntityId.
        /// </summary>
        protected virtual Task<Asset> LoadAssetAsync(DataContext dc, CancellationToken ct)
            => dc.GetAssetForUpdateWithCustomFieldsAsync(EntityId, ct);

        protected async Task AssetEditModelContractsAsync(
            DbContext dc,
            AssetEditModel model,
            Asset asset,
            IMapper mapper,
            CancellationToken ct)
        {
            // A null contract list is treated as a broken model and throws; an empty list is valid
            // and clears every link.
            if (model.Contracts == null)
                throw new InvalidOperationException($"{nameof(AssetUpdateModel)}.{nameof(model.Contracts)}");

            // On edits, every existing link is reported as removed and the whole set is rebuilt
            // below, so contracts left unchanged show up as one Remove and one Add.
            if (!model.IsCreate && asset.Contracts != null && asset.Contracts.Any())
                asset.Contracts.ForAll(assetContract => TrackChanges(EntityUpdateType.Remove, assetContract));

            var contractIds = model.Contracts.GetIds().ToHashSet();
            var contracts = await dc.Set<Contract>().Where(it => contractIds.Contains(it.Id)).ToArrayAsync(ct);

            var assetContracts = new List<AssetContract>();
            foreach (var e in model.Contracts)
            {
                // Each link resolves its contract by primary key with FindAsync; an id that
                // matches no row gives a link whose Contract is null.
                assetContracts.Add(new AssetContract() 
                { 
                    Asset = asset, 
                    Contract = await dc.FindAsync<Contract>([e.Id], ct)
                });
            }

            // TrackChanges returns the entity it is passed, which lets the Add reporting happen
            // inside the Select that builds the new set.
            asset.Contracts = assetContracts
                .Select(it => TrackChanges(EntityUpdateType.Add, it))
                .ToObservableHashSet();
        }

        protected async Task UpdateAssetFromModel(DataContext dc, Asset asset, AssetEditModel model, CancellationToken ct)
        {
            // AssetModel and Status are dereferenced without a null check, so the model must carry
            // both; the four references after them may be null and then clear the field.
            asset.Model = await dc.FindAsync<AssetModel>([model.AssetModel.Id], ct);
            asset.State = await dc.FindAsync<AssetState>([model.Status.Id], ct);
            asset.Owner = model.Owner != null ? await dc.FindAsync<Organization>([model.Owner.Id], ct) : null;
            asset.Location = model.Location != null ? await dc.FindAsync<Location>([model.Location.Id], ct) : null;
            asset.ConditionCode = model.ConditionCode != null ? await dc.FindAsync<AssetConditionCode>([model.ConditionCode.Id], ct) : null;
            asset.AssignedTo = model.AssignedTo != null ? await dc.FindAsync<User>([model.AssignedTo.Id], ct) : null;

            // Empty strings are stored as null, so "" and a missing value persist the same way.
            asset.SerialNum = !string.IsNullOrEmpty(model.SerialNumber) ? model.SerialNumber : null;
            asset.Tag = !string.IsNullOrEmpty(model.Tag) ? model.Tag : null;
            asset.Manufactured = model.Manufactured;
            asset.Job = !string.IsNullOrEmpty(model.Job) ? model.Job : null;
            asset.CostCode = !string.IsNullOrEmpty(model.CostCode) ? model.CostCode : null;
            asset.Description = !string.IsNullOrEmpty(model.Description) ? model.Description : null;

            // Vendor and price come from the asset's existing Purchase, the other three from the
            // model. For example, a model with only PurchaseDate set makes Purchased true and
            // creates a Purchase. Clearing all three while the stored Purchase has no vendor or
            // price drops the Purchase, unless IsAssetPurchaseModified is set.
            asset.Purchased = asset.Purchase?.PurchaseVendor != null
                || !string.IsNullOrEmpty(model.PurchaseOrder)
                || asset.Purchase?.PurchasePrice != null
                || model.PurchaseDate != null
                || !string.IsNullOrEmpty(model.PurchaseNotes);

            if (asset.Purchased || model.IsAssetPurchaseModified)
            {
                asset.Purchase ??= new Purchase();
                asset.Purchase.PurchaseOrder = !string.IsNullOrEmpty(model.PurchaseOrder) ? model.PurchaseOrder : null;
                asset.Purchase.PurchaseDate = model.PurchaseDate;
                asset.Purchase.PurchaseNotes = !string.IsNullOrEmpty(model.PurchaseNotes) ? model.PurchaseNotes : null;
            }
            else
            {
                asset.Purchase = null;
            }

            asset.Name = AssetNameGenerator.Generate(model, false);
        }

        protected virtual async Task ProcessCustomFieldsAsync(DataContext dc, Asset asset, AssetEdit action, CancellationToken ct)
        {
            // When CustomFields is null the empty segment is used and all custom field work is
            // skipped.
            var customFields = CustomFields?.GroupTypeMap
                .SelectMany(it => it.Value)
                .ToArray();

            var fields = customFields ?? ArraySegment<CustomField>.Empty;
            if (fields.Any())
            {
                // File digests are pre-processed before any value is compared or written.
                await PreProcessCustomFieldFileDigestsAsync(dc, fields, false, ct);

                // Existing values are indexed by Uuid, and blank Uuids are excluded. If two values
                // share a Uuid, only the first one is kept.
                var m = asset.GetCustomFieldValues().Where(it => !string.IsNullOrWhiteSpace(it.Uuid))
                    .GroupBy(it => it.Uuid)
                    .Where(it => it.Any())
                    .ToDictionary(it => it.Key!, it => it.First());

                await UpdateCustomFieldsAsync(dc, m, fields, it => it.ToAssetAttributeValue(asset), ct);

                // The builder adds the processed fields to the server action. FileValues is then
                // replaced with GetNewFileValues, which is computed from the previous FileValues
                // and the fields.
                new AssetEditActionBuilder(action)
                    .AddRange(fields)
                    .Build();

                action.FileValues = GetNewFileValues(action.FileValues, fields);
            }
        }

        protected async Task<long> GetDeviceIdAsync(DataContext dc, CancellationToken ct)
        {
            // Returns 0 when no device references this asset.
            return await dc.Set<Device>().Where(it => it.AssetId == EntityId).Select(it => it.Id).FirstOrDefaultAsync(ct);
        }
    }
}
