/*
 * Converts the link that ties a default lead time profile rule to a device type, in both
 * directions between DTO and entity. Each overload fills the inherited identity fields through
 * EntityWithIdMapper first, then resolves both references through the shared IMapper.
 */
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore.ChangeTracking;
namespace LordaLin.Imms.Data.Mappers;

internal static class DefaultLeadTimeProfileRuleDeviceTypeMapper
{
    internal static LordaLin.Imms.Data.Entities.DefaultLeadTimeProfileRuleDeviceType Map(LordaLin.Imms.Client.DefaultLeadTimeProfileRuleDeviceType_DTO input, LordaLin.Imms.Data.Entities.DefaultLeadTimeProfileRuleDeviceType output, LordaLin.Imms.Data.IMapper mapper)
    {
        LordaLin.Imms.Data.Mappers.EntityWithIdMapper.Map((LordaLin.Imms.Client.EntityWithId_DTO)input, (LordaLin.Imms.Data.Entities.EntityWithId)output, mapper);
        output.DeviceType = mapper.Map<LordaLin.Imms.Data.Entities.DeviceType>(input.DeviceType);
        // The rule reference is mapped back through IMapper, while
        // DefaultLeadTimeProfileRuleMapper maps its DeviceTypes into these links, so the two
        // mappers call into each other. Nothing here checks for that cycle.
        output.LeadTimeProfileRule = mapper.Map<LordaLin.Imms.Data.Entities.DefaultLeadTimeProfileRule>(input.LeadTimeProfileRule);
        return output;
    }

    internal static LordaLin.Imms.Client.DefaultLeadTimeProfileRuleDeviceType_DTO Map(LordaLin.Imms.Data.Entities.DefaultLeadTimeProfileRuleDeviceType input, LordaLin.Imms.Client.DefaultLeadTimeProfileRuleDeviceType_DTO output, LordaLin.Imms.Data.IMapper mapper)
    {
        LordaLin.Imms.Data.Mappers.EntityWithIdMapper.Map((LordaLin.Imms.Data.Entities.EntityWithId)input, (LordaLin.Imms.Client.EntityWithId_DTO)output, mapper);
        output.DeviceType = mapper.Map<LordaLin.Imms.Client.DeviceType_DTO>(input.DeviceType);
        output.LeadTimeProfileRule = mapper.Map<LordaLin.Imms.Client.DefaultLeadTimeProfileRule_DTO>(input.LeadTimeProfileRule);
        return output;
    }
}
