using LordaLin.Imms.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// SR_DTO: SR.
    /// </summary>
    /// <generated />
    public class SR_DTO : EntityWithId_DTO, IHasLastModified, IHasUUID, INamed, INumbered
    {
        /// <summary>
        /// IHasClassCode.ClassCode:
        /// </summary>
        /// <generated />
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "920be572968f0349d51104c22dcadc42";

        /// <summary>
        /// SR.acknowledgedDate: Acknowledged Date.
        /// The date on which the service request was acknowledged. This can be set by maintenance auto assignment using the 'FMContractSREUtil.eresolutionsm.acknowledgedDate' SIR property.
        /// </summary>
        /// <generated />
        [JsonPropertyName("acknowledgedDate")]
        public DateTime? AcknowledgedDate { get; set; }

        /// <summary>
        /// SR.activities: Activities.
        /// SRAsset.externalRequests: Activities.
        /// Collection of activities associated with the service request or service request asset.
        /// </summary>
        /// <generated />
        [JsonPropertyName("activities")]
        public ICollection<Activity_DTO> Activities { get; set; }

        /// <summary>
        /// SR.actualStart: Actual Start.
        /// Actual Start Date and Time of the Service Request.
        /// </summary>
        /// <generated />
        [JsonPropertyName("actualStart")]
        public DateTime? ActualStart { get; set; }

        /// <summary>
        /// SR.allTasks: All Tasks.
        /// </summary>
        /// <generated />
        [JsonPropertyName("allTasks")]
        public long? AllTasks { get; set; }

        /// <summary>
        /// SR.allUpdates: All Updates.
        /// Collection of all updates specific to the entity.
        /// </summary>
        /// <generated />
        [JsonPropertyName("allUpdates")]
        public ICollection<ImmsEntityUpdate_DTO> AllUpdates { get; set; }

        /// <summary>
        /// SR.assigned: Assigned.
        /// All users and people who are assigned through assignments in this SR.
        /// </summary>
        /// <generated />
        [JsonPropertyName("assigned")]
        public ICollection<SRAssignee_DTO> Assigned { get; set; }

        /// <summary>
        /// SR.benchmarkTimes: Benchmark Times.
        /// </summary>
        /// <generated />
        [JsonPropertyName("benchmarkTimes")]
        public ICollection<BenchmarkTime_DTO> BenchmarkTimes { get; set; }

        /// <summary>
        /// SR.billOfMaterial: Bill of Material.
        /// The bill of material for this service request.
        /// </summary>
        /// <generated />
        [JsonPropertyName("billOfMaterial")]
        public BillOfMaterial_DTO BillOfMaterial { get; set; }

        /// <summary>
        /// SR.budget: Budget.
        /// Service Budget for this Service Request. This is set based on category and contract budget settings.
        /// </summary>
        /// <generated />
        [JsonPropertyName("budget")]
        public ServiceBudget_DTO Budget { get; set; }

        /// <summary>
        /// SR.category: Category.
        /// The category for the service request.
        /// </summary>
        /// <generated />
        [JsonPropertyName("category")]
        public SRCategory_DTO Category { get; set; }

        /// <summary>
        /// SR.cause: Cause.
        /// The problem cause for the service request.
        /// </summary>
        /// <generated />
        [JsonPropertyName("cause")]
        public ProblemCause_DTO Cause { get; set; }

        /// <summary>
        /// SR.chargeSummary: Charge Summary.
        /// The invoice charge summary.
        /// </summary>
        /// <generated />
        [JsonPropertyName("chargeSummary")]
        public ChargeSummary_DTO ChargeSummary { get; set; }

        /// <summary>
        /// SR.choiceFields: Choice Fields.
        /// </summary>
        /// <generated />
        [JsonPropertyName("choiceFields")]
        public ICollection<SRAttributeChoice_DTO> ChoiceFields { get; set; }

        /// <summary>
        /// SR.closed: Closed.
        /// The date and time the service request was closed.
        /// </summary>
        /// <generated />
        [JsonPropertyName("closed")]
        public DateTime? Closed { get; set; }

        /// <summary>
        /// SR.completedTasks: Completed Tasks.
        /// </summary>
        /// <generated />
        [JsonPropertyName("completedTasks")]
        public long? CompletedTasks { get; set; }

        /// <summary>
        /// SR.completedTasksPercent: Completed Tasks Percent.
        /// </summary>
        /// <generated />
        [JsonPropertyName("completedTasksPercent")]
        public long? CompletedTasksPercent { get; set; }

        /// <summary>
        /// SR.completedTimePercent: Completed Time Percent.
        /// </summary>
        /// <generated />
        [JsonPropertyName("completedTimePercent")]
        public long? CompletedTimePercent { get; set; }

        /// <summary>
        /// SR.contract: Contract.
        /// The service contract.
        /// </summary>
        /// <generated />
        [JsonPropertyName("contract")]
        public Contract_DTO Contract { get; set; }

        /// <summary>
        /// SR.cpi: Cost Performance Index.
        /// </summary>
        /// <generated />
        [JsonPropertyName("cpi")]
        public double? Cpi { get; set; }

        /// <summary>
        /// SR.created: Created.
        /// The date and time the service request was created.
        /// </summary>
        /// <generated />
        [JsonPropertyName("created")]
        public DateTime? Created { get; set; }

        /// <summary>
        /// SR.createdBy: Created By.
        /// The user who created the service request.
        /// </summary>
        /// <generated />
        [JsonPropertyName("createdBy")]
        public User_DTO CreatedBy { get; set; }

        /// <summary>
        /// SR.createdFromField: Created From Field.
        /// The work form field that the service request was created from.
        /// </summary>
        /// <generated />
        [JsonPropertyName("createdFromField")]
        public WorkFormAttributeDefinition_DTO CreatedFromField { get; set; }

        /// <summary>
        /// SR.createdFromTask: Created From Task.
        /// The task the service request was created from.
        /// </summary>
        /// <generated />
        [JsonPropertyName("createdFromTask")]
        public ImmsTask_DTO CreatedFromTask { get; set; }

        /// <summary>
        /// SR.customFieldAssociations: Custom Field Associations.
        /// </summary>
        /// <generated />
        [JsonPropertyName("customFieldAssociations")]
        public IList<EavAssociation_DTO> CustomFieldAssociations { get; set; }

        /// <summary>
        /// SR.customFieldValues: Custom Field Values.
        /// </summary>
        /// <generated />
        [JsonPropertyName("customFieldValues")]
        public IList<EavValue_DTO> CustomFieldValues { get; set; }

        /// <summary>
        /// SR.description: Description.
        /// A more detailed description of the SR.
        /// </summary>
        /// <generated />
        [JsonPropertyName("description")]
        public string Description { get; set; }

        /// <summary>
        /// SR.device: Device.
        /// Device that this Service Request is created for.
        /// </summary>
        /// <generated />
        [JsonPropertyName("device")]
        public Device_DTO Device { get; set; }

        /// <summary>
        /// SR.devices: Devices.
        /// Device Issues containing Devices with associated Symptoms/Units for this SR.
        /// </summary>
        /// <generated />
        [JsonPropertyName("devices")]
        public ICollection<DeviceIssue_DTO> Devices { get; set; }

        /// <summary>
        /// SR.doubleFields: Double Fields.
        /// </summary>
        /// <generated />
        [JsonPropertyName("doubleFields")]
        public ICollection<SRAttributeDouble_DTO> DoubleFields { get; set; }

        /// <summary>
        /// SR.drawingPin: Drawing Pin.
        /// The drawing pin the device of this SR was placed on.
        /// </summary>
        /// <generated />
        [JsonPropertyName("drawingPin")]
        public DrawingPin_DTO DrawingPin { get; set; }

        /// <summary>
        /// SR.dueDate: Due Date.
        /// Projected Completion Date of the Service Request.
        /// </summary>
        /// <generated />
        [JsonPropertyName("dueDate")]
        public DateTime? DueDate { get; set; }

        /// <summary>
        /// SR.dueDateAutoAssigned: Due Date Auto Assigned.
        /// </summary>
        /// <generated />
        [JsonPropertyName("dueDateAutoAssigned")]
        public bool DueDateAutoAssigned { get; set; }

        /// <summary>
        /// SR.earnedMinutes: Earned Minutes.
        /// </summary>
        /// <generated />
        [JsonPropertyName("earnedMinutes")]
        public int? EarnedMinutes { get; set; }

        /// <summary>
        /// SR.estimateFile: Estimate File.
        /// Solved demand file containing estimate of the service order. This file is to be matched with the contract assigned to the SR.
        /// </summary>
        /// <generated />
        [JsonPropertyName("estimateFile")]
        public FileMetaData_DTO EstimateFile { get; set; }

        /// <summary>
        /// SR.estimatedCost: Estimated Cost.
        /// Estimated Cost for this Service Request in case it is a quote that is still not confirmed. 
        /// When a quote gets confirmed, the charge summary gets the same values.
        /// </summary>
        /// <generated />
        [JsonPropertyName("estimatedCost")]
        public Price_DTO EstimatedCost { get; set; }

        /// <summary>
        /// SR.estimatedMinutes: Estimated Minutes.
        /// </summary>
        /// <generated />
        [JsonPropertyName("estimatedMinutes")]
        public int? EstimatedMinutes { get; set; }

        /// <summary>
        /// SR.externalNumber: External Number.
        /// An externally provided identifier for the service request.
        /// </summary>
        /// <generated />
        [JsonPropertyName("externalNumber")]
        public string ExternalNumber { get; set; }

        /// <summary>
        /// SR.fileFields: File Fields.
        /// </summary>
        /// <generated />
        [JsonPropertyName("fileFields")]
        public ICollection<SRAttributeFile_DTO> FileFields { get; set; }

        /// <summary>
        /// SR.fromLinks: From Links.
        /// SRAsset.fromLinks: From Links.
        /// All links originating from this source SR or its source asset entity.
        /// </summary>
        /// <generated />
        [JsonPropertyName("fromLinks")]
        public ICollection<SRLink_DTO> FromLinks { get; set; }

        /// <summary>
        /// SR.groupingEntityBuildId: Grouping Entity Build ID.
        /// Unique identifier of parent build entity that started the grouping of the Service Request. Devices, Rooms, etc.
        /// </summary>
        /// <generated />
        [JsonPropertyName("groupingEntityBuildId")]
        public int GroupingEntityBuildId { get; set; }

        /// <summary>
        /// SR.initialCause: Initial Cause.
        /// The initial problem cause for the service request. Typically set by an end user.
        /// </summary>
        /// <generated />
        [JsonPropertyName("initialCause")]
        public ProblemCause_DTO InitialCause { get; set; }

        /// <summary>
        /// SR.initialDeviceIssues: Initial Device Issues.
        /// Intial Device Issues. This comes directly from the device symptoms page when an end user is requesting service.
        /// </summary>
        /// <generated />
        [JsonPropertyName("initialDeviceIssues")]
        public ICollection<InitialDeviceIssue_DTO> InitialDeviceIssues { get; set; }

        /// <summary>
        /// SR.initialEstimatedCost: Initial Estimated Cost.
        /// The initial estimate of the service request.
        /// </summary>
        /// <generated />
        [JsonPropertyName("initialEstimatedCost")]
        public Price_DTO InitialEstimatedCost { get; set; }

        /// <summary>
        /// SR.initialSymptoms: Initial Symptoms.
        /// Collection of initial symptoms reported by an end user.
        /// </summary>
        /// <generated />
        [JsonPropertyName("initialSymptoms")]
        public ICollection<SRInitialSymptom_DTO> InitialSymptoms { get; set; }

        /// <summary>
        /// SR.invoice: Invoice.
        /// The invoice.
        /// </summary>
        /// <generated />
        [JsonPropertyName("invoice")]
        public Invoice_DTO Invoice { get; set; }

        /// <summary>
        /// SR.jobNumber: Job Number.
        /// </summary>
        /// <generated />
        [JsonPropertyName("jobNumber")]
        public JobNumber_DTO JobNumber { get; set; }

        /// <summary>
        /// SR.lastModified: Last Modified Date.
        /// The date and time that the entity record or any of its sub entities were last modified. 
        /// </summary>
        /// <generated />
        [JsonPropertyName("lastModified")]
        public DateTime? LastModified { get; set; }

        /// <summary>
        /// SR.lastStateChange: Last State Change.
        /// The date and time that the last state change to this entity has occured.
        /// </summary>
        /// <generated />
        [JsonPropertyName("lastStateChange")]
        public DateTime? LastStateChange { get; set; }

        /// <summary>
        /// SR.lastStateUpdate: Last State Update.
        /// SRAsset.lastStateUpdate: Last State Update.
        /// The nullable last state update for this entity.
        /// </summary>
        /// <generated />
        [JsonPropertyName("lastStateUpdate")]
        public SRStateUpdateRecord_DTO LastStateUpdate { get; set; }

        /// <summary>
        /// SR.lastTaskCompleted: Last Task Completed.
        /// </summary>
        /// <generated />
        [JsonPropertyName("lastTaskCompleted")]
        public DateTime? LastTaskCompleted { get; set; }

        /// <summary>
        /// SR.lastTransferedDate: Last Transfered Date.
        /// </summary>
        /// <generated />
        [JsonPropertyName("lastTransferedDate")]
        public DateTime? LastTransferedDate { get; set; }

        /// <summary>
        /// SR.lastUpdate: Last Update.
        /// The last update to this SR.
        /// </summary>
        /// <generated />
        [JsonPropertyName("lastUpdate")]
        public SRUpdate_DTO LastUpdate { get; set; }

        /// <summary>
        /// SR.lastUpdateComment: Last Update Comment.
        /// </summary>
        /// <generated />
        [JsonPropertyName("lastUpdateComment")]
        public string LastUpdateComment { get; set; }

        /// <summary>
        /// SR.location: Location.
        /// </summary>
        /// <generated />
        [JsonPropertyName("location")]
        public Location_DTO Location { get; set; }

        /// <summary>
        /// SR.longFields: Long Fields.
        /// </summary>
        /// <generated />
        [JsonPropertyName("longFields")]
        public ICollection<SRAttributeLong_DTO> LongFields { get; set; }

        /// <summary>
        /// SR.name: Name.
        /// Name of the person, place, thing, etc.
        /// </summary>
        /// <generated />
        [JsonPropertyName("name")]
        public string Name { get; set; }

        /// <summary>
        /// SR.number: Number.
        /// A unique number that is assigned to the service request.
        /// </summary>
        /// <generated />
        [JsonPropertyName("number")]
        public string Number { get; set; }

        /// <summary>
        /// SR.occurrenceDate: Occurrence Date.
        /// The date the SR occurred, 
        /// </summary>
        /// <generated />
        [JsonPropertyName("occurrenceDate")]
        public DateTime? OccurrenceDate { get; set; }

        /// <summary>
        /// SR.origin: Origin.
        /// Where the service request originated.
        /// </summary>
        /// <generated />
        [JsonPropertyName("origin")]
        public Origin? Origin { get; set; }

        /// <summary>
        /// SR.overBudget: Over Budget.
        /// </summary>
        /// <generated />
        [JsonPropertyName("overBudget")]
        public bool OverBudget { get; set; }

        /// <summary>
        /// SR.plannedStart: Planned Start.
        /// Planned Start Date and Time of the Service Request.
        /// </summary>
        /// <generated />
        [JsonPropertyName("plannedStart")]
        public DateTime? PlannedStart { get; set; }

        /// <summary>
        /// SR.pmRule: PM Rule.
        /// The preventative maintenance task rule for the service request.
        /// </summary>
        /// <generated />
        [JsonPropertyName("pmRule")]
        public PMRule_DTO PmRule { get; set; }

        /// <summary>
        /// SR.priority: Priority.
        /// The priority.
        /// </summary>
        /// <generated />
        [JsonPropertyName("priority")]
        public Priority_DTO Priority { get; set; }

        /// <summary>
        /// SR.remainingMinutes: Remaining Minutes.
        /// </summary>
        /// <generated />
        [JsonPropertyName("remainingMinutes")]
        public int? RemainingMinutes { get; set; }

        /// <summary>
        /// SR.reportedOn: Reported On.
        /// The date and time the service request was reported.
        /// </summary>
        /// <generated />
        [JsonPropertyName("reportedOn")]
        public DateTime? ReportedOn { get; set; }

        /// <summary>
        /// SR.resolution: Resolution.
        /// How the service request was resolved.
        /// </summary>
        /// <generated />
        [JsonPropertyName("resolution")]
        public Resolution_DTO Resolution { get; set; }

        /// <summary>
        /// SR.sourceRule: Source Rule.
        /// The task rule that generated the work request, if the service request was not generated from a PM rule.
        /// </summary>
        /// <generated />
        [JsonPropertyName("sourceRule")]
        public SRTaskRule_DTO SourceRule { get; set; }

        /// <summary>
        /// SR.sourceRuleGroupingEntityId: Source Rule Grouping Entity ID.
        /// If the sourceRule is grouping, this will be the id  of the generic entity used.
        /// For Room/Device source rules, this is the device/room Id.
        /// </summary>
        /// <generated />
        [JsonPropertyName("sourceRuleGroupingEntityId")]
        public long? SourceRuleGroupingEntityId { get; set; }

        /// <summary>
        /// SR.sourceRuleLocationType: Source Rule Location Type.
        /// The location type of the source rule if grouping. If not grouping, 
        /// this is just the source rule's location type.
        /// </summary>
        /// <generated />
        [JsonPropertyName("sourceRuleLocationType")]
        public LocationType_DTO SourceRuleLocationType { get; set; }

        /// <summary>
        /// SR.state: State.
        /// Current state of the service request.
        /// </summary>
        /// <generated />
        [JsonPropertyName("state")]
        public SRState_DTO State { get; set; }

        /// <summary>
        /// SR.stateReason: State Reason.
        /// Reason the service request is currently at the current state.
        /// </summary>
        /// <generated />
        [JsonPropertyName("stateReason")]
        public SRStateReason_DTO StateReason { get; set; }

        /// <summary>
        /// SR.stateUpdateRecords: State Update Records.
        /// All state update records for this service request.
        /// </summary>
        /// <generated />
        [JsonPropertyName("stateUpdateRecords")]
        public ICollection<SRStateUpdateRecord_DTO> StateUpdateRecords { get; set; }

        /// <summary>
        /// SR.stringFields: String Fields.
        /// </summary>
        /// <generated />
        [JsonPropertyName("stringFields")]
        public ICollection<SRAttributeString_DTO> StringFields { get; set; }

        /// <summary>
        /// SR.subscriptions: Subscriptions.
        /// The subscriptions for the service request.
        /// </summary>
        /// <generated />
        [JsonPropertyName("subscriptions")]
        public ICollection<SRSubscription_DTO> Subscriptions { get; set; }

        /// <summary>
        /// SR.symptoms: Symptoms.
        /// Symptoms added to the service request.
        /// </summary>
        /// <generated />
        [JsonPropertyName("symptoms")]
        public ICollection<SRSymptom_DTO> Symptoms { get; set; }

        /// <summary>
        /// SR.tasks: Tasks.
        /// Tasks for this SR that will be used to complete the work.
        /// SRAsset.tasks: Tasks.
        /// Collection of tasks associated with the service request or service request asset.
        /// </summary>
        /// <generated />
        [JsonPropertyName("tasks")]
        public ICollection<ImmsTask_DTO> Tasks { get; set; }

        /// <summary>
        /// SR.timeFields: Time Fields.
        /// </summary>
        /// <generated />
        [JsonPropertyName("timeFields")]
        public ICollection<SRAttributeDatetime_DTO> TimeFields { get; set; }

        /// <summary>
        /// SR.toLinks: To Links.
        /// SRAsset.toLinks: To Links.
        /// All links pointing to this source SR or its source asset entity.
        /// </summary>
        /// <generated />
        [JsonPropertyName("toLinks")]
        public ICollection<SRLink_DTO> ToLinks { get; set; }

        /// <summary>
        /// SR.totalActivityMinutes: Total Activity Minutes.
        /// </summary>
        /// <generated />
        [JsonPropertyName("totalActivityMinutes")]
        public int TotalActivityMinutes { get; set; }

        /// <summary>
        /// SR.totalBillableLaborMinutes: Total Billable Labor Minutes.
        /// </summary>
        /// <generated />
        [JsonPropertyName("totalBillableLaborMinutes")]
        public int TotalBillableLaborMinutes { get; set; }

        /// <summary>
        /// SR.transferredFrom: Transferred From.
        /// The service request this one is transferred from.
        /// </summary>
        /// <generated />
        [JsonPropertyName("transferredFrom")]
        public SR_DTO TransferredFrom { get; set; }

        /// <summary>
        /// SR.transferredTo: Transferred To.
        /// The service requests this one was transferred to.
        /// </summary>
        /// <generated />
        [JsonPropertyName("transferredTo")]
        public ICollection<SR_DTO> TransferredTo { get; set; }

        /// <summary>
        /// SR.updated: Updated.
        /// The date and time the service request was updated.
        /// </summary>
        /// <generated />
        [JsonPropertyName("updated")]
        public DateTime? Updated { get; set; }

        /// <summary>
        /// SR.updatedBy: Updated By.
        /// The user who updated the SR.
        /// </summary>
        /// <generated />
        [JsonPropertyName("updatedBy")]
        public User_DTO UpdatedBy { get; set; }

        /// <summary>
        /// SR.updates: Updates.
        /// </summary>
        /// <generated />
        [JsonPropertyName("updates")]
        public ICollection<SRUpdate_DTO> Updates { get; set; }

        /// <summary>
        /// SR.uuid: Universal Unique Identifier.
        /// A globally unique identifier used to aid in tracking entities.
        /// </summary>
        /// <generated />
        [JsonPropertyName("uuid")]
        public string Uuid { get; set; }

        /// <summary>
        /// SR.workTickets: Work Tickets.
        /// </summary>
        /// <generated />
        [JsonPropertyName("workTickets")]
        public ICollection<WT_DTO> WorkTickets { get; set; }

        /// <summary>
        /// SR_DTO.SR_DTO().
        /// </summary>
        /// <generated />
        public SR_DTO()
        {
        }
    }
}
