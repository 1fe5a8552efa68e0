/*
 * Asset type attribute state behaviour that changes only the default class code of its base.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class AssetTypeAttributeStateBehavior_DTO : EavStateBehavior_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "cd8e588c9f64b6bcc8cf8c870f699d45";
    }
}
