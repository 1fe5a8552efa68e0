/*
 * Subscription option that pairs its owning subscription with one contract; SRSubscription_DTO
 * keeps these in its Contracts collection.
 */
using System.Text.Json.Serialization;
// IMMS Class Code: e9fe49bcc2299bc47620781b1b73dab7

namespace LordaLin.Imms.Client;
public class SRSubscriptionContract_DTO : SRSubscriptionOption_DTO
{
    [JsonPropertyName("contract")]
    public Contract_DTO? Contract { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "e9fe49bcc2299bc47620781b1b73dab7";
}
