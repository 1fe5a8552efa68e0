/*
 * Converts an SR task rule's system entry between its DTO and entity forms. EntityWithIdMapper
 * handles the base fields. The Device reference and the owning SrTaskRule are then converted by
 * the IMapper to the target types, and the filled output is returned.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class SRTaskRuleSystemMapper
{
    internal static SRTaskRuleSystem Map(
        SRTaskRuleSystem_DTO input,
        SRTaskRuleSystem output,
        IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);

        output.Device = mapper.Map<Device>(input.Device);
        output.SrTaskRule = mapper.Map<SRTaskRule>(input.SrTaskRule);

        return output;
    }

    internal static SRTaskRuleSystem_DTO Map(
        SRTaskRuleSystem input,
        SRTaskRuleSystem_DTO output,
        IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);

        output.Device = mapper.Map<Device_DTO>(input.Device);
        output.SrTaskRule = mapper.Map<SRTaskRule_DTO>(input.SrTaskRule);

        return output;
    }
}
