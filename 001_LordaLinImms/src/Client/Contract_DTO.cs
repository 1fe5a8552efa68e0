/*
 * Maps the full contract record, and one assignee kind bound to a contract, for JSON exchange.
 * Contract_DTO gathers references to organizations, users, calendars, templates and state machines
 * along with collections of related link objects, while ContractDefaultAssignee_DTO points back to
 * its contract, so a populated graph can loop. Each type overrides ClassCode with its own fixed
 * default string.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class Contract_DTO: EntityWithId_DTO, ICanBeDisabled, IDescribed, IHasLastModified, IHasUUID, INamed, INumbered
{
	[JsonPropertyName("classCode")]
	public override string? ClassCode {get; set;} = "e1a9047af7e5f5fb6fca1c659ced0f28";

	/// <summary>
	/// The boolean switches in this class are non-nullable, so any key missing from the JSON leaves
	/// its switch false; a payload cannot express an unspecified value for them.
	/// </summary>
	[JsonPropertyName("allowBilling")]
	public bool AllowBilling {get; set;}

	[JsonPropertyName("allowNonCustomerJobNumbers")]
	public bool AllowNonCustomerJobNumbers {get; set;}

	[JsonPropertyName("calculateTaskSchedule")]
	public bool CalculateTaskSchedule {get; set;}

	[JsonPropertyName("calendar")]
	public WorkCalendar_DTO? Calendar {get; set;}

	[JsonPropertyName("contractFormTemplates")]
	public ICollection<ContractFormTemplate_DTO>? ContractFormTemplates {get; set;}

	[JsonPropertyName("contractServiceTerms")]
	public ContractServiceTerms_DTO? ContractServiceTerms {get; set;}

	[JsonPropertyName("contractingAgent")]
	public Organization_DTO? ContractingAgent {get; set;}

	[JsonPropertyName("contractor")]
	public Organization_DTO? Contractor {get; set;}

	[JsonPropertyName("created")]
	public DateTime? Created {get; set;}

	[JsonPropertyName("createdBy")]
	public User_DTO? CreatedBy {get; set;}

	[JsonPropertyName("customer")]
	public Organization_DTO? Customer {get; set;}

	[JsonPropertyName("defaultAssignees")]
	public ICollection<ContractDefaultAssignee_DTO>? DefaultAssignees {get; set;}

	[JsonPropertyName("defaultCategory")]
	public SRCategory_DTO? DefaultCategory {get; set;}

	[JsonPropertyName("defaultJobNumber")]
	public JobNumber_DTO? DefaultJobNumber {get; set;}

	[JsonPropertyName("description")]
	public string? Description {get; set;}

	/// <summary>
	/// Collections are nullable: null means the key was absent or null in the JSON, which a caller
	/// must check before enumerating, and is distinct from an empty list.
	/// </summary>
	[JsonPropertyName("devices")]
	public ICollection<DeviceContract_DTO>? Devices {get; set;}

	[JsonPropertyName("disableAllNotifications")]
	public bool DisableAllNotifications {get; set;}

	[JsonPropertyName("disabled")]
	public bool Disabled {get; set;}

	/// <summary>
	/// Nullable int, so null for an absent key and an explicit 0 remain separate cases.
	/// </summary>
	[JsonPropertyName("editingGracePeriod")]
	public int? EditingGracePeriod {get; set;}

	[JsonPropertyName("endDate")]
	public DateTime? EndDate {get; set;}

	[JsonPropertyName("includeWorkProgressReport")]
	public bool IncludeWorkProgressReport {get; set;}

	[JsonPropertyName("invoiceStateMachine")]
	public InvoiceStateMachine_DTO? InvoiceStateMachine {get; set;}

	[JsonPropertyName("jobNumbers")]
	public ICollection<ContractJobNumber_DTO>? JobNumbers {get; set;}

	/// <summary>
	/// LastModified sits alongside Updated as a separate JSON key; neither is derived from the
	/// other in this class.
	/// </summary>
	[JsonPropertyName("lastModified")]
	public DateTime? LastModified {get; set;}

	[JsonPropertyName("limitActivityAssignees")]
	public bool LimitActivityAssignees {get; set;}

	[JsonPropertyName("locations")]
	public ICollection<ContractLocation_DTO>? Locations {get; set;}

	[JsonPropertyName("manager")]
	public User_DTO? Manager {get; set;}

	[JsonPropertyName("name")]
	public string? Name {get; set;}

	[JsonPropertyName("number")]
	public string? Number {get; set;}

	/// <summary>
	/// These three past-due timing values are nullable ints, each mapped to its own key; none is
	/// computed from the others here.
	/// </summary>
	[JsonPropertyName("pastDueInterval")]
	public int? PastDueInterval {get; set;}

	[JsonPropertyName("pastDueNearDueTime")]
	public int? PastDueNearDueTime {get; set;}

	[JsonPropertyName("pastDueStartTime")]
	public int? PastDueStartTime {get; set;}

	[JsonPropertyName("printoutRecipients")]
	public ICollection<PrintoutRecipient_DTO>? PrintoutRecipients {get; set;}

	[JsonPropertyName("printoutTemplates")]
	public ICollection<ContractPrintoutTemplate_DTO>? PrintoutTemplates {get; set;}

	[JsonPropertyName("priorities")]
	public ICollection<Priority_DTO>? Priorities {get; set;}

	[JsonPropertyName("requestableAccess")]
	public bool RequestableAccess {get; set;}

	[JsonPropertyName("smsNotificationRules")]
	public ICollection<SmsContractNotificationRule_DTO>? SmsNotificationRules {get; set;}

	/// <summary>
	/// Typed as SRExternalNumber, without the _DTO suffix used by most nested references in this
	/// class.
	/// </summary>
	[JsonPropertyName("srExternalNumber")]
	public SRExternalNumber? SrExternalNumber {get; set;}

	[JsonPropertyName("srTaskRuleGenerations")]
	public bool SrTaskRuleGenerations {get; set;}

	[JsonPropertyName("srTemplate")]
	public ContractSRTemplate_DTO? SrTemplate {get; set;}

	[JsonPropertyName("startDate")]
	public DateTime? StartDate {get; set;}

	[JsonPropertyName("status")]
	public ContractStatus? Status {get; set;}

	/// <summary>
	/// A plain flag that defaults to false; TemplateLinks below is a separate collection and is
	/// neither filled nor checked from this flag.
	/// </summary>
	[JsonPropertyName("template")]
	public bool Template {get; set;}

	[JsonPropertyName("templateLinks")]
	public ICollection<ContractTemplateLink_DTO>? TemplateLinks {get; set;}

	[JsonPropertyName("trackBillableLabor")]
	public bool TrackBillableLabor {get; set;}

	[JsonPropertyName("trackMaterialUsage")]
	public bool TrackMaterialUsage {get; set;}

	[JsonPropertyName("trackMiscellaneousExpenses")]
	public bool TrackMiscellaneousExpenses {get; set;}

	[JsonPropertyName("updated")]
	public DateTime? Updated {get; set;}

	[JsonPropertyName("updatedBy")]
	public User_DTO? UpdatedBy {get; set;}

	[JsonPropertyName("uuid")]
	public string? Uuid {get; set;}
}

public class ContractDefaultAssignee_DTO: Assignee_DTO
{
	[JsonPropertyName("classCode")]
	public override string? ClassCode {get; set;} = "217025abd9ecbf097f21b14091ff0e95";

	/// <summary>
	/// Back-reference to the owning contract; if that contract also lists this assignee in
	/// DefaultAssignees, the two objects reference each other.
	/// </summary>
	[JsonPropertyName("contract")]
	public Contract_DTO? Contract {get; set;}
}
