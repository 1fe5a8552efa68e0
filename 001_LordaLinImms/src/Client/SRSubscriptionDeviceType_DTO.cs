/*
 * Subscription option that pairs its owning subscription with one device type; SRSubscription_DTO
 * keeps these in its DeviceTypes collection.
 */
using System.Text.Json.Serialization;
// IMMS Class Code: 23dbfc0a527b83f47782413cf3f68008

namespace LordaLin.Imms.Client;
public class SRSubscriptionDeviceType_DTO : SRSubscriptionOption_DTO
{
    [JsonPropertyName("deviceType")]
    public DeviceType_DTO? DeviceType { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "23dbfc0a527b83f47782413cf3f68008";
}
