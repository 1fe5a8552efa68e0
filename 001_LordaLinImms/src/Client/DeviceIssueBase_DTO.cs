/*
 * Common fields of a device issue: the SR it belongs to, the asset, device and location involved,
 * a target device state, and occurrence and restore times. DeviceIssue_DTO extends it with
 * diagnosis and resolution details.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of DeviceIssueBase.
    /// </summary>
    public class DeviceIssueBase_DTO : EntityWithId_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "6c52077b6f606cf23ca9c2e9746b8f38";
        [JsonPropertyName("sr")]
        public SR_DTO Sr { get; set; }
        [JsonPropertyName("uuid")]
        public string Uuid { get; set; }
        [JsonPropertyName("asset")]
        public Asset_DTO Asset { get; set; }
        [JsonPropertyName("device")]
        public Device_DTO Device { get; set; }
        [JsonPropertyName("location")]
        public Location_DTO Location { get; set; }
        /// <summary>
        /// ResolveBefore is a DeviceState_DTO object, not a timestamp.
        /// </summary>
        [JsonPropertyName("resolveBefore")]
        public DeviceState_DTO ResolveBefore { get; set; }
        /// <summary>
        /// Both times are nullable, so an issue not yet restored can carry a null TimeRestored.
        /// </summary>
        [JsonPropertyName("timeOccurred")]
        public DateTime? TimeOccurred { get; set; }
        [JsonPropertyName("timeRestored")]
        public DateTime? TimeRestored { get; set; }
    }
}
