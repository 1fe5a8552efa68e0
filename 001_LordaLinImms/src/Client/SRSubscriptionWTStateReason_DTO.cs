/*
 * Subscription option that pairs its owning subscription with one WT state reason;
 * SRSubscription_DTO keeps these in its WtStateReasons collection.
 */
using System.Text.Json.Serialization;
// IMMS Class Code: 908390f57fa339bf6a9b1ca7e66e0b5e

namespace LordaLin.Imms.Client;
public class SRSubscriptionWTStateReason_DTO : SRSubscriptionOption_DTO
{
    [JsonPropertyName("reason")]
    public WTStateReason_DTO? Reason { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "908390f57fa339bf6a9b1ca7e66e0b5e";
}
