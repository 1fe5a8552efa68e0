/*
 * Subscription option that pairs its owning subscription with one SR state reason;
 * SRSubscription_DTO keeps these in its StateReasons collection.
 */
using System.Text.Json.Serialization;
// IMMS Class Code: 9e25131c4023422fc2e46cae43f227da

namespace LordaLin.Imms.Client;
public class SRSubscriptionSRStateReason_DTO : SRSubscriptionOption_DTO
{
    [JsonPropertyName("reason")]
    public SRStateReason_DTO? Reason { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "9e25131c4023422fc2e46cae43f227da";
}
