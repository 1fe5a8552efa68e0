/*
 * Service-request state type that adds nothing to EntityState_DTO except a class code default
 * naming this subtype.
 */
using System.Text.Json.Serialization;
// IMMS Class Code: aed90f34da786d37d64ee7d288b429b3

namespace LordaLin.Imms.Client;
public class SRState_DTO : EntityState_DTO
{
    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "aed90f34da786d37d64ee7d288b429b3";
}
