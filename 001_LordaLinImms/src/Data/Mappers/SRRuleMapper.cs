/*
 * Converts service-request rules between client DTO and entity form, with each direction writing
 * into the supplied output and returning it. EntityWithIdMapper handles the id before the rule's
 * own fields are set. Plain values such as dates, name, status and the deactivation flag are
 * copied as they are. Nested contract, users, priority, category and the SR list go through the
 * injected IMapper, so each nested type uses its own mapping.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class SRRuleMapper
{
    internal static Entities.SRRule Map(Client.SRRule_DTO input,
        Entities.SRRule output,
        IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);

        output.Contract = mapper.Map<Entities.Contract>(input.Contract)!;
        output.Created = input.Created;
        output.CreatedBy = mapper.Map<Entities.User>(input.CreatedBy);
        output.DeactivationRequested = input.DeactivationRequested;
        output.Description = input.Description;
        output.LastExecuted = input.LastExecuted;
        output.LastModified = input.LastModified;
        output.Name = input.Name;
        output.Priority = mapper.Map<Entities.Priority>(input.Priority);
        output.SrCategory = mapper.Map<Entities.SRCategory>(input.SrCategory)!;
        // The null-conditional keeps a missing SR list null instead of making it empty. Otherwise
        // each SR is mapped and collected into an ObservableHashSet for the entity.
        output.Srs = input.Srs?.Map<Entities.SR>(mapper).ToObservableHashSet();
        output.Status = input.Status;
        output.Updated = input.Updated;
        output.UpdatedBy = mapper.Map<Entities.User>(input.UpdatedBy);

        return output;
    }

    internal static Client.SRRule_DTO Map(Entities.SRRule input,
        Client.SRRule_DTO output,
        IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);

        output.Contract = mapper.Map<Client.Contract_DTO>(input.Contract)!;
        output.Created = input.Created;
        output.CreatedBy = mapper.Map<Client.User_DTO>(input.CreatedBy);
        output.DeactivationRequested = input.DeactivationRequested;
        output.Description = input.Description;
        output.LastExecuted = input.LastExecuted;
        output.LastModified = input.LastModified;
        output.Name = input.Name;
        output.Priority = mapper.Map<Client.Priority_DTO>(input.Priority);
        output.SrCategory = mapper.Map<Client.SRCategory_DTO>(input.SrCategory)!;
        // The DTO side gets the mapped SRs as an array, and a null list stays null here too.
        output.Srs = input.Srs?.Map<Client.SR_DTO>(mapper).ToArray();
        output.Status = input.Status;
        output.Updated = input.Updated;
        output.UpdatedBy = mapper.Map<Client.User_DTO>(input.UpdatedBy);

        return output;
    }
}
