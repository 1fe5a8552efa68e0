/*
 * Copies a contract between its client DTO and its entity form, in both directions, by assigning
 * each property onto a caller-supplied output object and returning it. Fields shared with other
 * entities go first through EntityWithIdMapper. Flags, dates and text are assigned directly. Every
 * related object and collection is handed back to the same IMapper, so one call can fan out into
 * the mappers for calendars, organizations, users, templates and the rest. Collections become EF
 * Core ObservableHashSet instances on the entity side and arrays on the DTO side.
 */
using System.Linq;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Data.Mappers;

internal static class ContractMapper
{
    /// <summary>
    /// Fills an existing entity from a DTO without reading its current state first. Every listed
    /// property is overwritten, navigations and collections included, so an entity loaded with
    /// children loses those references and gets whatever the mapper builds from the DTO. Input and
    /// output are dereferenced without checks, so neither may be null.
    /// </summary>
    internal static Data.Entities.Contract Map(Client.Contract_DTO input, Data.Entities.Contract output, IMapper mapper)
    {
        // The shared EntityWithIdMapper fields are set before the contract-specific ones below.
        EntityWithIdMapper.Map(input, output, mapper);
        output.AllowBilling = input.AllowBilling;
        output.AllowNonCustomerJobNumbers = input.AllowNonCustomerJobNumbers;
        output.CalculateTaskSchedule = input.CalculateTaskSchedule;
        // Single references pass only the DTO value to the mapper, never output's current
        // Calendar. The assigned object is therefore whatever the mapper returns for that DTO, not
        // an update of the one already attached.
        output.Calendar = mapper.Map<Data.Entities.WorkCalendar>(input.Calendar);
        // The ?. chain leaves the entity collection null, not empty, when the DTO collection is
        // null. Otherwise each item is mapped and gathered into a new ObservableHashSet, using the
        // EF Core extension that needs the Microsoft.EntityFrameworkCore using. Items the set
        // treats as equal are kept once, so three DTOs of which two map to equal entities give a
        // set of two.
        output.ContractFormTemplates = input.ContractFormTemplates?.Map<Data.Entities.ContractFormTemplate>(mapper)?.ToObservableHashSet();
        output.ContractingAgent = mapper.Map<Data.Entities.Organization>(input.ContractingAgent);
        output.Contractor = mapper.Map<Data.Entities.Organization>(input.Contractor);
        output.ContractServiceTerms = mapper.Map<Data.Entities.ContractServiceTerms>(input.ContractServiceTerms);
        // Created, LastModified, Updated and Uuid are taken verbatim from the DTO, so whatever the
        // client sends is what the entity gets.
        output.Created = input.Created;
        output.CreatedBy = mapper.Map<Data.Entities.User>(input.CreatedBy);
        output.Customer = mapper.Map<Data.Entities.Organization>(input.Customer);
        output.DefaultAssignees = input.DefaultAssignees?.Map<Data.Entities.ContractDefaultAssignee>(mapper)?.ToObservableHashSet();
        output.DefaultCategory = mapper.Map<Data.Entities.SRCategory>(input.DefaultCategory);
        output.DefaultJobNumber = mapper.Map<Data.Entities.JobNumber>(input.DefaultJobNumber);
        output.Description = input.Description;
        output.Devices = input.Devices?.Map<Data.Entities.DeviceContract>(mapper)?.ToObservableHashSet();
        output.DisableAllNotifications = input.DisableAllNotifications;
        output.Disabled = input.Disabled;
        output.EditingGracePeriod = input.EditingGracePeriod;
        output.EndDate = input.EndDate;
        output.IncludeWorkProgressReport = input.IncludeWorkProgressReport;
        output.InvoiceStateMachine = mapper.Map<Data.Entities.InvoiceStateMachine>(input.InvoiceStateMachine);
        output.JobNumbers = input.JobNumbers?.Map<Data.Entities.ContractJobNumber>(mapper)?.ToObservableHashSet();
        output.LastModified = input.LastModified;
        output.LimitActivityAssignees = input.LimitActivityAssignees;
        output.Locations = input.Locations?.Map<Data.Entities.ContractLocation>(mapper)?.ToObservableHashSet();
        output.Manager = mapper.Map<Data.Entities.User>(input.Manager);
        output.Name = input.Name;
        output.Number = input.Number;
        output.PastDueInterval = input.PastDueInterval;
        output.PastDueNearDueTime = input.PastDueNearDueTime;
        output.PastDueStartTime = input.PastDueStartTime;
        output.PrintoutRecipients = input.PrintoutRecipients?.Map<Data.Entities.PrintoutRecipient>(mapper)?.ToObservableHashSet();
        output.PrintoutTemplates = input.PrintoutTemplates?.Map<Data.Entities.ContractPrintoutTemplate>(mapper)?.ToObservableHashSet();
        output.Priorities = input.Priorities?.Map<Data.Entities.Priority>(mapper)?.ToObservableHashSet();
        output.RequestableAccess = input.RequestableAccess;
        output.SmsNotificationRules = input.SmsNotificationRules?.Map<Data.Entities.SmsContractNotificationRule>(mapper)?.ToObservableHashSet();
        output.SrExternalNumber = input.SrExternalNumber;
        output.SrTemplate = mapper.Map<Data.Entities.ContractSRTemplate>(input.SrTemplate);
        // Assigned directly rather than mapped, so this property must have the same type on both
        // sides.
        output.SrTaskRuleGenerations = input.SrTaskRuleGenerations;
        output.StartDate = input.StartDate;
        output.Status = input.Status;
        output.Template = input.Template;
        output.TemplateLinks = input.TemplateLinks?.Map<Data.Entities.ContractTemplateLink>(mapper)?.ToObservableHashSet();
        output.TrackBillableLabor = input.TrackBillableLabor;
        output.TrackMaterialUsage = input.TrackMaterialUsage;
        output.TrackMiscellaneousExpenses = input.TrackMiscellaneousExpenses;
        output.Updated = input.Updated;
        output.UpdatedBy = mapper.Map<Data.Entities.User>(input.UpdatedBy);
        output.Uuid = input.Uuid;
        return output;
    }

    /// <summary>
    /// Fills a DTO from an entity using the same property list. A property added to one direction
    /// needs its counterpart in the other to round-trip.
    /// </summary>
    internal static Client.Contract_DTO Map(Data.Entities.Contract input, Client.Contract_DTO output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.AllowBilling = input.AllowBilling;
        output.AllowNonCustomerJobNumbers = input.AllowNonCustomerJobNumbers;
        output.CalculateTaskSchedule = input.CalculateTaskSchedule;
        output.Calendar = mapper.Map<Client.WorkCalendar_DTO>(input.Calendar);
        // LINQ ToArray turns each set into an array, and a null entity collection stays null on
        // the DTO. Element order follows the hash set's enumeration, which is not a guaranteed
        // order.
        output.ContractFormTemplates = input.ContractFormTemplates?.Map<Client.ContractFormTemplate_DTO>(mapper)?.ToArray();
        output.ContractingAgent = mapper.Map<Client.Organization_DTO>(input.ContractingAgent);
        output.Contractor = mapper.Map<Client.Organization_DTO>(input.Contractor);
        output.ContractServiceTerms = mapper.Map<Client.ContractServiceTerms_DTO>(input.ContractServiceTerms);
        output.Created = input.Created;
        output.CreatedBy = mapper.Map<Client.User_DTO>(input.CreatedBy);
        output.Customer = mapper.Map<Client.Organization_DTO>(input.Customer);
        output.DefaultAssignees = input.DefaultAssignees?.Map<Client.ContractDefaultAssignee_DTO>(mapper)?.ToArray();
        output.DefaultCategory = mapper.Map<Client.SRCategory_DTO>(input.DefaultCategory);
        output.DefaultJobNumber = mapper.Map<Client.JobNumber_DTO>(input.DefaultJobNumber);
        output.Description = input.Description;
        output.Devices = input.Devices?.Map<Client.DeviceContract_DTO>(mapper)?.ToArray();
        output.DisableAllNotifications = input.DisableAllNotifications;
        output.Disabled = input.Disabled;
        output.EditingGracePeriod = input.EditingGracePeriod;
        output.EndDate = input.EndDate;
        output.IncludeWorkProgressReport = input.IncludeWorkProgressReport;
        output.InvoiceStateMachine = mapper.Map<Client.InvoiceStateMachine_DTO>(input.InvoiceStateMachine);
        output.JobNumbers = input.JobNumbers?.Map<Client.ContractJobNumber_DTO>(mapper)?.ToArray();
        output.LastModified = input.LastModified;
        output.LimitActivityAssignees = input.LimitActivityAssignees;
        output.Locations = input.Locations?.Map<Client.ContractLocation_DTO>(mapper)?.ToArray();
        output.Manager = mapper.Map<Client.User_DTO>(input.Manager);
        output.Name = input.Name;
        output.Number = input.Number;
        output.PastDueInterval = input.PastDueInterval;
        output.PastDueNearDueTime = input.PastDueNearDueTime;
        output.PastDueStartTime = input.PastDueStartTime;
        output.PrintoutRecipients = input.PrintoutRecipients?.Map<Client.PrintoutRecipient_DTO>(mapper)?.ToArray();
        output.PrintoutTemplates = input.PrintoutTemplates?.Map<Client.ContractPrintoutTemplate_DTO>(mapper)?.ToArray();
        output.Priorities = input.Priorities?.Map<Client.Priority_DTO>(mapper)?.ToArray();
        output.RequestableAccess = input.RequestableAccess;
        output.SmsNotificationRules = input.SmsNotificationRules?.Map<Client.SmsContractNotificationRule_DTO>(mapper)?.ToArray();
        output.SrExternalNumber = input.SrExternalNumber;
        output.SrTaskRuleGenerations = input.SrTaskRuleGenerations;
        output.SrTemplate = mapper.Map<Client.ContractSRTemplate_DTO>(input.SrTemplate);
        output.StartDate = input.StartDate;
        output.Status = input.Status;
        output.Template = input.Template;
        output.TemplateLinks = input.TemplateLinks?.Map<Client.ContractTemplateLink_DTO>(mapper)?.ToArray();
        output.TrackBillableLabor = input.TrackBillableLabor;
        output.TrackMaterialUsage = input.TrackMaterialUsage;
        output.TrackMiscellaneousExpenses = input.TrackMiscellaneousExpenses;
        output.Updated = input.Updated;
        output.UpdatedBy = mapper.Map<Client.User_DTO>(input.UpdatedBy);
        output.Uuid = input.Uuid;
        return output;
    }
}
