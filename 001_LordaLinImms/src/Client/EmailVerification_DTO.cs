/*
 * A ContactVerification_DTO subtype whose only member is its own default classCode.
 */
namespace LordaLin.Imms.Client;

using System.Text.Json.Serialization;

public class EmailVerification_DTO : ContactVerification_DTO
{
    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "15d3ff13ff859e37269b9463e73a5afb";
}
