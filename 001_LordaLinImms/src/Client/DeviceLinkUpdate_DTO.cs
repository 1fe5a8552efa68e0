/*
 * One update entry of a device link, adding the link it belongs to on top of EntityUpdate_DTO.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of DeviceLinkUpdate.
    /// </summary>
    public class DeviceLinkUpdate_DTO : EntityUpdate_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "04e9972f9bcf8f8805406557e74f12da";
        /// <summary>
        /// Back-reference; DeviceLink_DTO holds these entries both as LastUpdate and in its Updates
        /// list.
        /// </summary>
        [JsonPropertyName("deviceLink")]
        public DeviceLink_DTO DeviceLink { get; set; }
    }
}
