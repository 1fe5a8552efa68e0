/*
 * Holds one date-time attribute value under "value"; a payload without it leaves the value null.
 */
namespace LordaLin.Imms.Client;

using System.Text.Json.Serialization;

public class EavDatetime_DTO : EavValue_DTO
{
    [JsonPropertyName("value")]
    public DateTime? Value { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "eb9e480cd36d5f090adcd348313558ee";
}
