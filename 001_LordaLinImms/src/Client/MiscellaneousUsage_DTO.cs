/*
 * Resource usage record that adds no fields and differs from its base only in its class code
 * default.
 */
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class MiscellaneousUsage_DTO : ResourceUsage_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "3f9ec487e2b724c78af5fad62f60a672";
        public MiscellaneousUsage_DTO() : base() { }
    }
}
