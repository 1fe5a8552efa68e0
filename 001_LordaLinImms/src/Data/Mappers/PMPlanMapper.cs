/*
 * Maps a PMPlan between its DTO and entity forms in both directions. EntityWithIdMapper copies the
 * id fields and plain fields are assigned directly. The contract, the users and the four scope
 * collections go through the shared mapper, so each nested device, device type, form and location
 * is converted by its own mapper.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;

namespace LordaLin.Imms.Data.Mappers;

internal static class PMPlanMapper
{
    internal static PMPlan Map(PMPlan_DTO input, PMPlan output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);

        output.Contract = mapper.Map<Contract>(input.Contract);
        output.Created = input.Created;
        output.CreatedBy = mapper.Map<User>(input.CreatedBy);
        output.DaysInterval = input.DaysInterval;
        output.Description = input.Description;
        // A null DTO collection stays null on the entity and does not become an empty set. A
        // non-null one is mapped element by element into an ObservableHashSet.
        output.Devices = input.Devices?.Map<PMPlanDevice>(mapper).ToObservableHashSet();
        output.DeviceTypes = input.DeviceTypes?.Map<PMPlanDeviceType>(mapper).ToObservableHashSet();
        output.Forms = input.Forms?.Map<PMPlanWorkForm>(mapper).ToObservableHashSet();
        output.Locations = input.Locations?.Map<PMPlanLocation>(mapper).ToObservableHashSet();
        output.Name = input.Name;
        output.Updated = input.Updated;
        output.UpdatedBy = mapper.Map<User>(input.UpdatedBy);
        return output;
    }

    internal static PMPlan_DTO Map(PMPlan input, PMPlan_DTO output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);

        output.Contract = mapper.Map<Contract_DTO>(input.Contract);
        output.Created = input.Created;
        output.CreatedBy = mapper.Map<User_DTO>(input.CreatedBy);
        output.DaysInterval = input.DaysInterval;
        output.Description = input.Description;
        // In this direction the entity sets become arrays, the reverse of the hash sets built
        // toward the entity. A null set again stays null.
        output.Devices = input.Devices?.Map<PMPlanDevice_DTO>(mapper).ToArray();
        output.DeviceTypes = input.DeviceTypes?.Map<PMPlanDeviceType_DTO>(mapper).ToArray();
        output.Forms = input.Forms?.Map<PMPlanWorkForm_DTO>(mapper).ToArray();
        output.Locations = input.Locations?.Map<PMPlanLocation_DTO>(mapper).ToArray();
        output.Name = input.Name;
        output.Updated = input.Updated;
        output.UpdatedBy = mapper.Map<User_DTO>(input.UpdatedBy);
        return output;
    }
}
