/*
 * Adds an asset model reference to the file value base and makes this type's class code the
 * default for new instances.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class AssetModelAttributeFile_DTO : EavFile_DTO
    {
        [JsonPropertyName("assetModel")]
        public AssetModel_DTO AssetModel { get; set; }

        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "f5458b454ee9a12bd0cb1f848b1833dc";
    }
}
