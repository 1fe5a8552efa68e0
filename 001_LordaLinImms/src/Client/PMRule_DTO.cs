/*
 * Preventive maintenance rule holding its schedule, targets, limits and state. The targets are
 * devices, device types, parent devices, device logical state types and locations; the rule also
 * lists its assignees, tasks, related SRs and last update. It exposes LastModified through
 * IHasLastModified, and audit fields record who created and updated it and when.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class PMRule_DTO : EntityWithId_DTO, IDescribed, IHasLastModified, INamed
    {
        /// <summary>
        /// Assignees are kept as rule-specific link records rather than plain users.
        /// </summary>
        [JsonPropertyName("assigned")]
        public ICollection<PMRuleAssignee_DTO> Assigned { get; set; }
        /// <summary>
        /// Nullable enum, so a missing association type stays null and is not read as the enum's
        /// first member.
        /// </summary>
        [JsonPropertyName("associationType")]
        public System.Nullable<PMRuleAssociationType> AssociationType { get; set; }
        [JsonPropertyName("category")]
        public SRCategory_DTO Category { get; set; }
        /// <summary>
        /// Only meaningful alongside RequiresCertification; nothing in this class ties the two
        /// together.
        /// </summary>
        [JsonPropertyName("certificationStartDate")]
        public System.Nullable<DateTime> CertificationStartDate { get; set; }
        [JsonPropertyName("contract")]
        public Contract_DTO Contract { get; set; }
        /// <summary>
        /// Plain bool, so it is false whenever the JSON omits it.
        /// </summary>
        [JsonPropertyName("createPMWorkTickets")]
        public bool CreatePMWorkTickets { get; set; }
        [JsonPropertyName("created")]
        public System.Nullable<DateTime> Created { get; set; }
        [JsonPropertyName("createdBy")]
        public User_DTO CreatedBy { get; set; }
        /// <summary>
        /// Nullable, so a rule with no default priority is distinct from one set to the enum's zero
        /// member.
        /// </summary>
        [JsonPropertyName("defaultPriority")]
        public System.Nullable<PriorityEnum> DefaultPriority { get; set; }
        [JsonPropertyName("description")]
        public string Description { get; set; }
        /// <summary>
        /// Devices, device types, parent devices and logical state types use rule-specific link
        /// records, while Locations below holds Location_DTO objects directly.
        /// </summary>
        [JsonPropertyName("deviceLogicalStateTypes")]
        public ICollection<PMRuleDeviceLogicalStateType_DTO> DeviceLogicalStateTypes { get; set; }
        [JsonPropertyName("deviceTypes")]
        public ICollection<PMRuleDeviceType_DTO> DeviceTypes { get; set; }
        [JsonPropertyName("devices")]
        public ICollection<PMRuleDevice_DTO> Devices { get; set; }
        /// <summary>
        /// Non-nullable int; omitted in JSON it is 0.
        /// </summary>
        [JsonPropertyName("inAdvance")]
        public int InAdvance { get; set; }
        [JsonPropertyName("jobNumber")]
        public JobNumber_DTO JobNumber { get; set; }
        /// <summary>
        /// Nullable DateTime backing IHasLastModified; null means no modification time was sent.
        /// </summary>
        [JsonPropertyName("lastModified")]
        public System.Nullable<DateTime> LastModified { get; set; }
        [JsonPropertyName("lastUpdate")]
        public PMRuleUpdate_DTO LastUpdate { get; set; }
        [JsonPropertyName("locations")]
        public ICollection<Location_DTO> Locations { get; set; }
        /// <summary>
        /// Both hour limits are non-nullable ints, so an absent limit reads as 0 and cannot be told
        /// apart from an explicit zero.
        /// </summary>
        [JsonPropertyName("maxHoursPerOccurrence")]
        public int MaxHoursPerOccurrence { get; set; }
        [JsonPropertyName("maxHoursPerWT")]
        public int MaxHoursPerWT { get; set; }
        [JsonPropertyName("name")]
        public string Name { get; set; }
        /// <summary>
        /// Nullable; stays null when the JSON has no next date.
        /// </summary>
        [JsonPropertyName("nextScheduledDate")]
        public System.Nullable<DateTime> NextScheduledDate { get; set; }
        [JsonPropertyName("parentDevices")]
        public ICollection<PMRuleParentDevice_DTO> ParentDevices { get; set; }
        /// <summary>
        /// Plain bool; false when absent in JSON.
        /// </summary>
        [JsonPropertyName("requiresCertification")]
        public bool RequiresCertification { get; set; }
        [JsonPropertyName("schedule")]
        public Schedule_DTO Schedule { get; set; }
        [JsonPropertyName("srs")]
        public ICollection<SR_DTO> Srs { get; set; }
        /// <summary>
        /// Nullable enum; a rule with no status in JSON keeps null.
        /// </summary>
        [JsonPropertyName("status")]
        public System.Nullable<PMRuleStatus> Status { get; set; }
        [JsonPropertyName("tasks")]
        public ICollection<PMTask_DTO> Tasks { get; set; }
        [JsonPropertyName("updated")]
        public System.Nullable<DateTime> Updated { get; set; }
        [JsonPropertyName("updatedBy")]
        public User_DTO UpdatedBy { get; set; }
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "88554f56c1a705eff2273bfa9108f81d";
        /// <summary>
        /// Collection properties stay null after construction until set or filled from JSON.
        /// </summary>
        public PMRule_DTO() : base() { }
    }
}
