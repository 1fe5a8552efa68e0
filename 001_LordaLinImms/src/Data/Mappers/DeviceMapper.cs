/*
 * Copies device data both ways between client DTOs and the Device entity. Each method writes into
 * the output object the caller passes in and returns that same object. The DeviceForPowerDB_MDTO
 * and Device_MDTO overloads cast to Device_DTO and hand off to the two core methods. Those core
 * methods first pass the base fields to DeviceBaseMapper and then fill each collection, mapping
 * nested items through the supplied IMapper. Going to the entity, the single CustomFieldValues
 * list is split by runtime type into five typed field sets. Going back, each set becomes its own
 * array.
 */
using System.Linq;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace LordaLin.Imms.Data.Mappers;

internal static class DeviceMapper
{
    /// <summary>
    /// This overload sets no fields of its own. Everything it fills comes from the shared
    /// Device_DTO mapping.
    /// </summary>
    internal static Entities.Device Map(Client.DeviceForPowerDB_MDTO input, Entities.Device output, IMapper mapper)
    {
        Map((Client.Device_DTO)input, output, mapper);
        return output;
    }

    internal static Client.DeviceForPowerDB_MDTO Map(Entities.Device input, Client.DeviceForPowerDB_MDTO output, IMapper mapper)
    {
        Map(input, (Client.Device_DTO)output, mapper);
        return output;
    }

    internal static Entities.Device Map(Client.Device_MDTO input, Entities.Device output, IMapper mapper)
    {
        Map((Client.Device_DTO)input, output, mapper);
        // Joins the list into one comma-separated string, so ["A","B"] is stored as "A,B". Both a
        // null list and an empty list store null rather than an empty string.
        output.NotPermittedAttributesWithValues = input.NotPermittedAttributesWithValues?.Count > 0 ? string.Join(",", input.NotPermittedAttributesWithValues) : null;
        return output;
    }

    internal static Client.Device_MDTO Map(Entities.Device input, Client.Device_MDTO output, IMapper mapper)
    {
        Map(input, (Client.Device_DTO)output, mapper);
        return output;
    }

    internal static Entities.Device Map(Client.Device_DTO input, Entities.Device output, IMapper mapper)
    {
        // Base fields are written first. Every assignment below then lands on the same output
        // instance, not on a copy.
        DeviceBaseMapper.Map((Client.DeviceBase_DTO)input, (Entities.DeviceBase)output, mapper);

        // A null CustomFieldValues makes the whole chain null, so ChoiceFields becomes null rather
        // than an empty set. OfType keeps only choice items. The other typed sets below filter the
        // same list by their own DTO types. An item that matches none of the five types lands in
        // no set.
        output.ChoiceFields = input.CustomFieldValues
            ?.OfType<Client.DeviceAttributeChoice_DTO>()
            .Map<Entities.DeviceAttributeChoice>(mapper)
            .ToObservableHashSet();

        // Each collection is replaced by a new ObservableHashSet built from the mapped items, and
        // anything the output held before is discarded. A null input collection gives null.
        output.CompositionCompliance = input.CompositionCompliance
            ?.Map<Entities.DeviceCompositionCompliance>(mapper)
            .ToObservableHashSet();
        output.CompositionValidationDate = input.CompositionValidationDate;
        output.Contracts = input.Contracts
            ?.Map<Entities.DeviceContract>(mapper)
            .ToObservableHashSet();
        output.DeviceTasks = input.DeviceTasks
            ?.Map<Entities.DeviceTask>(mapper)
            .ToObservableHashSet();
        output.DoubleFields = input.CustomFieldValues
            ?.OfType<Client.DeviceAttributeDouble_DTO>()
            .Map<Entities.DeviceAttributeDouble>(mapper)
            .ToObservableHashSet();
        output.FileFields = input.CustomFieldValues
            ?.OfType<Client.DeviceAttributeFile_DTO>()
            .Map<Entities.DeviceAttributeFile>(mapper)
            .ToObservableHashSet();
        output.Incompliances = input.Incompliances
            ?.Map<Entities.DeviceIncompliance>(mapper)
            .ToObservableHashSet();
        output.LongFields = input.CustomFieldValues
            ?.OfType<Client.DeviceAttributeLong_DTO>()
            .Map<Entities.DeviceAttributeLong>(mapper)
            .ToObservableHashSet();
        output.MarkedForPurge = input.MarkedForPurge;
        output.PmPlanDevices = input.PmPlanDevices
            ?.Map<Entities.PMPlanDevice>(mapper)
            .ToObservableHashSet();
        output.PreventCompositionValidation = input.PreventCompositionValidation;
        // ProblemSRs is assigned directly and does not go through IMapper.
        output.ProblemSRs = input.ProblemSRs;
        output.StateUpdateRecords = input.StateUpdateRecords
            ?.Map<Entities.DeviceStateUpdateRecord>(mapper)
            .ToObservableHashSet();
        output.StringFields = input.CustomFieldValues
            ?.OfType<Client.DeviceAttributeString_DTO>()
            .Map<Entities.DeviceAttributeString>(mapper)
            .ToObservableHashSet();
        output.TimeFields = input.CustomFieldValues
            ?.OfType<Client.DeviceAttributeDatetime_DTO>()
            .Map<Entities.DeviceAttributeDatetime>(mapper)
            .ToObservableHashSet();

        output.WorkProgressReports = input.WorkProgressReports
            ?.Map<Entities.WorkProgressReport>(mapper)
            .ToObservableHashSet();

        return output;
    }

    /// <summary>
    /// Runs the reverse of the DTO-to-entity method. Base fields go first, then each entity set is
    /// mapped and turned into an array.
    /// </summary>
    internal static Client.Device_DTO Map(Entities.Device input, Client.Device_DTO output, IMapper mapper)
    {
        DeviceBaseMapper.Map((Entities.DeviceBase)input, (Client.DeviceBase_DTO)output, mapper);

        // ToArray materialises the mapped items at this point. A null entity set stays null
        // instead of becoming an empty array.
        output.ChoiceFields = input.ChoiceFields
            ?.Map<Client.DeviceAttributeChoice_DTO>(mapper)
            .ToArray();
        output.CompositionCompliance = input.CompositionCompliance
            ?.Map<Client.DeviceCompositionCompliance_DTO>(mapper)
            .ToArray();
        output.CompositionValidationDate = input.CompositionValidationDate;
        output.Contracts = input.Contracts
            ?.Map<Client.DeviceContract_DTO>(mapper)
            .ToArray();
        output.DeviceTasks = input.DeviceTasks
            ?.Map<Client.DeviceTask_DTO>(mapper)
            .ToArray();
        // The typed field sets return as five separate arrays. They are not merged back into one
        // CustomFieldValues list.
        output.DoubleFields = input.DoubleFields
            ?.Map<Client.DeviceAttributeDouble_DTO>(mapper)
            .ToArray();
        output.FileFields = input.FileFields
            ?.Map<Client.DeviceAttributeFile_DTO>(mapper)
            .ToArray();
        output.Incompliances = input.Incompliances
            ?.Map<Client.DeviceIncompliance_DTO>(mapper)
            .ToArray();
        output.LongFields = input.LongFields
            ?.Map<Client.DeviceAttributeLong_DTO>(mapper)
            .ToArray();
        output.MarkedForPurge = input.MarkedForPurge;
        output.PmPlanDevices = input.PmPlanDevices
            ?.Map<Client.PMPlanDevice_DTO>(mapper)
            .ToArray();
        output.PreventCompositionValidation = input.PreventCompositionValidation;
        output.ProblemSRs = input.ProblemSRs;
        output.StateUpdateRecords = input.StateUpdateRecords
            ?.Map<Client.DeviceStateUpdateRecord_DTO>(mapper)
            .ToArray();
        output.StringFields = input.StringFields
            ?.Map<Client.DeviceAttributeString_DTO>(mapper)
            .ToArray();
        output.TimeFields = input.TimeFields
            ?.Map<Client.DeviceAttributeDatetime_DTO>(mapper)
            .ToArray();
        output.WorkProgressReports = input.WorkProgressReports
            ?.Map<Client.WorkProgressReport_DTO>(mapper)
            .ToArray();
        return output;
    }
}
