/*
 * Holds one double attribute value under "value"; a payload without it leaves the value null.
 */
namespace LordaLin.Imms.Client;

using System.Text.Json.Serialization;

public class EavDouble_DTO : EavValue_DTO
{
    [JsonPropertyName("value")]
    public double? Value { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "2732f137246222594487f33b6b3ba46e";
}
