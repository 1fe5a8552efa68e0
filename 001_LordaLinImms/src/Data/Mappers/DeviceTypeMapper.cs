/*
 * Copies a device type between its client DTO and its entity form in both directions, filling the
 * output object the caller passes in and returning it. EntityTypeMapper fills the shared base
 * fields first, then each own field follows: scalars are assigned directly, single references go
 * through the mapper, and child collections are mapped element by element. The entity side holds
 * collections as observable hash sets and the DTO side holds them as arrays.
 */
using System.Linq;

namespace LordaLin.Imms.Data.Mappers;

internal static class DeviceTypeMapper
{
    /// <summary>
    /// DTO to entity. Values already on output are overwritten field by field, and each collection
    /// property is replaced by a newly built set rather than merged into the old one.
    /// </summary>
    internal static Entities.DeviceType Map(Client.DeviceType_DTO input, Entities.DeviceType output, IMapper mapper)
    {
        EntityTypeMapper.Map(input, output, mapper);
        // A null list leaves the property null, while an empty array gives an empty set; every
        // collection below follows the same pattern.
        output.AllowedConnections = input.AllowedConnections?.Map<Entities.DeviceTypeAllowedConnection>(mapper).ToObservableHashSet();
        output.AllowedConnectionsByPort = input.AllowedConnectionsByPort;
        output.Attributes = input.Attributes?.Map<Entities.DeviceTypeAttribute>(mapper).ToObservableHashSet();
        output.CurrentTemplate = mapper.Map<Entities.AssemblyTemplate>(input.CurrentTemplate);
        output.DeviceClass = input.DeviceClass;
        output.Devices = input.Devices?.Map<Entities.Device>(mapper).ToObservableHashSet();
        output.Forms = input.Forms?.Map<Entities.WorkFormDeviceType>(mapper).ToObservableHashSet();
        output.IncludeWorkProgressReport = input.IncludeWorkProgressReport;
        output.LinkType = input.LinkType?.Map<Entities.DeviceLinkTypeDeviceType>(mapper).ToObservableHashSet();
        output.Machine = mapper.Map<Entities.DeviceStateMachine>(input.Machine);
        output.PmPlanDeviceTypes = input.PmPlanDeviceTypes?.Map<Entities.PMPlanDeviceType>(mapper).ToObservableHashSet();
        output.PmRuleDeviceTypes = input.PmRuleDeviceTypes?.Map<Entities.PMRuleDeviceType>(mapper).ToObservableHashSet();
        output.PortsRequired = input.PortsRequired;
        output.SupportsAssets = input.SupportsAssets;
        output.Templates = input.Templates?.Map<Entities.AssemblyTemplate>(mapper).ToObservableHashSet();
        return output;
    }

    /// <summary>
    /// Entity to DTO, the mirror of the method above; collections become arrays through ToArray,
    /// which is why System.Linq is imported.
    /// </summary>
    internal static Client.DeviceType_DTO Map(Entities.DeviceType input, Client.DeviceType_DTO output, IMapper mapper)
    {
        EntityTypeMapper.Map(input, output, mapper);
        output.AllowedConnections = input.AllowedConnections?.Map<Client.DeviceTypeAllowedConnection_DTO>(mapper).ToArray();
        output.AllowedConnectionsByPort = input.AllowedConnectionsByPort;
        output.Attributes = input.Attributes?.Map<Client.DeviceTypeAttribute_DTO>(mapper).ToArray();
        output.CurrentTemplate = mapper.Map<Client.AssemblyTemplate_DTO>(input.CurrentTemplate);
        output.DeviceClass = input.DeviceClass;
        output.Devices = input.Devices?.Map<Client.Device_DTO>(mapper).ToArray();
        output.Forms = input.Forms?.Map<Client.WorkFormDeviceType_DTO>(mapper).ToArray();
        output.IncludeWorkProgressReport = input.IncludeWorkProgressReport;
        output.LinkType = input.LinkType?.Map<Client.DeviceLinkTypeDeviceType_DTO>(mapper).ToArray();
        output.Machine = mapper.Map<Client.DeviceStateMachine_DTO>(input.Machine);
        output.PmPlanDeviceTypes = input.PmPlanDeviceTypes?.Map<Client.PMPlanDeviceType_DTO>(mapper).ToArray();
        output.PmRuleDeviceTypes = input.PmRuleDeviceTypes?.Map<Client.PMRuleDeviceType_DTO>(mapper).ToArray();
        output.PortsRequired = input.PortsRequired;
        output.SupportsAssets = input.SupportsAssets;
        output.Templates = input.Templates?.Map<Client.AssemblyTemplate_DTO>(mapper).ToArray();
        return output;
    }
}
