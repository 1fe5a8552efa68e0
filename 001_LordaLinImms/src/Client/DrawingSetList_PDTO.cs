/*
 * Wraps an ordered IList of DrawingSet_PDTO under the JSON key drawingSets.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class DrawingSetList_PDTO
{
    [JsonPropertyName("drawingSets")]
    public IList<DrawingSet_PDTO> DrawingSets { get; set; }
}
