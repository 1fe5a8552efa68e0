/*
 * Subscription option that pairs its owning subscription with one SR state; SRSubscription_DTO
 * keeps these in its States collection.
 */
using System.Text.Json.Serialization;
// IMMS Class Code: 7ae88b2d0129506b86fafe47378f4bc6

namespace LordaLin.Imms.Client;
public class SRSubscriptionSRState_DTO : SRSubscriptionOption_DTO
{
    [JsonPropertyName("state")]
    public SRState_DTO? State { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "7ae88b2d0129506b86fafe47378f4bc6";
}
