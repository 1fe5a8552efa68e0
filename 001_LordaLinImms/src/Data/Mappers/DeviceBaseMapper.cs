/*
 * Maps the common device fields between the client DeviceBase_DTO and the DeviceBase entity in
 * both directions. Each overload first copies the hierarchy fields through the hierarchical-object
 * mapper. It then copies scalar values such as names, tags, criticality and timestamps directly.
 * Every related object is passed through the IMapper to the other side's type, and the caller's
 * output instance is returned.
 */
namespace LordaLin.Imms.Data.Mappers;

using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Client;
using DeviceUpdate = LordaLin.Imms.Data.Entities.DeviceUpdate;

internal static class DeviceBaseMapper
{
    internal static DeviceBase Map(DeviceBase_DTO input, DeviceBase output, IMapper mapper)
    {
        // Hierarchy fields are set before the device-specific ones, so any property written by
        // both ends up with the value assigned below.
        HierarchicalObjectMapper.Map(input, output, mapper);
        // Reference properties are converted by the IMapper and never assigned from the other
        // side. Plain values like BuildId and Created are assigned as they are.
        output.Asset = mapper.Map<Asset>(input.Asset);
        output.BuildId = input.BuildId;
        output.Created = input.Created;
        output.CreatedBy = mapper.Map<User>(input.CreatedBy);
        output.Criticality = input.Criticality;
        output.CriticalityNum = input.CriticalityNum;
        output.DisplayName = input.DisplayName;
        output.LastModified = input.LastModified;
        output.LastStateUpdate = mapper.Map<DeviceStateUpdateRecord>(input.LastStateUpdate);
        // DeviceUpdate resolves through the using alias at the top of the file to the entity type
        // in the data namespace.
        output.LastUpdate = mapper.Map<DeviceUpdate>(input.LastUpdate);
        output.LeadTimeProfile = mapper.Map<DefaultLeadTimeProfile>(input.LeadTimeProfile);
        output.LeadTimeProfileContract = mapper.Map<Contract>(input.LeadTimeProfileContract);
        output.Location = mapper.Map<Location>(input.Location);
        output.State = mapper.Map<DeviceState>(input.State);
        output.Tag = input.Tag;
        output.Template = mapper.Map<AssemblyTemplateElement>(input.Template);
        output.Type = mapper.Map<DeviceType>(input.Type);
        output.Updated = input.Updated;
        output.UpdatedBy = mapper.Map<User>(input.UpdatedBy);
        return output;
    }

    internal static DeviceBase_DTO Map(DeviceBase input, DeviceBase_DTO output, IMapper mapper)
    {
        // This direction mirrors the one above property for property, so a field added to one
        // overload needs the same line in the other.
        HierarchicalObjectMapper.Map(input, output, mapper);
        output.Asset = mapper.Map<Asset_DTO>(input.Asset);
        output.BuildId = input.BuildId;
        output.Created = input.Created;
        output.CreatedBy = mapper.Map<User_DTO>(input.CreatedBy);
        output.Criticality = input.Criticality;
        output.CriticalityNum = input.CriticalityNum;
        output.DisplayName = input.DisplayName;
        output.LastModified = input.LastModified;
        output.LastStateUpdate = mapper.Map<DeviceStateUpdateRecord_DTO>(input.LastStateUpdate);
        output.LastUpdate = mapper.Map<DeviceUpdate_DTO>(input.LastUpdate);
        output.LeadTimeProfile = mapper.Map<DefaultLeadTimeProfile_DTO>(input.LeadTimeProfile);
        output.LeadTimeProfileContract = mapper.Map<Contract_DTO>(input.LeadTimeProfileContract);
        output.Location = mapper.Map<Location_DTO>(input.Location);
        output.State = mapper.Map<DeviceState_DTO>(input.State);
        output.Tag = input.Tag;
        output.Template = mapper.Map<AssemblyTemplateElement_DTO>(input.Template);
        output.Type = mapper.Map<DeviceType_DTO>(input.Type);
        output.Updated = input.Updated;
        output.UpdatedBy = mapper.Map<User_DTO>(input.UpdatedBy);
        return output;
    }
}
