/*
 * Converts PMRuleDevice between DTO and entity in both directions. PMRuleWorkFormAssociationMapper
 * first fills the inherited association fields. The Device reference is then mapped through the
 * shared mapper and the output is returned.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;

namespace LordaLin.Imms.Data.Mappers;

internal static class PMRuleDeviceMapper
{
    internal static PMRuleDevice Map(PMRuleDevice_DTO input, PMRuleDevice output, IMapper mapper)
    {
        PMRuleWorkFormAssociationMapper.Map(input, output, mapper);

        output.Device = mapper.Map<Device>(input.Device);

        return output;
    }

    internal static PMRuleDevice_DTO Map(PMRuleDevice input, PMRuleDevice_DTO output, IMapper mapper)
    {
        PMRuleWorkFormAssociationMapper.Map(input, output, mapper);

        output.Device = mapper.Map<Device_DTO>(input.Device);

        return output;
    }
}
