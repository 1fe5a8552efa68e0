/*
 * Serializable material usage record that extends the resource usage fields with an asset model
 * and sets its own class code default.
 */
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class MaterialUsage_DTO : ResourceUsage_DTO
    {
        [JsonPropertyName("model")]
        public AssetModel_DTO Model { get; set; }
        /// <summary>
        /// The default is set on construction; a classCode value present in incoming JSON replaces
        /// it through the setter.
        /// </summary>
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "005f351ddaba20e8843b8f790b1cbed1";
        public MaterialUsage_DTO() : base() { }
    }
}
