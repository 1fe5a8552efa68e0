/*
 * Converts a default lead time profile rule between DTO and entity. After EntityWithIdMapper fills
 * the identity part, the device type links, the from and to states and the parent profile go
 * through the shared IMapper. LeadTimeDays and Type are copied as they are. Collections become
 * ObservableHashSets on the entity and arrays on the DTO.
 */
using LordaLin.Imms.Data.Entities;
using System.Linq;
using Microsoft.EntityFrameworkCore.ChangeTracking;
namespace LordaLin.Imms.Data.Mappers;

internal static class DefaultLeadTimeProfileRuleMapper
{
    internal static LordaLin.Imms.Data.Entities.DefaultLeadTimeProfileRule Map(LordaLin.Imms.Client.DefaultLeadTimeProfileRule_DTO input, LordaLin.Imms.Data.Entities.DefaultLeadTimeProfileRule output, LordaLin.Imms.Data.IMapper mapper)
    {
        LordaLin.Imms.Data.Mappers.EntityWithIdMapper.Map((LordaLin.Imms.Client.EntityWithId_DTO)input, (LordaLin.Imms.Data.Entities.EntityWithId)output, mapper);
        // A null DeviceTypes gives null on the output. A present one, even an empty one, gives a
        // new set, so an empty list stays distinct from null.
        output.DeviceTypes = input.DeviceTypes?.Map<LordaLin.Imms.Data.Entities.DefaultLeadTimeProfileRuleDeviceType>(mapper).ToObservableHashSet();
        output.FromState = mapper.Map<LordaLin.Imms.Data.Entities.DeviceState>(input.FromState);
        output.LeadTimeDays = input.LeadTimeDays;
        // The parent profile is mapped through IMapper, and the profile mapper maps its Rules back
        // through this class, so rule and profile reach each other.
        output.LeadTimeProfile = mapper.Map<LordaLin.Imms.Data.Entities.DefaultLeadTimeProfile>(input.LeadTimeProfile);
        output.ToState = mapper.Map<LordaLin.Imms.Data.Entities.DeviceState>(input.ToState);
        output.Type = input.Type;
        return output;
    }

    internal static LordaLin.Imms.Client.DefaultLeadTimeProfileRule_DTO Map(LordaLin.Imms.Data.Entities.DefaultLeadTimeProfileRule input, LordaLin.Imms.Client.DefaultLeadTimeProfileRule_DTO output, LordaLin.Imms.Data.IMapper mapper)
    {
        LordaLin.Imms.Data.Mappers.EntityWithIdMapper.Map((LordaLin.Imms.Data.Entities.EntityWithId)input, (LordaLin.Imms.Client.EntityWithId_DTO)output, mapper);
        output.DeviceTypes = input.DeviceTypes?.Map<LordaLin.Imms.Client.DefaultLeadTimeProfileRuleDeviceType_DTO>(mapper).ToArray();
        output.FromState = mapper.Map<LordaLin.Imms.Client.DeviceState_DTO>(input.FromState);
        output.LeadTimeDays = input.LeadTimeDays;
        output.LeadTimeProfile = mapper.Map<LordaLin.Imms.Client.DefaultLeadTimeProfile_DTO>(input.LeadTimeProfile);
        output.ToState = mapper.Map<LordaLin.Imms.Client.DeviceState_DTO>(input.ToState);
        output.Type = input.Type;
        return output;
    }
}
