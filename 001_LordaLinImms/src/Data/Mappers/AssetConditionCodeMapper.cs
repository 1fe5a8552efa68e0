/*
 * Translates asset condition codes between the entity and its DTO in both directions. Base id
 * fields go through EntityWithIdMapper first. Plain values such as Compliance, Name, Title and
 * Usability are copied directly. The user, disposal and supply condition code references are
 * converted by the supplied mapper into the matching entity or DTO type.
 */
#nullable enable

using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers
{
    internal static class AssetConditionCodeMapper
    {
        internal static AssetConditionCode Map(AssetConditionCode_DTO input, AssetConditionCode output, IMapper mapper)
        {
            // Runs before the field copies so the base fields are set first; the two overloads
            // mirror each other field for field, so a field added to one needs the same line in
            // the other.
            EntityWithIdMapper.Map(input, output, mapper);

            output.Compliance = input.Compliance;
            output.Created = input.Created;
            output.CreatedBy = mapper.Map<User>(input.CreatedBy);
            output.Description = input.Description;
            output.Disabled = input.Disabled;
            // Linked disposal and supply codes are separate objects, so they are mapped into new
            // instances rather than shared by reference.
            output.DisposalConditionCode = mapper.Map<DisposalConditionCode>(input.DisposalConditionCode);
            output.LastModified = input.LastModified;
            output.Name = input.Name;
            output.SupplyConditionCode = mapper.Map<SupplyConditionCode>(input.SupplyConditionCode);
            output.Title = input.Title;
            output.Updated = input.Updated;
            output.UpdatedBy = mapper.Map<User>(input.UpdatedBy);
            output.Usability = input.Usability;

            return output;
        }

        /// <summary>
        /// Every reference here uses a nullable DTO type argument, unlike the entity direction.
        /// </summary>
        internal static AssetConditionCode_DTO Map(AssetConditionCode input, AssetConditionCode_DTO output, IMapper mapper)
        {
            EntityWithIdMapper.Map(input, output, mapper);

            output.Compliance = input.Compliance;
            output.Created = input.Created;
            output.CreatedBy = mapper.Map<User_DTO?>(input.CreatedBy);
            output.Description = input.Description;
            output.Disabled = input.Disabled;
            output.DisposalConditionCode = mapper.Map<DisposalConditionCode_DTO?>(input.DisposalConditionCode);
            output.LastModified = input.LastModified;
            output.Name = input.Name;
            output.SupplyConditionCode = mapper.Map<SupplyConditionCode_DTO?>(input.SupplyConditionCode);
            output.Title = input.Title;
            output.Updated = input.Updated;
            output.UpdatedBy = mapper.Map<User_DTO?>(input.UpdatedBy);
            output.Usability = input.Usability;

            return output;
        }
    }
}
