/*
 * Ties a contract to a location and records the job number used there by default. The overridden
 * class code supplies a fixed string as the initial value of every new instance.
 */
using System.Text.Json.Serialization;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Client;

public class ContractLocation_DTO : EntityWithId_DTO
{
    [JsonPropertyName("contract")]
    public Contract_DTO Contract { get; set; }

    [JsonPropertyName("defaultJobNumber")]
    public JobNumber_DTO DefaultJobNumber { get; set; }

    [JsonPropertyName("location")]
    public Location_DTO Location { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "106e8c264e63c06b9a6759afedca354e";
}
