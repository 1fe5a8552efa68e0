/*
 * Subscription option that pairs its owning subscription with one device; SRSubscription_DTO keeps
 * these in its Devices collection.
 */
using System.Text.Json.Serialization;
// IMMS Class Code: a4c912004ad0e24572dd7ea5b9a818d7

namespace LordaLin.Imms.Client;
public class SRSubscriptionDevice_DTO : SRSubscriptionOption_DTO
{
    [JsonPropertyName("device")]
    public Device_DTO? Device { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "a4c912004ad0e24572dd7ea5b9a818d7";
}
