/*
 * A link between devices, closing the generic EntityLink_DTO over Device_DTO ends and
 * DeviceLinkType_DTO as its type. It adds point and port devices at each end, a provider device,
 * an assembly template element, purge and disabled flags, and its update history, with the latest
 * update held on its own.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of DeviceLink.
    /// </summary>
    public class DeviceLink_DTO : EntityLink_DTO<Device_DTO, Device_DTO, DeviceLinkType_DTO>
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "5463533e9d3dd584078ecef2ce8a873b";
        /// <summary>
        /// Points and ports at both ends are separate Device_DTO references, and each stays null
        /// when absent from the JSON.
        /// </summary>
        [JsonPropertyName("fromPoint")]
        public Device_DTO FromPoint { get; set; }
        [JsonPropertyName("fromPort")]
        public Device_DTO FromPort { get; set; }
        [JsonPropertyName("lastUpdate")]
        public DeviceLinkUpdate_DTO LastUpdate { get; set; }
        /// <summary>
        /// MarkedForPurge and Disabled are plain bools, defaulting to false when missing.
        /// </summary>
        [JsonPropertyName("markedForPurge")]
        public bool MarkedForPurge { get; set; }
        [JsonPropertyName("disabled")]
        public bool Disabled { get; set; }
        [JsonPropertyName("provider")]
        public Device_DTO Provider { get; set; }
        [JsonPropertyName("template")]
        public AssemblyTemplateElement_DTO Template { get; set; }
        [JsonPropertyName("toPoint")]
        public Device_DTO ToPoint { get; set; }
        [JsonPropertyName("toPort")]
        public Device_DTO ToPort { get; set; }
        [JsonPropertyName("updates")]
        public IList<DeviceLinkUpdate_DTO> Updates { get; set; }
    }
}
