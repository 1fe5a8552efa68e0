/*
 * Subscription option holding a nullable PriorityEnum value rather than a Priority_DTO reference;
 * SRSubscription_DTO keeps these in its Priorities collection.
 */
using System.Text.Json.Serialization;
// IMMS Class Code: e633099a7195db509245eef01f270e4e

namespace LordaLin.Imms.Client;
public class SRSubscriptionPriority_DTO : SRSubscriptionOption_DTO
{
    [JsonPropertyName("priorityEnum")]
    public PriorityEnum? PriorityEnum { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "e633099a7195db509245eef01f270e4e";
}
