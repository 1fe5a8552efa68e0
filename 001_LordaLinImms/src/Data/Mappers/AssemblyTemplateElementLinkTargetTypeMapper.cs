/*
 * Copies a link-target-type record between its client DTO and its entity form, with one overload
 * for each direction. Each overload fills the output it is given and returns that same instance,
 * so a caller can pass either a new or an existing object.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class AssemblyTemplateElementLinkTargetTypeMapper
{
    internal static Entities.AssemblyTemplateElementLinkTargetType Map(Client.AssemblyTemplateElementLinkTargetType_DTO input, Entities.AssemblyTemplateElementLinkTargetType output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input: input, output: output, mapper: mapper);
        // Both references go through the mapper rather than being assigned directly, so each comes
        // out as the type expected on this side rather than the type it is read from.
        output.TargetType = mapper.Map<Entities.DeviceType>(input.TargetType);
        output.TemplateElement = mapper.Map<Entities.AssemblyTemplateElement>(input.TemplateElement);
        return output;
    }
        
    internal static Client.AssemblyTemplateElementLinkTargetType_DTO Map(Entities.AssemblyTemplateElementLinkTargetType input, Client.AssemblyTemplateElementLinkTargetType_DTO output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input: input, output: output, mapper: mapper);
        output.TargetType = mapper.Map<Client.DeviceType_DTO>(input.TargetType);
        output.TemplateElement = mapper.Map<Client.AssemblyTemplateElement_DTO>(input.TemplateElement);
        return output;
    }
}
