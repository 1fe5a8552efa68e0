/*
 * Converts an assembly template between its client DTO and entity forms, copying base identity
 * fields first, then the creation data, revision, single-location flag, device type and element
 * list. Each overload writes into the output it receives and returns it.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class AssemblyTemplateMapper
{
    internal static Entities.AssemblyTemplate Map(Client.AssemblyTemplate_DTO input, Entities.AssemblyTemplate output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input: input, output: output, mapper: mapper);
        output.Created = input.Created;
        output.CreatedBy = mapper.Map<Entities.User>(input.CreatedBy);
        output.DeviceType = mapper.Map<Entities.DeviceType>(input.DeviceType);
        // A null element list stays null. Otherwise each element is converted, and each element's
        // own mapping converts this template again through its Template reference.
        output.Elements = input.Elements?.Map<Entities.AssemblyTemplateElement>(mapper).ToObservableHashSet();
        output.Revision = input.Revision;
        output.SingleLocation = input.SingleLocation;
        return output;
    }
        
    internal static Client.AssemblyTemplate_DTO Map(Entities.AssemblyTemplate input, Client.AssemblyTemplate_DTO output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input: input, output: output, mapper: mapper);
        output.Created = input.Created;
        output.CreatedBy = mapper.Map<Client.User_DTO>(input.CreatedBy);
        output.DeviceType = mapper.Map<Client.DeviceType_DTO>(input.DeviceType);
        output.Elements = input.Elements?.Map<Client.AssemblyTemplateElement_DTO>(mapper).ToArray();
        output.Revision = input.Revision;
        output.SingleLocation = input.SingleLocation;            
        return output;
    }
}
