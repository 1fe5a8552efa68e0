/*
 * Reduced attribute shape on GenericDescribed_PDTO, with choices as Choice_PDTO, the group as
 * Generic_PDTO and the same nullable Order that EavAttribute_DTO uses.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class EavAttribute_PDTO : GenericDescribed_PDTO
{
    [JsonPropertyName("choiceValues")]
    public ICollection<Choice_PDTO> ChoiceValues { get; set; }

    [JsonPropertyName("group")]
    public Generic_PDTO Group { get; set; }

    [JsonPropertyName("order")]
    public int? Order { get; set; }
}
