/*
 * Paged query input for drawings: PublishPaging_PIDTO supplies the paging, and this class adds
 * lists of contract, drawing, drawing set, root SE and location ids, plus drawing names and file
 * names.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class DrawingFilters_PIDTO : PublishPaging_PIDTO
{
    /// <summary>
    /// No collection has an initializer, so each starts null and must be assigned before items are
    /// added.
    /// </summary>
    [JsonPropertyName("contractIds")]
    public ICollection<long> ContractIds { get; set; }

    [JsonPropertyName("drawingFileNames")]
    public ICollection<string> DrawingFileNames { get; set; }

    [JsonPropertyName("drawingIds")]
    public ICollection<long> DrawingIds { get; set; }

    [JsonPropertyName("drawingNames")]
    public ICollection<string> DrawingNames { get; set; }

    [JsonPropertyName("drawingSetIds")]
    public ICollection<long> DrawingSetIds { get; set; }

    [JsonPropertyName("drawingSetRootSEIds")]
    public ICollection<long> DrawingSetRootSEIds { get; set; }

    [JsonPropertyName("locationIds")]
    public ICollection<long> LocationIds { get; set; }
}
