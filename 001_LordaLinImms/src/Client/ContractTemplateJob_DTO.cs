/*
 * Extends job state with the inputs for applying a contract template to contracts.
 */
using System.Text.Json.Serialization;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Client;

public class ContractTemplateJob_DTO : JobState_DTO
{
    /// <summary>
    /// Contract ids and sections are held as single strings, not collections.
    /// </summary>
    [JsonPropertyName("contractIds")]
    public string ContractIds { get; set; }

    [JsonPropertyName("templateId")]
    public long? TemplateId { get; set; }

    [JsonPropertyName("templateSections")]
    public string TemplateSections { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "4a6859d41868c2d19309ccbd9bcf41c3";
}
