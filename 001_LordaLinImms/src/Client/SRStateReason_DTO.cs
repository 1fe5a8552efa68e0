/*
 * State reason for service requests, adding two optional collections to StateReason_DTO:
 * notification entries and SRSubscriptionSRStateReason_DTO options whose Reason points back here.
 */
using System.Text.Json.Serialization;
// IMMS Class Code: 292f9ac7c6436ae0db3918b3c08b33d8

namespace LordaLin.Imms.Client;
public class SRStateReason_DTO : StateReason_DTO
{
    [JsonPropertyName("notifications")]
    public ICollection<SRDefaultNotificationStateReason_DTO>? Notifications { get; set; }

    [JsonPropertyName("subscriptions")]
    public ICollection<SRSubscriptionSRStateReason_DTO>? Subscriptions { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "292f9ac7c6436ae0db3918b3c08b33d8";
}
