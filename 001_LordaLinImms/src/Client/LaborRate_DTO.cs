/*
 * Hourly rate for one labor category under a set of service terms, together with a RateTerm value,
 * serialized to camelCase JSON with its own ClassCode default.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class LaborRate_DTO : EntityWithId_DTO
{
    [JsonPropertyName("hourlyRate")]
    public Price_DTO? HourlyRate { get; set; }
    [JsonPropertyName("laborCategory")]
    public LaborCategory_DTO? LaborCategory { get; set; }
    [JsonPropertyName("rateTerm")]
    public RateTerm? RateTerm { get; set; }
    [JsonPropertyName("serviceTerms")]
    public ServiceTerms_DTO? ServiceTerms { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = @"83f0c8d413b6a130229a4e2a114bcf7c";
}
