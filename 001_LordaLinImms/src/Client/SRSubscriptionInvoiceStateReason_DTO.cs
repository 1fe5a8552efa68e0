/*
 * Subscription option that pairs its owning subscription with one invoice state reason;
 * SRSubscription_DTO keeps these in its InvoiceStateReasons collection.
 */
using System.Text.Json.Serialization;
// IMMS Class Code: ce3186328559f9862673b6c18f77d69f

namespace LordaLin.Imms.Client;
public class SRSubscriptionInvoiceStateReason_DTO : SRSubscriptionOption_DTO
{
    [JsonPropertyName("reason")]
    public InvoiceStateReason_DTO? Reason { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "ce3186328559f9862673b6c18f77d69f";
}
