/*
 * An EavDatetime_DTO with only its ClassCode default replaced; incoming JSON can still overwrite
 * it.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class WorkFormValueDatetime_DTO : EavDatetime_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "31b45c987f59794ad0f6c45181a55add";
    }
}
