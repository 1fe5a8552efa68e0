/*
 * Copies height, length, width and units between the dimensions DTO and entity in both directions
 * after DataComponentMapper fills the shared component fields; every value is assigned directly
 * with no conversion, so the units travel alongside the numbers and are not applied to them.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class DimensionsMapper
{
    internal static Entities.Dimensions Map(Client.Dimensions_DTO input, Entities.Dimensions output, IMapper mapper)
    {
        DataComponentMapper.Map(input, output, mapper);
        output.Height = input.Height;
        output.Length = input.Length;
        output.Units = input.Units;
        output.Width = input.Width;
        return output;
    }

    internal static Client.Dimensions_DTO Map(Entities.Dimensions input, Client.Dimensions_DTO output, IMapper mapper)
    {
        DataComponentMapper.Map(input, output, mapper);
        output.Height = input.Height;
        output.Length = input.Length;
        output.Units = input.Units;
        output.Width = input.Width;
        return output;
    }
}
