/*
 * Converts drawing categories between DTO and entity in both directions; every field comes from
 * EntityCategoryMapper, since neither overload adds a field of its own.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class DrawingCategoryMapper
{
    internal static Entities.DrawingCategory Map(Client.DrawingCategory_DTO input, Entities.DrawingCategory output, IMapper mapper)
    {
        EntityCategoryMapper.Map(input, output, mapper);
        return output;
    }

    internal static Client.DrawingCategory_DTO Map(Entities.DrawingCategory input, Client.DrawingCategory_DTO output, IMapper mapper)
    {
        EntityCategoryMapper.Map(input, output, mapper);
        return output;
    }
}
