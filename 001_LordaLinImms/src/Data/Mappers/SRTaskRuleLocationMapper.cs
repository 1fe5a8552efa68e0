/*
 * Converts an SR task rule's location entry between its DTO and entity forms. EntityWithIdMapper
 * fills the base fields. The Location and the owning SrTaskRule are then converted by the IMapper
 * into the target side's types, and each method writes into and returns the output it receives.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class SRTaskRuleLocationMapper
{
    internal static SRTaskRuleLocation Map(
        SRTaskRuleLocation_DTO input,
        SRTaskRuleLocation output,
        IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);

        output.Location = mapper.Map<Location>(input.Location);
        output.SrTaskRule = mapper.Map<SRTaskRule>(input.SrTaskRule);

        return output;
    }

    internal static SRTaskRuleLocation_DTO Map(
        SRTaskRuleLocation input,
        SRTaskRuleLocation_DTO output,
        IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);

        output.Location = mapper.Map<Location_DTO>(input.Location);
        output.SrTaskRule = mapper.Map<SRTaskRule_DTO>(input.SrTaskRule);

        return output;
    }
}
