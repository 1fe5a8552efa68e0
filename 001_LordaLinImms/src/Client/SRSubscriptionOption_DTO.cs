/*
 * Base of the subscription option types. It adds a back-reference to the owning SRSubscription_DTO
 * and a class code default that each subclass replaces.
 */
using System.Text.Json.Serialization;
// IMMS Class Code: 647aab2585b7a9e6ac1a6edc55c4a46c

namespace LordaLin.Imms.Client;
public class SRSubscriptionOption_DTO : EntityWithId_DTO
{
    [JsonPropertyName("subscription")]
    public SRSubscription_DTO? Subscription { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "647aab2585b7a9e6ac1a6edc55c4a46c";
}
