/*
 * Copies an SRAttributeString between its entity and client DTO forms in both directions, reusing
 * EavStringMapper for the shared string-attribute members and then mapping the Sr reference
 * through the mapper.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class SRAttributeStringMapper
{
    public static SRAttributeString Map(SRAttributeString_DTO input, SRAttributeString output, IMapper mapper)
    {
        EavStringMapper.Map(input, output, mapper);
        output.Sr = mapper.Map<Data.Entities.SR>(input.Sr);
        return output;
    }

    public static SRAttributeString_DTO Map(SRAttributeString input, SRAttributeString_DTO output, IMapper mapper)
    {
        EavStringMapper.Map(input, output, mapper);
        output.Sr = mapper.Map<Client.SR_DTO>(input.Sr);
        return output;
    }
}
