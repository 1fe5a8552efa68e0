/*
 * A compliance problem found on a device, with a message, a type enum and an update time;
 * DeviceFieldFormulaIncompliance_DTO extends it.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of DeviceIncompliance.
    /// </summary>
    public class DeviceIncompliance_DTO : EntityWithId_DTO
    {
        /// <summary>
        /// DeviceFieldFormulaIncompliance_DTO overrides this default again with its own code.
        /// </summary>
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "ce579a5db4648ac66bedcce72b6634f5";
        [JsonPropertyName("message")]
        public string Message { get; set; }
        [JsonPropertyName("type")]
        public DeviceIncomplianceType? Type { get; set; }
        [JsonPropertyName("updated")]
        public DateTime? Updated { get; set; }
        [JsonPropertyName("device")]
        public Device_DTO Device { get; set; }
    }
}
