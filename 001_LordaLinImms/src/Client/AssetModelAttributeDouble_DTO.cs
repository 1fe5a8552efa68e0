/*
 * Adds an asset model reference to the double value base and makes this type's class code the
 * default for new instances.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class AssetModelAttributeDouble_DTO : EavDouble_DTO
    {
        [JsonPropertyName("assetModel")]
        public AssetModel_DTO AssetModel { get; set; }

        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "ad3145b1aaeaab26413cb7f15bce249b";
    }
}
