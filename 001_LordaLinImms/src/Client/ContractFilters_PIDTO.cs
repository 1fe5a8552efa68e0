/*
 * Carries the filter criteria for a contract query, adding to the paging fields inherited from
 * PublishPaging_PIDTO. Each field is written under the camelCase key given by its JsonPropertyName
 * attribute. The id filters are collections that start as null. The date bounds are nullable
 * longs, so they can stay null instead of defaulting to 0.
 */
using System.Text.Json.Serialization;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Client;

public class ContractFilters_PIDTO : PublishPaging_PIDTO
{
    [JsonPropertyName("contractIds")]
    public ICollection<long> ContractIds { get; set; }

    [JsonPropertyName("contractingAgentIds")]
    public ICollection<long> ContractingAgentIds { get; set; }

    [JsonPropertyName("contractorIds")]
    public ICollection<long> ContractorIds { get; set; }

    /// <summary>
    /// The created, updated, start and end bounds in this class are typed long?, not DateTime? like
    /// the dates on the other DTOs here, so callers must supply them as numbers in whatever form
    /// the receiver expects.
    /// </summary>
    [JsonPropertyName("createdAfter")]
    public long? CreatedAfter { get; set; }

    [JsonPropertyName("createdBefore")]
    public long? CreatedBefore { get; set; }

    [JsonPropertyName("customerIds")]
    public ICollection<long> CustomerIds { get; set; }

    [JsonPropertyName("deviceIds")]
    public ICollection<long> DeviceIds { get; set; }

    [JsonPropertyName("endDateAfter")]
    public long? EndDateAfter { get; set; }

    [JsonPropertyName("endDateBefore")]
    public long? EndDateBefore { get; set; }

    /// <summary>
    /// The three include flags are plain bools, so a request whose JSON omits them deserializes
    /// with each one false.
    /// </summary>
    [JsonPropertyName("includeDevices")]
    public bool IncludeDevices { get; set; }

    [JsonPropertyName("includeDisabled")]
    public bool IncludeDisabled { get; set; }

    [JsonPropertyName("includeLocations")]
    public bool IncludeLocations { get; set; }

    [JsonPropertyName("locationIds")]
    public ICollection<long> LocationIds { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; }

    [JsonPropertyName("number")]
    public string Number { get; set; }

    [JsonPropertyName("startDateAfter")]
    public long? StartDateAfter { get; set; }

    [JsonPropertyName("startDateBefore")]
    public long? StartDateBefore { get; set; }

    [JsonPropertyName("updatedAfter")]
    public long? UpdatedAfter { get; set; }

    [JsonPropertyName("updatedBefore")]
    public long? UpdatedBefore { get; set; }
}
