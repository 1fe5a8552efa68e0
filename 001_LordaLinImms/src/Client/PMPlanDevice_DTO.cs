/*
 * Plan scope entry that ties a PM plan to one device, with its own class code default.
 */
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class PMPlanDevice_DTO : PMPlanScope_DTO
    {
        [JsonPropertyName("device")]
        public Device_DTO Device { get; set; }
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "170215a3fc029c809cc53c74d984ea6f";
        public PMPlanDevice_DTO() : base() { }
    }
}
