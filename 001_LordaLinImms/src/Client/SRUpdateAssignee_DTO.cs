using System.Text.Json.Serialization;
// IMMS Class Code: faab865dfb7bb71cc8f108b7150ec709

namespace LordaLin.Imms.Client;
/// <summary>
/// The assignees defined by the most recent update on a service request are the assignees that are
/// considered to currently be assigned to the service request. You can use this relationship to determine a
/// service request's assignees as part of other queries for service requests where returning the full update history would
/// not be a performance concern.
/// </summary>
public class SRUpdateAssignee_DTO : EntityWithId_DTO, IHasUUID
{
    /// <summary>
    /// The update that defines this assignment. Only the latest update's assignees count as
    /// current.
    /// </summary>
    [JsonPropertyName("update")]
    public SRUpdate_DTO? Update { get; set; }

    [JsonPropertyName("user")]
    public User_DTO? User { get; set; }

    /// <summary>
    /// Declared non-nullable without an initializer, so it stays null if the JSON omits it.
    /// </summary>
    [JsonPropertyName("uuid")]
    public string Uuid { get; set; }

    /// <summary>
    /// The value identifies this class when serialized as EntityWithId_DTO.
    /// </summary>
    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "faab865dfb7bb71cc8f108b7150ec709";
}
