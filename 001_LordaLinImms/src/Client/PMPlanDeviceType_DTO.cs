/*
 * Plan scope entry that ties a PM plan to one device type, with its own class code default.
 */
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class PMPlanDeviceType_DTO : PMPlanScope_DTO
    {
        [JsonPropertyName("deviceType")]
        public DeviceType_DTO DeviceType { get; set; }
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "d21e1568dec43ec7f5b30b94dc25b750";
        public PMPlanDeviceType_DTO() : base() { }
    }
}
