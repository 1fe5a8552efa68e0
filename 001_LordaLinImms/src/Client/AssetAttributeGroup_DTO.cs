/*
 * Adds nothing to the inherited attribute group except a distinct classCode marker for JSON.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class AssetAttributeGroup_DTO : AttributeGroup_DTO
    {

        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "b04b6f0fc1531204a7a1cb8ee6f91bc5";
    }
}
