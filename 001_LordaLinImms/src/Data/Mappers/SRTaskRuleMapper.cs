/*
 * Converts a whole SR task rule between its DTO and entity forms. SRRuleMapper fills the fields
 * shared with other SR rules first. Scalar settings are then copied directly and the grouping
 * location type is converted by the IMapper. The four child collections (devices, device types,
 * locations and systems) are converted item by item.
 */
using System.Linq;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class SRTaskRuleMapper
{
    internal static SRTaskRule Map(
        SRTaskRule_DTO input,
        SRTaskRule output,
        IMapper mapper)
    {
        SRRuleMapper.Map(input, output, mapper);

        // AssociationType, GroupingStrategy and TaskGeneration are assigned as they are, since
        // they need no type conversion.
        output.AssociationType = input.AssociationType;
        // Each child collection keeps null as null. A non-null collection is converted per item
        // and gathered into an observable hash set, while the reverse direction produces arrays.
        output.Devices = input.Devices?.Map<SRTaskRuleDevice>(mapper).ToObservableHashSet();
        output.DeviceTypes = input.DeviceTypes?.Map<SRTaskRuleDeviceType>(mapper).ToObservableHashSet();
        // The grouping location type is a reference, so unlike the scalar settings it goes through
        // the IMapper.
        output.GroupingLocationType = mapper.Map<LocationType>(input.GroupingLocationType);
        output.GroupingStrategy = input.GroupingStrategy;
        output.Locations = input.Locations?.Map<SRTaskRuleLocation>(mapper).ToObservableHashSet();
        output.Systems = input.Systems?.Map<SRTaskRuleSystem>(mapper).ToObservableHashSet();
        output.TaskGeneration = input.TaskGeneration;

        return output;
    }

    internal static SRTaskRule_DTO Map(
        SRTaskRule input,
        SRTaskRule_DTO output,
        IMapper mapper)
    {
        SRRuleMapper.Map(input, output, mapper);

        output.AssociationType = input.AssociationType;
        output.Devices = input.Devices?.Map<SRTaskRuleDevice_DTO>(mapper).ToArray();
        output.DeviceTypes = input.DeviceTypes?.Map<SRTaskRuleDeviceType_DTO>(mapper).ToArray();
        output.GroupingLocationType = mapper.Map<LocationType_DTO>(input.GroupingLocationType);
        output.GroupingStrategy = input.GroupingStrategy;
        output.Locations = input.Locations?.Map<SRTaskRuleLocation_DTO>(mapper).ToArray();
        output.Systems = input.Systems?.Map<SRTaskRuleSystem_DTO>(mapper).ToArray();
        output.TaskGeneration = input.TaskGeneration;

        return output;
    }
}
