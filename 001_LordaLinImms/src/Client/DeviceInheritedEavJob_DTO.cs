/*
 * An inherited-EAV job narrowed to a single device, adding that device to the fields of
 * InheritedEavJob_DTO.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of DeviceInheritedEavJob.
    /// </summary>
    public class DeviceInheritedEavJob_DTO : InheritedEavJob_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "0e7e9e295ca91559488bed5691a1895d";
        /// <summary>
        /// The device this job runs for, sent as a full Device_DTO object.
        /// </summary>
        [JsonPropertyName("device")]
        public Device_DTO Device { get; set; }
    }
}
