/*
 * Subscription option that pairs its owning subscription with one service-request category;
 * SRSubscription_DTO keeps these in its Categories collection.
 */
using System.Text.Json.Serialization;
// IMMS Class Code: 04edeb41f6c65242bbc511c3e7966e86

namespace LordaLin.Imms.Client;
public class SRSubscriptionSRCategory_DTO : SRSubscriptionOption_DTO
{
    [JsonPropertyName("category")]
    public SRCategory_DTO? Category { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "04edeb41f6c65242bbc511c3e7966e86";
}
