/*
 * Subscription option that pairs its owning subscription with one location; SRSubscription_DTO
 * keeps these in its Locations collection.
 */
using System.Text.Json.Serialization;
// IMMS Class Code: be6e3a52144de2d7b400733e6c8d218e

namespace LordaLin.Imms.Client;
public class SRSubscriptionLocation_DTO : SRSubscriptionOption_DTO
{
    [JsonPropertyName("location")]
    public Location_DTO? Location { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "be6e3a52144de2d7b400733e6c8d218e";
}
