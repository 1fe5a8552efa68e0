/*
 * Plan scope entry that ties a PM plan to one location, with its own class code default.
 */
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class PMPlanLocation_DTO : PMPlanScope_DTO
    {
        [JsonPropertyName("location")]
        public Location_DTO Location { get; set; }
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "f8cc84d01db04b4b41a3452cb215730f";
        public PMPlanLocation_DTO() : base() { }
    }
}
