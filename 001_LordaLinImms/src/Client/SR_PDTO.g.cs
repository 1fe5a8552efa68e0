using LordaLin.Imms.Client;
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// SR_PDTO: SR.
    /// </summary>
    /// <generated />
    public class SR_PDTO : GenericDescribed_PDTO
    {
        /// <summary>
        /// SR.acknowledgedDate: Acknowledged Date.
        /// The date on which the service request was acknowledged. This can be set by maintenance auto assignment using the 'FMContractSREUtil.eresolutionsm.acknowledgedDate' SIR property.
        /// </summary>
        /// <generated />
        [JsonPropertyName("acknowledgedDate")]
        public DateTime? AcknowledgedDate { get; set; }

        /// <summary>
        /// SR.actualFinishDate: Actual Finish Date.
        /// </summary>
        /// <generated />
        [JsonPropertyName("actualFinishDate")]
        public DateTime? ActualFinishDate { get; set; }

        /// <summary>
        /// SR.actualStartDate: Actual Start Date.
        /// </summary>
        /// <generated />
        [JsonPropertyName("actualStartDate")]
        public DateTime? ActualStartDate { get; set; }

        /// <summary>
        /// SR.allCompletedTasks: All Completed Tasks.
        /// </summary>
        /// <generated />
        [JsonPropertyName("allCompletedTasks")]
        public long? AllCompletedTasks { get; set; }

        /// <summary>
        /// SR.allTasks: All Tasks.
        /// </summary>
        /// <generated />
        [JsonPropertyName("allTasks")]
        public long? AllTasks { get; set; }

        /// <summary>
        /// SR.assigned: Assigned.
        /// </summary>
        /// <generated />
        [JsonPropertyName("assigned")]
        public ICollection<Generic_PDTO> Assigned { get; set; }

        /// <summary>
        /// SR.category: Category.
        /// </summary>
        /// <generated />
        [JsonPropertyName("category")]
        public SRCategory_PDTO Category { get; set; }

        /// <summary>
        /// SR.cause: Cause.
        /// </summary>
        /// <generated />
        [JsonPropertyName("cause")]
        public Generic_PDTO Cause { get; set; }

        /// <summary>
        /// SR.closed: Closed.
        /// </summary>
        /// <generated />
        [JsonPropertyName("closed")]
        public DateTime? Closed { get; set; }

        /// <summary>
        /// SR.contract: Contract.
        /// </summary>
        /// <generated />
        [JsonPropertyName("contract")]
        public Contract_PDTO Contract { get; set; }

        /// <summary>
        /// SR.cpi: Cost Performance Index.
        /// </summary>
        /// <generated />
        [JsonPropertyName("cpi")]
        public double? Cpi { get; set; }

        /// <summary>
        /// SR.created: Created.
        /// </summary>
        /// <generated />
        [JsonPropertyName("created")]
        public DateTime? Created { get; set; }

        /// <summary>
        /// SR.createdBy: Created By.
        /// </summary>
        /// <generated />
        [JsonPropertyName("createdBy")]
        public Generic_PDTO CreatedBy { get; set; }

        /// <summary>
        /// SR.customFieldValues: Custom Field Values.
        /// </summary>
        /// <generated />
        [JsonPropertyName("customFieldValues")]
        public IList<EavValue_PDTO> CustomFieldValues { get; set; }

        /// <summary>
        /// SR.device: Device.
        /// </summary>
        /// <generated />
        [JsonPropertyName("device")]
        public Device_PDTO Device { get; set; }

        /// <summary>
        /// SR.devices: Devices.
        /// </summary>
        /// <generated />
        [JsonPropertyName("devices")]
        public IList<DeviceIssue_PDTO> Devices { get; set; }

        /// <summary>
        /// SR.dueDate: Due Date.
        /// </summary>
        /// <generated />
        [JsonPropertyName("dueDate")]
        public DateTime? DueDate { get; set; }

        /// <summary>
        /// SR.earnedHours: Earned Hours.
        /// </summary>
        /// <generated />
        [JsonPropertyName("earnedHours")]
        public double? EarnedHours { get; set; }

        /// <summary>
        /// SR.estimatedHours: Estimated Hours.
        /// </summary>
        /// <generated />
        [JsonPropertyName("estimatedHours")]
        public double? EstimatedHours { get; set; }

        /// <summary>
        /// SR.externalNumber: External Number.
        /// </summary>
        /// <generated />
        [JsonPropertyName("externalNumber")]
        public string ExternalNumber { get; set; }

        /// <summary>
        /// SR.group: Group.
        /// </summary>
        /// <generated />
        [JsonPropertyName("group")]
        public string Group { get; set; }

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
        public Hierarchical_PDTO Location { get; set; }

        /// <summary>
        /// SR.metrics: Metrics.
        /// </summary>
        /// <generated />
        [JsonPropertyName("metrics")]
        public IList<BenchmarkMetric_PDTO> Metrics { get; set; }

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
        /// SR.plannedStart: Planned Start.
        /// </summary>
        /// <generated />
        [JsonPropertyName("plannedStart")]
        public DateTime? PlannedStart { get; set; }

        /// <summary>
        /// SR.pmTasksEstimation: PM Tasks Estimation.
        /// </summary>
        /// <generated />
        [JsonPropertyName("pmTasksEstimation")]
        public long? PmTasksEstimation { get; set; }

        /// <summary>
        /// SR.priority: Priority.
        /// </summary>
        /// <generated />
        [JsonPropertyName("priority")]
        public GenericDescribed_PDTO Priority { get; set; }

        /// <summary>
        /// SR.relatedTask: Related Task.
        /// </summary>
        /// <generated />
        [JsonPropertyName("relatedTask")]
        public Generic_PDTO RelatedTask { get; set; }

        /// <summary>
        /// SR.relatedWorkFormField: Related Work Form Field.
        /// </summary>
        /// <generated />
        [JsonPropertyName("relatedWorkFormField")]
        public Generic_PDTO RelatedWorkFormField { get; set; }

        /// <summary>
        /// SR.remainingEstimatedHours: Remaining Estimated Hours.
        /// </summary>
        /// <generated />
        [JsonPropertyName("remainingEstimatedHours")]
        public double? RemainingEstimatedHours { get; set; }

        /// <summary>
        /// SR.reportedOn: Reported On.
        /// </summary>
        /// <generated />
        [JsonPropertyName("reportedOn")]
        public DateTime? ReportedOn { get; set; }

        /// <summary>
        /// SR.resolution: Resolution.
        /// </summary>
        /// <generated />
        [JsonPropertyName("resolution")]
        public Generic_PDTO Resolution { get; set; }

        /// <summary>
        /// SR.state: State.
        /// </summary>
        /// <generated />
        [JsonPropertyName("state")]
        public EntityState_PDTO State { get; set; }

        /// <summary>
        /// SR.stateReason: State Reason.
        /// </summary>
        /// <generated />
        [JsonPropertyName("stateReason")]
        public Generic_PDTO StateReason { get; set; }

        /// <summary>
        /// SR.summary: Summary.
        /// I.E. for service request is description.
        /// </summary>
        /// <generated />
        [JsonPropertyName("summary")]
        public string Summary { get; set; }

        /// <summary>
        /// SR.symptoms: Symptoms.
        /// </summary>
        /// <generated />
        [JsonPropertyName("symptoms")]
        public IList<Generic_PDTO> Symptoms { get; set; }

        /// <summary>
        /// SR.totalActivityHours: Total Activity Hours.
        /// </summary>
        /// <generated />
        [JsonPropertyName("totalActivityHours")]
        public double? TotalActivityHours { get; set; }

        /// <summary>
        /// SR.updated: Updated.
        /// </summary>
        /// <generated />
        [JsonPropertyName("updated")]
        public DateTime? Updated { get; set; }

        /// <summary>
        /// SR.updatedBy: Updated By.
        /// </summary>
        /// <generated />
        [JsonPropertyName("updatedBy")]
        public Generic_PDTO UpdatedBy { get; set; }

        /// <summary>
        /// SR_PDTO.SR_PDTO().
        /// </summary>
        /// <generated />
        public SR_PDTO()
        {
        }
    }
}
