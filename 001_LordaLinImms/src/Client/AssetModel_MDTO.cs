/*
 * Asset model variant that adds one ordered list of custom values, typed by the shared
 * EavValue_DTO base, and its own default class code.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class AssetModel_MDTO : AssetModel_DTO
    {
        [JsonPropertyName("customFieldValues")]
        public System.Collections.Generic.IList<EavValue_DTO> CustomFieldValues { get; set; }

        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "f92d5306e75240f5ae1acd0381c25440";
    }
}
