using System.Text.Json.Serialization;
// IMMS Class Code: 0b6b43b11d960e239861a63d8175841d

namespace LordaLin.Imms.Client;
/// <summary>
/// A notification subscription. Each collection below is a filter whose items derive from
/// SRSubscriptionOption_DTO and point back here through Subscription.
/// </summary>
public class SRSubscription_DTO : EntityWithId_DTO, INamed
{
    /// <summary>
    /// At-risk and past-due metrics share one base type but are kept as separate collections, so
    /// each keeps its own class code.
    /// </summary>
    [JsonPropertyName("atRiskMetrics")]
    public ICollection<SRSubscriptionAtRiskMetric_DTO>? AtRiskMetrics { get; set; }

    [JsonPropertyName("categories")]
    public ICollection<SRSubscriptionSRCategory_DTO>? Categories { get; set; }

    [JsonPropertyName("contracts")]
    public ICollection<SRSubscriptionContract_DTO>? Contracts { get; set; }

    /// <summary>
    /// Compare with CreatedByAdmin below: this property records the user, and the flag changes how
    /// the subscription is kept when subscribers change.
    /// </summary>
    [JsonPropertyName("createdBy")]
    public User_DTO? CreatedBy { get; set; }

    /// <summary>
    /// Flags this subscription as having been created by an admin and as including any current or future option changes
    /// that have been made by that admin. This means that if the admin makes edits and then removes themselves a subscriber,
    /// the subscription will be preserved with those edits, but only with subscribers that are explicitly named.
    /// </summary>
    [JsonPropertyName("createdByAdmin")]
    public bool CreatedByAdmin { get; set; }

    [JsonPropertyName("deviceTypes")]
    public ICollection<SRSubscriptionDeviceType_DTO>? DeviceTypes { get; set; }

    [JsonPropertyName("devices")]
    public ICollection<SRSubscriptionDevice_DTO>? Devices { get; set; }

    /// <summary>
    /// Each event filter carries its event type as a free string rather than an enum.
    /// </summary>
    [JsonPropertyName("events")]
    public ICollection<SRSubscriptionEvent_DTO>? Events { get; set; }

    [JsonPropertyName("invoiceStateReasons")]
    public ICollection<SRSubscriptionInvoiceStateReason_DTO>? InvoiceStateReasons { get; set; }

    [JsonPropertyName("invoiceStates")]
    public ICollection<SRSubscriptionInvoiceState_DTO>? InvoiceStates { get; set; }

    [JsonPropertyName("locations")]
    public ICollection<SRSubscriptionLocation_DTO>? Locations { get; set; }

    /// <summary>
    /// This stays null if the JSON omits it, despite the non-nullable type.
    /// </summary>
    [JsonPropertyName("name")]
    public string Name { get; set; }

    [JsonPropertyName("pastDueMetrics")]
    public ICollection<SRSubscriptionPastDueMetric_DTO>? PastDueMetrics { get; set; }

    [JsonPropertyName("priorities")]
    public ICollection<SRSubscriptionPriority_DTO>? Priorities { get; set; }

    /// <summary>
    /// This ties the subscription to a single service request. It is null for subscriptions that do
    /// not.
    /// </summary>
    [JsonPropertyName("sr")]
    public SR_DTO? Sr { get; set; }

    [JsonPropertyName("stateReasons")]
    public ICollection<SRSubscriptionSRStateReason_DTO>? StateReasons { get; set; }

    [JsonPropertyName("states")]
    public ICollection<SRSubscriptionSRState_DTO>? States { get; set; }

    /// <summary>
    /// Subscribers are also options, so each one points back to this subscription.
    /// </summary>
    [JsonPropertyName("subscribers")]
    public ICollection<SRSubscriptionPerson_DTO>? Subscribers { get; set; }

    [JsonPropertyName("symptoms")]
    public ICollection<SRSubscriptionSymptom_DTO>? Symptoms { get; set; }

    [JsonPropertyName("wtStateReasons")]
    public ICollection<SRSubscriptionWTStateReason_DTO>? WtStateReasons { get; set; }

    [JsonPropertyName("wtStates")]
    public ICollection<SRSubscriptionWTState_DTO>? WtStates { get; set; }

    /// <summary>
    /// The value identifies this class when serialized as EntityWithId_DTO.
    /// </summary>
    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "0b6b43b11d960e239861a63d8175841d";
}
