/*
 * Copies a PMRule between its client DTO form and its entity form, in both directions, by filling
 * the output object the caller passes in and returning it. Each direction first lets
 * EntityWithIdMapper copy the shared id fields. It then copies scalar fields directly and hands
 * single related objects and collection elements to the IMapper. On the entity side collections
 * end up as ObservableHashSet values, and on the DTO side as arrays.
 */
namespace LordaLin.Imms.Data.Mappers;
using System.Linq;
using Client = LordaLin.Imms.Client;

internal static class PMRuleMapper
{
    /// <summary>
    /// Fills an existing entity from a DTO and returns that same instance. Every listed field is
    /// overwritten unconditionally, so the DTO's values replace whatever the entity held before.
    /// </summary>
    internal static Entities.PMRule Map(Client.PMRule_DTO input, Entities.PMRule output, IMapper mapper)
    {
        // The base id fields are copied through the shared mapper before the rule-specific fields
        // below.
        EntityWithIdMapper.Map(input, output, mapper);
        // Because of the null-conditional operator, a null DTO collection sets the entity
        // collection to null rather than to an empty set. The same holds for every collection in
        // both methods.
        output.Assigned = input.Assigned?.Map<Entities.PMRuleAssignee>(mapper).ToObservableHashSet();
        output.AssociationType = input.AssociationType;
        // Single related objects are converted by the IMapper rather than copied across, so the
        // entity receives entity-typed instances for the category, contract, users and the other
        // references.
        output.Category = mapper.Map<Entities.SRCategory>(input.Category);
        output.CertificationStartDate = input.CertificationStartDate;
        output.Contract = mapper.Map<Entities.Contract>(input.Contract);
        output.Created = input.Created;
        output.CreatedBy = mapper.Map<Entities.User>(input.CreatedBy);
        output.CreatePMWorkTickets = input.CreatePMWorkTickets;
        output.DefaultPriority = input.DefaultPriority;
        output.Description = input.Description;
        output.DeviceLogicalStateTypes = input.DeviceLogicalStateTypes?.Map<Entities.PMRuleDeviceLogicalStateType>(mapper).ToObservableHashSet();
        output.Devices = input.Devices?.Map<Entities.PMRuleDevice>(mapper).ToObservableHashSet();
        output.DeviceTypes = input.DeviceTypes?.Map<Entities.PMRuleDeviceType>(mapper).ToObservableHashSet();
        output.InAdvance = input.InAdvance;
        output.JobNumber = mapper.Map<Entities.JobNumber>(input.JobNumber);
        output.LastModified = input.LastModified;
        output.LastUpdate = mapper.Map<Entities.PMRuleUpdate>(input.LastUpdate);
        output.Locations = input.Locations?.Map<Entities.PMRuleLocation>(mapper).ToObservableHashSet();
        output.MaxHoursPerOccurrence = input.MaxHoursPerOccurrence;
        output.MaxHoursPerWT = input.MaxHoursPerWT;
        output.Name = input.Name;
        output.NextScheduledDate = input.NextScheduledDate;
        output.ParentDevices = input.ParentDevices?.Map<Entities.PMRuleParentDevice>(mapper).ToObservableHashSet();
        output.RequiresCertification = input.RequiresCertification;
        // Unlike the other references, the entity's current Schedule is passed as the target. This
        // lets the IMapper fill that existing instance instead of building a new one, and the
        // result is still assigned back.
        output.Schedule = mapper.Map<Client.Schedule_DTO, Entities.Schedule>(input.Schedule, output.Schedule);
        output.Srs = input.Srs?.Map<Entities.SR>(mapper).ToObservableHashSet();
        output.Status = input.Status;
        output.Tasks = input.Tasks?.Map<Entities.PMTask>(mapper).ToObservableHashSet();
        output.Updated = input.Updated;
        output.UpdatedBy = mapper.Map<Entities.User>(input.UpdatedBy);
        return output;
    }

    /// <summary>
    /// Reverse direction: fills and returns the passed-in DTO from an entity, field for field like
    /// the method above.
    /// </summary>
    internal static Client.PMRule_DTO Map(Entities.PMRule input, Client.PMRule_DTO output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        // System.Linq's ToArray turns each mapped sequence into the DTO's array, while a null
        // entity collection stays null.
        output.Assigned = input.Assigned?.Map<Client.PMRuleAssignee_DTO>(mapper).ToArray();
        output.AssociationType = input.AssociationType;
        output.Category = mapper.Map<Client.SRCategory_DTO>(input.Category);
        output.CertificationStartDate = input.CertificationStartDate;
        output.Contract = mapper.Map<Client.Contract_DTO>(input.Contract);
        output.Created = input.Created;
        output.CreatedBy = mapper.Map<Client.User_DTO>(input.CreatedBy);
        output.CreatePMWorkTickets = input.CreatePMWorkTickets;
        output.DefaultPriority = input.DefaultPriority;
        output.Description = input.Description;
        output.DeviceLogicalStateTypes = input.DeviceLogicalStateTypes?.Map<Client.PMRuleDeviceLogicalStateType_DTO>(mapper).ToArray();
        output.Devices = input.Devices?.Map<Client.PMRuleDevice_DTO>(mapper).ToArray();
        output.DeviceTypes = input.DeviceTypes?.Map<Client.PMRuleDeviceType_DTO>(mapper).ToArray();
        output.InAdvance = input.InAdvance;
        output.JobNumber = mapper.Map<Client.JobNumber_DTO>(input.JobNumber);
        output.LastModified = input.LastModified;
        output.LastUpdate = mapper.Map<Client.PMRuleUpdate_DTO>(input.LastUpdate);
        output.Locations = input.Locations?.Map<Client.Location_DTO>(mapper).ToArray();
        output.MaxHoursPerOccurrence = input.MaxHoursPerOccurrence;
        output.MaxHoursPerWT = input.MaxHoursPerWT;
        output.Name = input.Name;
        output.NextScheduledDate = input.NextScheduledDate;
        output.ParentDevices = input.ParentDevices?.Map<Client.PMRuleParentDevice_DTO>(mapper).ToArray();
        output.RequiresCertification = input.RequiresCertification;
        // No existing DTO Schedule is passed here, so the mapper builds the Schedule_DTO from the
        // entity's Schedule alone.
        output.Schedule = mapper.Map<Client.Schedule_DTO>(input.Schedule);
        output.Srs = input.Srs?.Map<Client.SR_DTO>(mapper).ToArray();
        output.Status = input.Status;
        output.Tasks = input.Tasks?.Map<Client.PMTask_DTO>(mapper).ToArray();
        output.Updated = input.Updated;
        output.UpdatedBy = mapper.Map<Client.User_DTO>(input.UpdatedBy);
        return output;
    }
}
