/*
 * Links an attribute association to an asset type and records a value owner, with its own default
 * class code. ValueOwner is nullable, so it stays null when unset.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class AssetTypeAttribute_DTO : EavAssociation_DTO
    {
        [JsonPropertyName("assetType")]
        public AssetType_DTO AssetType { get; set; }

        [JsonPropertyName("valueOwner")]
        public AssetEavValueOwner? ValueOwner { get; set; }

        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "9f3f1dcf58e85efb808b8e5bcbf985ec";
    }
}
