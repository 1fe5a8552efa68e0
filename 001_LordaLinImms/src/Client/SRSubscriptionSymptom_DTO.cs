/*
 * Subscription option that pairs its owning subscription with one symptom; SRSubscription_DTO
 * keeps these in its Symptoms collection.
 */
using System.Text.Json.Serialization;
// IMMS Class Code: b6fdeec49b8cf7cf0bbd99fc14cc1c4f

namespace LordaLin.Imms.Client;
public class SRSubscriptionSymptom_DTO : SRSubscriptionOption_DTO
{
    [JsonPropertyName("symptom")]
    public Symptom_DTO? Symptom { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "b6fdeec49b8cf7cf0bbd99fc14cc1c4f";
}
