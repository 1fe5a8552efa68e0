/*
 * A named template entry of a device link type, pairing a device type with a point type, both
 * DeviceType_DTO. DeviceLinkType_DTO lists these entries in Templates, and each entry references
 * its link type back.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of DeviceLinkTypeDeviceType.
    /// </summary>
    public class DeviceLinkTypeDeviceType_DTO : EntityWithId_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "29950eb0e83debeacafc7806fab215db";
        [JsonPropertyName("deviceType")]
        public DeviceType_DTO DeviceType { get; set; }
        [JsonPropertyName("linkType")]
        public DeviceLinkType_DTO LinkType { get; set; }
        [JsonPropertyName("name")]
        public string Name { get; set; }
        /// <summary>
        /// Uses the same DeviceType_DTO class as DeviceType, but it is a separate reference.
        /// </summary>
        [JsonPropertyName("pointType")]
        public DeviceType_DTO PointType { get; set; }
    }
}
