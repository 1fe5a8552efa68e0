/*
 * Lighter drawing-set shape built on GenericDescribed_PDTO, with contract ids instead of contract
 * objects, Drawing_PDTO entries, and the location and root SE as Hierarchical_PDTO nodes.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class DrawingSet_PDTO : GenericDescribed_PDTO
{
    [JsonPropertyName("contractIds")]
    public ICollection<long> ContractIds { get; set; }

    [JsonPropertyName("drawings")]
    public ICollection<Drawing_PDTO> Drawings { get; set; }

    [JsonPropertyName("location")]
    public Hierarchical_PDTO Location { get; set; }

    [JsonPropertyName("rootSE")]
    public Hierarchical_PDTO RootSE { get; set; }
}
