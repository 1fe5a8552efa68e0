/*
 * Adds an asset model reference to the long value base and makes this type's class code the
 * default for new instances.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class AssetModelAttributeLong_DTO : EavLong_DTO
    {
        [JsonPropertyName("assetModel")]
        public AssetModel_DTO AssetModel { get; set; }

        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "2f4b71ab2f76ee8071a64d69e92b24e0";
    }
}
