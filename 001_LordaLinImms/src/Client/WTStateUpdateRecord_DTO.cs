/*
 * State update record DTO that carries a WT_DTO under the JSON key wt and a fixed class code
 * default.
 */
using System.Text.Json.Serialization;


namespace LordaLin.Imms.Client
{
    public class WTStateUpdateRecord_DTO : StateUpdateRecord_DTO
    {
        [JsonPropertyName("wt")]
        public WT_DTO Wt { get; set; }

        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "187679b7a84ad029eb143dcbdfc54996";
    }

}
