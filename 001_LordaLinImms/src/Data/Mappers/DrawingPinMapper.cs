/*
 * Converts a pin on a drawing between DTO and entity in both directions: EntityWithIdMapper sets
 * the id fields, the drawing reference goes through the mapper, and the X and Y coordinates are
 * copied unchanged.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class DrawingPinMapper
{
    internal static Entities.DrawingPin Map(Client.DrawingPin_DTO input, Entities.DrawingPin output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.Drawing = mapper.Map<Entities.Drawing>(input.Drawing);
        output.X = input.X;
        output.Y = input.Y;
        return output;
    }

    internal static Client.DrawingPin_DTO Map(Entities.DrawingPin input, Client.DrawingPin_DTO output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.Drawing = mapper.Map<Client.Drawing_DTO>(input.Drawing);
        output.X = input.X;
        output.Y = input.Y;
        return output;
    }
}
