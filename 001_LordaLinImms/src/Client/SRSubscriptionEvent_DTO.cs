/*
 * Subscription option holding an event type as a free string; SRSubscription_DTO keeps these in
 * its Events collection.
 */
using System.Text.Json.Serialization;
// IMMS Class Code: b2e3785c6495f1848bdda841f9217cd4

namespace LordaLin.Imms.Client;
public class SRSubscriptionEvent_DTO : SRSubscriptionOption_DTO
{
    [JsonPropertyName("eventType")]
    public string EventType { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "b2e3785c6495f1848bdda841f9217cd4";
}
