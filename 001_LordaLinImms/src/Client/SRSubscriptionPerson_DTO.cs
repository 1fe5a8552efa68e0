/*
 * Subscription option naming one person; SRSubscription_DTO keeps these in its Subscribers
 * collection, not in a collection named after persons.
 */
using System.Text.Json.Serialization;
// IMMS Class Code: 66bfa99a4e949767aa0151cf276ac54e

namespace LordaLin.Imms.Client;
public class SRSubscriptionPerson_DTO : SRSubscriptionOption_DTO
{
    [JsonPropertyName("person")]
    public Person_DTO? Person { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "66bfa99a4e949767aa0151cf276ac54e";
}
