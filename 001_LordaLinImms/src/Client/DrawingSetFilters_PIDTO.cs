/*
 * Paged query input for drawing sets, adding id and name lists to the paging fields inherited from
 * PublishPaging_PIDTO.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class DrawingSetFilters_PIDTO : PublishPaging_PIDTO
{
    [JsonPropertyName("contractIds")]
    public ICollection<long> ContractIds { get; set; }

    [JsonPropertyName("drawingIds")]
    public ICollection<long> DrawingIds { get; set; }

    [JsonPropertyName("drawingSetIds")]
    public ICollection<long> DrawingSetIds { get; set; }

    [JsonPropertyName("drawingSetNames")]
    public ICollection<string> DrawingSetNames { get; set; }

    [JsonPropertyName("locationIds")]
    public ICollection<long> LocationIds { get; set; }

    /// <summary>
    /// The root filter key here is rootSEIds, whereas DrawingFilters_PIDTO names its counterpart
    /// drawingSetRootSEIds.
    /// </summary>
    [JsonPropertyName("rootSEIds")]
    public ICollection<long> RootSEIds { get; set; }
}
