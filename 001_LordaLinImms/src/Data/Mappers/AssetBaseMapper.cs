/*
 * Converts an asset's shared fields between the AssetBase entity and AssetBase_DTO. Each direction
 * first runs HierarchicalObjectMapper for the inherited fields. Scalar values are then copied
 * directly, and every related object or collection is sent through the supplied IMapper. The
 * directions differ for Lease, Purchase and Warranty: the entity-bound mapping gives the mapper
 * the entity's current instance as the target, while the DTO-bound mapping asks for new DTO
 * objects. The AssetUpdate alias makes LastUpdate map to the type in LordaLin.Imms.Data.Entities.
 */
#nullable enable

using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using AssetUpdate = LordaLin.Imms.Data.Entities.AssetUpdate;

namespace LordaLin.Imms.Data.Mappers
{
    internal static class AssetBaseMapper
    {
        internal static AssetBase Map(AssetBase_DTO input, AssetBase output, IMapper mapper)
        {
            // Runs before the asset-specific assignments, so any property both set ends with the
            // value assigned in this method.
            HierarchicalObjectMapper.Map(input, output, mapper);

            // Single-type Map calls produce a new related object from the DTO reference, and the
            // assignment replaces whatever object output held before.
            output.AssignedTo = mapper.Map<User>(input.AssignedTo);
            output.ConditionCode = mapper.Map<AssetConditionCode>(input.ConditionCode);
            output.ConfirmBy = mapper.Map<User>(input.ConfirmBy);
            output.Confirmed = input.Confirmed;
            output.CostCode = input.CostCode;
            output.Created = input.Created;
            output.CreatedBy = mapper.Map<User>(input.CreatedBy);
            // Devices stays null when the DTO has none instead of becoming an empty set; otherwise
            // each device is mapped and gathered into an observable hash set.
            output.Devices = input.Devices?.Map<Device>(mapper).ToObservableHashSet();
            output.Expires = input.Expires;
            output.Job = input.Job;
            output.LastModified = input.LastModified;
            output.LastStateUpdate = mapper.Map<AssetStateUpdateRecord>(input.LastStateUpdate);
            output.LastUpdate = mapper.Map<AssetUpdate>(input.LastUpdate);

            // The entity's current Lease is passed as the destination object. The null-forgiving
            // operator only silences the compiler and does no runtime check, so a null Lease still
            // reaches the mapper.
            output.Lease = mapper.Map<Lease_DTO, Lease>(input.Lease, output.Lease!);

            output.Leased = input.Leased;
            output.Location = mapper.Map<Location>(input.Location);
            output.Manufactured = input.Manufactured;
            output.Model = mapper.Map<AssetModel>(input.Model);
            output.Owner = mapper.Map<Organization>(input.Owner);
            output.PerSKURemain = input.PerSKURemain;

            // Same pattern as Lease: the existing Purchase is handed to the mapper as the target.
            output.Purchase = mapper.Map<Purchase_DTO, Purchase>(input.Purchase, output.Purchase!);

            output.Purchased = input.Purchased;
            output.SerialNum = input.SerialNum;
            output.ServiceHours = input.ServiceHours;
            output.SkuCount = input.SkuCount;
            output.SkuFraction = input.SkuFraction;
            output.State = mapper.Map<AssetState>(input.State);
            output.Tag = input.Tag;
            output.UnderWarranty = input.UnderWarranty;
            output.Updated = input.Updated;
            output.UpdatedBy = mapper.Map<User>(input.UpdatedBy);
            output.UpdateNotes = input.UpdateNotes;
            output.UsefulHours = input.UsefulHours;

            // Warranty also passes the current instance as the destination, like Lease and
            // Purchase.
            output.Warranty = mapper.Map<Warranty_DTO, Warranty>(input.Warranty, output.Warranty);

            return output;
        }

        /// <summary>
        /// The reverse direction creates fresh DTOs for every related object, Lease, Purchase and
        /// Warranty included, rather than reusing any already on output.
        /// </summary>
        internal static AssetBase_DTO Map(AssetBase input, AssetBase_DTO output, IMapper mapper)
        {
            HierarchicalObjectMapper.Map(input, output, mapper);

            output.AssignedTo = mapper.Map<User_DTO?>(input.AssignedTo);
            output.ConditionCode = mapper.Map<AssetConditionCode_DTO?>(input.ConditionCode);
            output.ConfirmBy = mapper.Map<User_DTO?>(input.ConfirmBy);
            output.Confirmed = input.Confirmed;
            output.CostCode = input.CostCode;
            output.Created = input.Created;
            output.CreatedBy = mapper.Map<User_DTO?>(input.CreatedBy);
            // Devices becomes an array, or stays null when the entity has none.
            output.Devices = input.Devices?.Map<Device_DTO>(mapper).ToArray();
            output.Expires = input.Expires;
            output.Job = input.Job;
            output.LastModified = input.LastModified;
            output.LastStateUpdate = mapper.Map<AssetStateUpdateRecord_DTO?>(input.LastStateUpdate);
            output.LastUpdate = mapper.Map<AssetUpdate_DTO?>(input.LastUpdate);
            output.Lease = mapper.Map<Lease_DTO?>(input.Lease);
            output.Leased = input.Leased;
            output.Location = mapper.Map<Location_DTO?>(input.Location);
            output.Manufactured = input.Manufactured;
            output.Model = mapper.Map<AssetModel_DTO?>(input.Model);
            output.Owner = mapper.Map<Organization_DTO?>(input.Owner);
            output.PerSKURemain = input.PerSKURemain;
            output.Purchase = mapper.Map<Purchase_DTO?>(input.Purchase);
            output.Purchased = input.Purchased;
            output.SerialNum = input.SerialNum;
            output.ServiceHours = input.ServiceHours;
            output.SkuCount = input.SkuCount;
            output.SkuFraction = input.SkuFraction;
            output.State = mapper.Map<AssetState_DTO?>(input.State);
            output.Tag = input.Tag;
            output.UnderWarranty = input.UnderWarranty;
            output.Updated = input.Updated;
            output.UpdatedBy = mapper.Map<User_DTO?>(input.UpdatedBy);
            output.UpdateNotes = input.UpdateNotes;
            output.UsefulHours = input.UsefulHours;
            output.Warranty = mapper.Map<Warranty_DTO?>(input.Warranty);

            return output;
        }
    }
}
