/*
 * Copies the parts of a drawing designator (discipline, type, sequence number, modifier and
 * revision) between DTO and entity in both directions after DataComponentMapper handles the shared
 * component fields. All five values are assigned as is, with no conversion or checks.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class DrawingDesignatorMapper
{
    internal static Entities.DrawingDesignator Map(Client.DrawingDesignator_DTO input, Entities.DrawingDesignator output, IMapper mapper)
    {
        DataComponentMapper.Map(input, output, mapper);
        output.Discipline = input.Discipline;
        output.Modifier = input.Modifier;
        output.Revision = input.Revision;
        output.SequenceNumber = input.SequenceNumber;
        output.Type = input.Type;
        return output;
    }

    internal static Client.DrawingDesignator_DTO Map(Entities.DrawingDesignator input, Client.DrawingDesignator_DTO output, IMapper mapper)
    {
        DataComponentMapper.Map(input, output, mapper);
        output.Discipline = input.Discipline;
        output.Modifier = input.Modifier;
        output.Revision = input.Revision;
        output.SequenceNumber = input.SequenceNumber;
        output.Type = input.Type;
        return output;
    }
}
