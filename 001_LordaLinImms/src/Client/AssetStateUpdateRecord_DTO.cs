/*
 * State update record that adds the asset it concerns and this type's own default class code.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class AssetStateUpdateRecord_DTO : StateUpdateRecord_DTO
    {
        [JsonPropertyName("asset")]
        public Asset_DTO Asset { get; set; }

        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "8d7150acea4962ea134c31d6cd7fc8f8";
    }
}
