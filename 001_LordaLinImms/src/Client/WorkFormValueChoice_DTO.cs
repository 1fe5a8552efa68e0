/*
 * An EavChoiceValue_DTO with only its ClassCode default replaced; incoming JSON can still
 * overwrite it.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class WorkFormValueChoice_DTO : EavChoiceValue_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "67c88bafc1cbb868ffb65b2c1d184c60";
    }
}
