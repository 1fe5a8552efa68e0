/*
 * Carries the link between a WT and a device issue as JSON, with its own uuid.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of WTDeviceIssue.
    /// </summary>
    public class WTDeviceIssue_DTO : EntityWithId_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "02ef524b40a1f9bb97ddfdcdacabaf38";
        /// <summary>
        /// Both ends are nested objects, each null when omitted.
        /// </summary>
        [JsonPropertyName("deviceIssue")]
        public DeviceIssue_DTO DeviceIssue { get; set; }
        [JsonPropertyName("uuid")]
        public string Uuid { get; set; }
        [JsonPropertyName("wt")]
        public WT_DTO Wt { get; set; }
    }
}
