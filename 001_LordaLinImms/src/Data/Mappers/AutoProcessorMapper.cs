/*
 * Copies an auto processor between client DTO and entity form in both directions, with the base
 * part delegated to EntityWithIdMapper first. Scalar fields are assigned directly. The creating
 * and updating users are converted through the mapper into the target side's user type.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class AutoProcessorMapper {
    internal static Entities.AutoProcessor Map(Client.AutoProcessor_DTO input, Entities.AutoProcessor output, IMapper mapper) {
        EntityWithIdMapper.Map(input, output, mapper);

        output.Active = input.Active;
        output.Created = input.Created;
        // CreatedBy and UpdatedBy are mapped by target type alone, without passing the entity's
        // current user value to the mapper.
        output.CreatedBy = mapper.Map<Entities.User>(input.CreatedBy);
        output.Description = input.Description;
        output.Name = input.Name;
        output.Rank = input.Rank;
        output.Updated = input.Updated;
        output.UpdatedBy = mapper.Map<Entities.User>(input.UpdatedBy);

        return output;
    }

    internal static Client.AutoProcessor_DTO Map(Entities.AutoProcessor input, Client.AutoProcessor_DTO output, IMapper mapper) {
        EntityWithIdMapper.Map(input, output, mapper);

        output.Active = input.Active;
        output.Created = input.Created;
        output.CreatedBy = mapper.Map<Client.User_DTO>(input.CreatedBy);
        output.Description = input.Description;
        output.Name = input.Name;
        output.Rank = input.Rank;
        output.Updated = input.Updated;
        output.UpdatedBy = mapper.Map<Client.User_DTO>(input.UpdatedBy);

        return output;
    }
}
