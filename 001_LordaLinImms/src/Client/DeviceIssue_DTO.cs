/*
 * Extends the base issue with symptoms, a cause, a resolution, a disabled flag, the device updates
 * linked to it and its WT links.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of DeviceIssue.
    /// </summary>
    public class DeviceIssue_DTO : DeviceIssueBase_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "82606017bd3d9b5820e38521707e7e26";
        [JsonPropertyName("symptoms")]
        public IList<SRSymptom_DTO> Symptoms { get; set; }
        [JsonPropertyName("cause")]
        public ProblemCause_DTO Cause { get; set; }
        [JsonPropertyName("disabled")]
        public bool Disabled { get; set; }
        [JsonPropertyName("resolution")]
        public Resolution_DTO Resolution { get; set; }
        [JsonPropertyName("deviceUpdates")]
        public IList<DeviceUpdate_DTO> DeviceUpdates { get; set; }
        /// <summary>
        /// Holds WTDeviceIssue_DTO link objects; like Symptoms and DeviceUpdates it stays null when
        /// the JSON omits it.
        /// </summary>
        [JsonPropertyName("wts")]
        public IList<WTDeviceIssue_DTO> Wts { get; set; }
    }
}
