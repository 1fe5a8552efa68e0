/*
 * Adds an asset model reference to the choice value base and makes this type's class code the
 * default for new instances.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class AssetModelAttributeChoice_DTO : EavChoiceValue_DTO
    {
        [JsonPropertyName("assetModel")]
        public AssetModel_DTO AssetModel { get; set; }

        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "a845aaf70505763a4eb15bbc0b50f0e3";
    }
}
