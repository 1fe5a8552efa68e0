/*
 * Entity tying one EavAttribute_DTO to a widget position and serving as the base that
 * EavAttributeConditionChoice_DTO extends.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class EavAttributeCondition_DTO : EntityWithId_DTO
{
    [JsonPropertyName("attribute")]
    public EavAttribute_DTO Attribute { get; set; }

    /// <summary>
    /// Non-nullable int, so it deserializes as 0 when the key is absent.
    /// </summary>
    [JsonPropertyName("widgetOrder")]
    public int WidgetOrder { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "2bae3878307d5859d0c49647ec7c00f5";
}
