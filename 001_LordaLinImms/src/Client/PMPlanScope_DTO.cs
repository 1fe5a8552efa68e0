/*
 * Base record for plan scope entries: it holds the owning plan, and subclasses such as the device,
 * device type, location and work form entries each add one target.
 */
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class PMPlanScope_DTO : EntityWithId_DTO
    {
        [JsonPropertyName("plan")]
        public PMPlan_DTO Plan { get; set; }
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "0f4d3454240025b6c699ccf080f4faa7";
        public PMPlanScope_DTO() : base() { }
    }
}
