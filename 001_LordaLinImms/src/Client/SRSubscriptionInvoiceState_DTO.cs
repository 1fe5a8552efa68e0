/*
 * Subscription option that pairs its owning subscription with one invoice state;
 * SRSubscription_DTO keeps these in its InvoiceStates collection.
 */
using System.Text.Json.Serialization;
// IMMS Class Code: daa1b92b8fc59dda944303140311b8dc

namespace LordaLin.Imms.Client;
public class SRSubscriptionInvoiceState_DTO : SRSubscriptionOption_DTO
{
    [JsonPropertyName("state")]
    public InvoiceState_DTO? State { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "daa1b92b8fc59dda944303140311b8dc";
}
