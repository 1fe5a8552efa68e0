/*
 * Preventive maintenance plan with a name, a description, a contract, a day interval and audit
 * fields for who created and updated it and when. What the plan covers is kept in four collections
 * of scope entries, one each for device types, devices, locations and work forms.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class PMPlan_DTO : EntityWithId_DTO, IDescribed, INamed
    {
        [JsonPropertyName("contract")]
        public Contract_DTO Contract { get; set; }
        [JsonPropertyName("created")]
        public System.Nullable<DateTime> Created { get; set; }
        [JsonPropertyName("createdBy")]
        public User_DTO CreatedBy { get; set; }
        /// <summary>
        /// Non-nullable int, so a plan whose JSON has no daysInterval deserializes with 0 rather
        /// than null.
        /// </summary>
        [JsonPropertyName("daysInterval")]
        public int DaysInterval { get; set; }
        [JsonPropertyName("description")]
        public string Description { get; set; }
        /// <summary>
        /// Each entry is a PMPlanScope_DTO subclass whose own Plan property refers to a plan, so a
        /// filled object graph can loop back to this plan.
        /// </summary>
        [JsonPropertyName("deviceTypes")]
        public ICollection<PMPlanDeviceType_DTO> DeviceTypes { get; set; }
        [JsonPropertyName("devices")]
        public ICollection<PMPlanDevice_DTO> Devices { get; set; }
        [JsonPropertyName("forms")]
        public ICollection<PMPlanWorkForm_DTO> Forms { get; set; }
        [JsonPropertyName("locations")]
        public ICollection<PMPlanLocation_DTO> Locations { get; set; }
        [JsonPropertyName("name")]
        public string Name { get; set; }
        /// <summary>
        /// Nullable, so an unset update time stays null instead of becoming DateTime.MinValue.
        /// </summary>
        [JsonPropertyName("updated")]
        public System.Nullable<DateTime> Updated { get; set; }
        [JsonPropertyName("updatedBy")]
        public User_DTO UpdatedBy { get; set; }
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "2611bb1a5a88a07c0e715af5493b6110";
        public PMPlan_DTO() : base() { }
    }
}
