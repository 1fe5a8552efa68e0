/*
 * Adds an asset model reference to the string value base and makes this type's class code the
 * default for new instances.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class AssetModelAttributeString_DTO : EavString_DTO
    {
        [JsonPropertyName("assetModel")]
        public AssetModel_DTO AssetModel { get; set; }

        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "59fed6bd4cc3029f0e1482c35f065ddd";
    }
}
