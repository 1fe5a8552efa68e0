/*
 * Subscription option that pairs its owning subscription with one WT state; SRSubscription_DTO
 * keeps these in its WtStates collection.
 */
using System.Text.Json.Serialization;
// IMMS Class Code: 6b6c9e1709ac7f6106e52abb64c87581

namespace LordaLin.Imms.Client;
public class SRSubscriptionWTState_DTO : SRSubscriptionOption_DTO
{
    [JsonPropertyName("state")]
    public WTState_DTO? State { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "6b6c9e1709ac7f6106e52abb64c87581";
}
