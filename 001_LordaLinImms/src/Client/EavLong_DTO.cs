/*
 * Holds one long attribute value under "value"; a payload without it leaves the value null.
 */
namespace LordaLin.Imms.Client;

using System.Text.Json.Serialization;

public class EavLong_DTO : EavValue_DTO
{
    [JsonPropertyName("value")]
    public long? Value { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "df9c19d63138fcd210625054f60e9d71";
}
