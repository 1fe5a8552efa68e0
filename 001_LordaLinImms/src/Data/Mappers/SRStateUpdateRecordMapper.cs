/*
 * Maps SR state update records in both directions. The generic StateUpdateRecordMapper copies the
 * common record fields first. The SR the record belongs to is then converted through the injected
 * IMapper into the target side's SR type, and the filled output is returned.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class SRStateUpdateRecordMapper
{
    internal static Entities.SRStateUpdateRecord Map(Client.SRStateUpdateRecord_DTO input,
        Entities.SRStateUpdateRecord output,
        IMapper mapper)
    {
        StateUpdateRecordMapper.Map(input, output, mapper);

        output.Sr = mapper.Map<Entities.SR>(input.Sr)!;

        return output;
    }

    internal static Client.SRStateUpdateRecord_DTO Map(Entities.SRStateUpdateRecord input,
        Client.SRStateUpdateRecord_DTO output,
        IMapper mapper)
    {
        StateUpdateRecordMapper.Map(input, output, mapper);

        output.Sr = mapper.Map<Client.SR_DTO>(input.Sr)!;

        return output;
    }
}
