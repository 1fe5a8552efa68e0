/*
 * Job state for generating planned dates of devices, adding the device ids to JobState_DTO.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of DevicePlannedDateGeneratorJob.
    /// </summary>
    public class DevicePlannedDateGeneratorJob_DTO : JobState_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "d0394d0be0d6a4858a1f9da3bcbc803c";
        /// <summary>
        /// Holds the ids as one string, not as a collection of longs like the device request bodies
        /// in this client.
        /// </summary>
        [JsonPropertyName("deviceIds")]
        public string DeviceIds { get; set; }
    }
}
