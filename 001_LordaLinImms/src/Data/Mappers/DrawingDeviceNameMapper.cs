/*
 * Converts a named device entry on a drawing between DTO and entity in both directions.
 * EntityWithIdMapper fills the id fields, the owning drawing goes through the mapper, and element
 * name, external id, name and type are copied directly.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class DrawingDeviceNameMapper
{
    internal static Entities.DrawingDeviceName Map(Client.DrawingDeviceName_DTO input, Entities.DrawingDeviceName output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.Drawing = mapper.Map<Entities.Drawing>(input.Drawing);
        output.ElementName = input.ElementName;
        output.ExternalId = input.ExternalId;
        output.Name = input.Name;
        output.Type = input.Type;
        return output;
    }

    internal static Client.DrawingDeviceName_DTO Map(Entities.DrawingDeviceName input, Client.DrawingDeviceName_DTO output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        // Uses the full Drawing_DTO here, not the _MDTO form that DrawingAssemblyMapper uses.
        output.Drawing = mapper.Map<Client.Drawing_DTO>(input.Drawing);
        output.ElementName = input.ElementName;
        output.ExternalId = input.ExternalId;
        output.Name = input.Name;
        output.Type = input.Type;
        return output;
    }
}
