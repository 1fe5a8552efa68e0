/*
 * Converts SupplyConditionCode between DTO and entity. EntityWithIdMapper handles the base
 * members, and descriptive fields and timestamps are copied directly. CreatedBy and UpdatedBy are
 * converted through mapper into the user type of the target side.
 */
namespace LordaLin.Imms.Data.Mappers {
    internal static class SupplyConditionCodeMapper {
        internal static Entities.SupplyConditionCode Map(Client.SupplyConditionCode_DTO input, Entities.SupplyConditionCode output, IMapper mapper) {
            EntityWithIdMapper.Map(input, output, mapper);
            // Color is nullable on the DTO but not on the entity. GetValueOrDefault turns a null
            // into the default value of its type instead of throwing, so a missing color is stored
            // as that default. The reverse direction below needs no conversion.
            output.Color = input.Color.GetValueOrDefault();
            output.Compliance = input.Compliance;
            output.Created = input.Created;
            output.CreatedBy = mapper.Map<Entities.User>(input.CreatedBy);
            output.Description = input.Description;
            output.Disabled = input.Disabled;
            output.LastModified = input.LastModified;
            output.Name = input.Name;
            output.Precedence = input.Precedence;
            output.Title = input.Title;
            output.Updated = input.Updated;
            output.UpdatedBy = mapper.Map<Entities.User>(input.UpdatedBy);
            return output;
        }
        internal static Client.SupplyConditionCode_DTO Map(Entities.SupplyConditionCode input, Client.SupplyConditionCode_DTO output, IMapper mapper) {
            EntityWithIdMapper.Map(input, output, mapper);
            output.Color = input.Color;
            output.Compliance = input.Compliance;
            output.Created = input.Created;
            output.CreatedBy = mapper.Map<Client.User_DTO>(input.CreatedBy);
            output.Description = input.Description;
            output.Disabled = input.Disabled;
            output.LastModified = input.LastModified;
            output.Name = input.Name;
            output.Precedence = input.Precedence;
            output.Title = input.Title;
            output.Updated = input.Updated;
            output.UpdatedBy = mapper.Map<Client.User_DTO>(input.UpdatedBy);
            return output;
        }
    }
}
