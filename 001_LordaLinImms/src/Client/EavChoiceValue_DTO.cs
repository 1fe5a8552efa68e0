/*
 * Carries one choice-typed attribute value, an AttributeChoice_DTO under "value", on top of
 * EavValue_DTO.
 */
namespace LordaLin.Imms.Client;

using System.Text.Json.Serialization;

public class EavChoiceValue_DTO : EavValue_DTO
{
    [JsonPropertyName("value")]
    public AttributeChoice_DTO? Value { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "94a734d1d4aaaa34daf6df5cbf47843a";
}
