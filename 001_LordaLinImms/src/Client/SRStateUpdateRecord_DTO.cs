/*
 * Update record for service-request states; it adds a nullable Sr reference to the inherited
 * StateUpdateRecord_DTO fields, plus its own class code.
 */
using System.Text.Json.Serialization;
// IMMS Class Code: b660b4f6e80f537c1b3cf910905e9660

namespace LordaLin.Imms.Client;
public class SRStateUpdateRecord_DTO : StateUpdateRecord_DTO
{
    [JsonPropertyName("sr")]
    public SR_DTO? Sr { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "b660b4f6e80f537c1b3cf910905e9660";
}
