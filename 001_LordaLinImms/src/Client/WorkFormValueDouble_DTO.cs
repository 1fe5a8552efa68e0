/*
 * An EavDouble_DTO with only its ClassCode default replaced; incoming JSON may overwrite it.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class WorkFormValueDouble_DTO : EavDouble_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "2029a1262a58cbfc3ed43cbe93112aba";
    }
}
