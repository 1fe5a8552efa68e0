/*
 * Wraps an ordered IList of Drawing_PDTO under the JSON key drawings.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class DrawingList_PDTO
{
    [JsonPropertyName("drawings")]
    public IList<Drawing_PDTO> Drawings { get; set; }
}
