/*
 * An EavString_DTO with only its ClassCode default replaced; incoming JSON may overwrite it.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class WorkFormValueString_DTO : EavString_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "6815be32187321f5cf2bbee865e8d684";
    }
}
