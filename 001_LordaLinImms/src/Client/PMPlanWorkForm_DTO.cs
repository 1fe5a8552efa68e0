/*
 * Plan scope entry that ties a PM plan to one work form, with its own class code default.
 */
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class PMPlanWorkForm_DTO : PMPlanScope_DTO
    {
        [JsonPropertyName("form")]
        public WorkForm_DTO Form { get; set; }
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "801123151800ab6a759d1e27535bfa44";
        public PMPlanWorkForm_DTO() : base() { }
    }
}
