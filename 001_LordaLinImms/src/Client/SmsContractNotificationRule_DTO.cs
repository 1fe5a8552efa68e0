/*
 * Per-contract SMS notification rule with a name, order, uuid, priority, notification time, person
 * reference, audit fields and four role flags. Each property maps to a camelCase JSON key, and the
 * class carries no logic.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class SmsContractNotificationRule_DTO : EntityWithId_DTO, IHasOrder, IHasUUID, INamed
{
    /// <summary>
    /// Assignee, Creator, OnCall and Watcher are plain bools, so each is false when its key is
    /// absent. Person is a separate, nullable reference.
    /// </summary>
    [JsonPropertyName("assignee")]
    public bool Assignee { get; set; }

    [JsonPropertyName("contract")]
    public Contract_DTO Contract { get; set; }

    [JsonPropertyName("created")]
    public DateTime? Created { get; set; }

    [JsonPropertyName("createdBy")]
    public User_DTO CreatedBy { get; set; }

    [JsonPropertyName("creator")]
    public bool Creator { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; }

    [JsonPropertyName("notificationTime")]
    public SmsNotificationTime? NotificationTime { get; set; }

    [JsonPropertyName("onCall")]
    public bool OnCall { get; set; }

    /// <summary>
    /// Order, NotificationTime and PriorityEnum are nullable, so an unset value stays null instead
    /// of 0 or an enum's first member.
    /// </summary>
    [JsonPropertyName("order")]
    public int? Order { get; set; }

    [JsonPropertyName("person")]
    public Person_DTO Person { get; set; }

    [JsonPropertyName("priorityEnum")]
    public PriorityEnum? PriorityEnum { get; set; }

    [JsonPropertyName("updated")]
    public DateTime? Updated { get; set; }

    [JsonPropertyName("updatedBy")]
    public User_DTO UpdatedBy { get; set; }

    [JsonPropertyName("uuid")]
    public string Uuid { get; set; }

    [JsonPropertyName("watcher")]
    public bool Watcher { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "7c060b8f496518041ab42ddea83c73cf";
}
