/*
 * Adds nothing to the inherited contract except a distinct classCode marker string for JSON.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class AssetAttributeContract_DTO : EavAttributeContract_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "00b278fd293eb4c7ec801e288c8900af";
    }
}
