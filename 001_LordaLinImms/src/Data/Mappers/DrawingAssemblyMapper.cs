/*
 * Converts a drawing assembly between its _MDTO form and its entity in both directions, with
 * DataEntityMapper filling the shared fields; the drawing and device references are converted
 * through the mapper into their _MDTO types, so both nested references also come out in that form.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class DrawingAssemblyMapper
{
    internal static Entities.DrawingAssembly Map(Client.DrawingAssembly_MDTO input, Entities.DrawingAssembly output, IMapper mapper)
    {
        DataEntityMapper.Map(input, output, mapper);
        output.Drawing = mapper.Map<Entities.Drawing>(input.Drawing);
        output.Device = mapper.Map<Entities.Device>(input.Device);
        output.Name = input.Name;
        return output;
    }

    internal static Client.DrawingAssembly_MDTO Map(Entities.DrawingAssembly input, Client.DrawingAssembly_MDTO output, IMapper mapper)
    {
        DataEntityMapper.Map(input, output, mapper);
        output.Drawing = mapper.Map<Client.Drawing_MDTO>(input.Drawing);
        output.Device = mapper.Map<Client.Device_MDTO>(input.Device);
        output.Name = input.Name;
        return output;
    }
}
