/*
 * Converts a disposal condition code between DTO and entity in both directions: EntityWithIdMapper
 * handles the shared id fields, scalar values are copied directly, and the creating and updating
 * users are converted through the mapper.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class DisposalConditionCodeMapper
{
    internal static Entities.DisposalConditionCode Map(Client.DisposalConditionCode_DTO input, Entities.DisposalConditionCode output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        // A null Color in the DTO is replaced by the default value of Color's type before it is
        // assigned, so the entity never receives the null straight from the DTO.
        output.Color = input.Color ?? default;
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

    internal static Client.DisposalConditionCode_DTO Map(Entities.DisposalConditionCode input, Client.DisposalConditionCode_DTO output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        // No fallback in this direction; the entity's Color is copied as is.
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
