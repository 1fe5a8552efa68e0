/*
 * A device-specific link type built on EntityLinkType_DTO, with a link-by-device flag and its
 * template entries.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of DeviceLinkType.
    /// </summary>
    public class DeviceLinkType_DTO : EntityLinkType_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "8bdb94f76e4302502371eeb0e6b082d5";
        /// <summary>
        /// A plain bool, so it reads as false when the JSON leaves it out.
        /// </summary>
        [JsonPropertyName("linkByDevice")]
        public bool LinkByDevice { get; set; }
        [JsonPropertyName("templates")]
        public IList<DeviceLinkTypeDeviceType_DTO> Templates { get; set; }
    }
}
