/*
 * Links a service budget to one location under a fixed default ClassCode; ServiceBudget_DTO keeps
 * a collection of these.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class ServiceBudgetLocation_DTO : EntityWithId_DTO
{
    [JsonPropertyName("location")]
    public Location_DTO Location { get; set; }

    [JsonPropertyName("serviceBudget")]
    public ServiceBudget_DTO ServiceBudget { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "85232e972ced12a74e22395c4aacdb34";
}
