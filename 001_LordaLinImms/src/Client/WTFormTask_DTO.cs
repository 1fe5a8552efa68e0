/*
 * Extends FormTask_DTO with a link to its WT_DTO, serialized as "wt", and with its own ClassCode
 * default.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class WTFormTask_DTO : FormTask_DTO
    {
        [JsonPropertyName("wt")]
        public WT_DTO Wt { get; set; }
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "a439f72faac2126e2ecf51fd6464418e";
    }
}
