/*
 * Links a service budget to one SR category under a fixed default ClassCode; ServiceBudget_DTO
 * keeps a collection of these.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class ServiceBudgetCategory_DTO : EntityWithId_DTO
{
    [JsonPropertyName("category")]
    public SRCategory_DTO Category { get; set; }

    [JsonPropertyName("serviceBudget")]
    public ServiceBudget_DTO ServiceBudget { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "9011dfe35c3a9f2626052a81dd9d47d5";
}
