/*
 * Pairs an EavAssociation_DTO with an AttributeChoice_DTO and an integer widget order, serialized
 * under fixed camelCase JSON names.
 */
namespace LordaLin.Imms.Client;

using System.Text.Json.Serialization;

public class EavConditionChoice_DTO : EntityWithId_DTO
{
    [JsonPropertyName("association")]
    public EavAssociation_DTO? Association { get; set; }

    [JsonPropertyName("choice")]
    public AttributeChoice_DTO? Choice { get; set; }

    /// <summary>
    /// Plain int, so a JSON payload without "widgetOrder" leaves it at 0.
    /// </summary>
    [JsonPropertyName("widgetOrder")]
    public int WidgetOrder { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "0faf66194f789cd00da97c6b40826c8d";
}
