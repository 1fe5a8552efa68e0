/*
 * Links one production cell to one task template type as an entity with an id, mapped to JSON
 * through System.Text.Json attributes.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class ProductionCellTaskTemplateType_DTO : EntityWithId_DTO
{
    [JsonPropertyName("productionCell")]
    public ProductionCell_DTO ProductionCell { get; set; }

    [JsonPropertyName("taskTemplateType")]
    public TaskTemplateType_DTO TaskTemplateType { get; set; }

    /// <summary>
    /// Overrides the base ClassCode with a fixed default string that is serialized unless the
    /// caller assigns another value.
    /// </summary>
    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "297d2fc83d8f659be3fb3a899d210f57";
}
