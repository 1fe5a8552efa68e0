/*
 * Holds the JSON shape of a WT record for System.Text.Json, where each property maps to a
 * camelCase key through JsonPropertyName. It fills the IColored, IDescribed, IHasLastModified,
 * IHasUUID, INamed and INumbered contracts with its own members. The dates, Color, Estimated and
 * HasUncompletedPMTasks are nullable, so a missing JSON key leaves them null. TotalActivityMinutes
 * and TotalBillableLaborMinutes are plain ints and fall back to 0.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class WT_DTO : EntityWithId_DTO, IColored, IDescribed, IHasLastModified, IHasUUID, INamed, INumbered
    {
        /// <summary>
        /// The collections are declared as interfaces, and System.Text.Json fills them with a
        /// List&lt;T&gt; when the key is present; an absent key leaves them null.
        /// </summary>
        [JsonPropertyName("activities")]
        public ICollection<Activity_DTO> Activities { get; set; }
        [JsonPropertyName("assigned")]
        public ICollection<WTAssignee_DTO> Assigned { get; set; }
        [JsonPropertyName("category")]
        public SRCategory_DTO Category { get; set; }
        [JsonPropertyName("chargeSummary")]
        public ChargeSummary_DTO ChargeSummary { get; set; }
        [JsonPropertyName("closed")]
        public DateTime? Closed { get; set; }
        /// <summary>
        /// The int is nullable so that "no color" stays distinct from a color value of 0.
        /// </summary>
        [JsonPropertyName("color")]
        public int? Color { get; set; }
        [JsonPropertyName("contract")]
        public Contract_DTO Contract { get; set; }
        [JsonPropertyName("created")]
        public DateTime? Created { get; set; }
        [JsonPropertyName("createdBy")]
        public User_DTO CreatedBy { get; set; }
        [JsonPropertyName("description")]
        public string Description { get; set; }
        [JsonPropertyName("devices")]
        public ICollection<WTDeviceIssue_DTO> Devices { get; set; }
        [JsonPropertyName("due")]
        public DateTime? Due { get; set; }
        /// <summary>
        /// Nullable, so an absent estimate is not confused with an estimate of 0.
        /// </summary>
        [JsonPropertyName("estimated")]
        public int? Estimated { get; set; }
        [JsonPropertyName("estimatedEndDate")]
        public DateTime? EstimatedEndDate { get; set; }
        [JsonPropertyName("hasUncompletedPMTasks")]
        public bool? HasUncompletedPMTasks { get; set; }
        [JsonPropertyName("lastModified")]
        public DateTime? LastModified { get; set; }
        /// <summary>
        /// This single record is held apart from the StateUpdateRecords collection, and nothing
        /// here keeps the two consistent.
        /// </summary>
        [JsonPropertyName("lastStateUpdate")]
        public WTStateUpdateRecord_DTO LastStateUpdate { get; set; }
        /// <summary>
        /// Held apart from Records and AllUpdates; no code in this class ties LastUpdate to either
        /// collection.
        /// </summary>
        [JsonPropertyName("lastUpdate")]
        public WTUpdate_DTO LastUpdate { get; set; }
        [JsonPropertyName("lead")]
        public User_DTO Lead { get; set; }
        [JsonPropertyName("location")]
        public Location_DTO Location { get; set; }
        [JsonPropertyName("name")]
        public string Name { get; set; }
        /// <summary>
        /// Number is a string rather than an int, so a value such as "007" keeps its leading zeros.
        /// </summary>
        [JsonPropertyName("number")]
        public string Number { get; set; }
        [JsonPropertyName("onScene")]
        public DateTime? OnScene { get; set; }
        [JsonPropertyName("pmRule")]
        public PMRule_DTO PmRule { get; set; }
        [JsonPropertyName("priority")]
        public Priority_DTO Priority { get; set; }
        [JsonPropertyName("records")]
        public ICollection<WTUpdate_DTO> Records { get; set; }
        /// <summary>
        /// Requester and RequesterContact are free text, unlike CreatedBy and Lead, which are
        /// User_DTO objects.
        /// </summary>
        [JsonPropertyName("requester")]
        public string Requester { get; set; }
        [JsonPropertyName("requesterContact")]
        public string RequesterContact { get; set; }
        [JsonPropertyName("scheduled")]
        public DateTime? Scheduled { get; set; }
        [JsonPropertyName("sr")]
        public SR_DTO Sr { get; set; }
        [JsonPropertyName("state")]
        public WTState_DTO State { get; set; }
        [JsonPropertyName("stateUpdateRecords")]
        public ICollection<WTStateUpdateRecord_DTO> StateUpdateRecords { get; set; }
        [JsonPropertyName("tasks")]
        public ICollection<TaskWT_DTO> Tasks { get; set; }
        /// <summary>
        /// Non-nullable: a missing key deserializes to 0, and with default options a JSON null here
        /// throws a JsonException.
        /// </summary>
        [JsonPropertyName("totalActivityMinutes")]
        public int TotalActivityMinutes { get; set; }
        [JsonPropertyName("totalBillableLaborMinutes")]
        public int TotalBillableLaborMinutes { get; set; }
        [JsonPropertyName("updateNotes")]
        public string UpdateNotes { get; set; }
        [JsonPropertyName("updated")]
        public DateTime? Updated { get; set; }
        [JsonPropertyName("updatedBy")]
        public User_DTO UpdatedBy { get; set; }
        /// <summary>
        /// Held as a string rather than a Guid, so the text is accepted with no format check.
        /// </summary>
        [JsonPropertyName("uuid")]
        public string Uuid { get; set; }
        [JsonPropertyName("warn")]
        public DateTime? Warn { get; set; }
        /// <summary>
        /// Overrides the base property with this type's own default; a "classCode" value in
        /// incoming JSON replaces it, because the setter runs after the initializer.
        /// </summary>
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "c9ee365d8bd63d2e4686ccfdcbc59fcb";
    }
}
