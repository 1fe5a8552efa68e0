/*
 * Condition subtype that adds a specific AttributeChoice_DTO to the inherited attribute and widget
 * order, with its own classCode default.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class EavAttributeConditionChoice_DTO : EavAttributeCondition_DTO
{
    [JsonPropertyName("choice")]
    public AttributeChoice_DTO Choice { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "3d89154a7c91e5cbc6f82c9111acc1ab";
}
