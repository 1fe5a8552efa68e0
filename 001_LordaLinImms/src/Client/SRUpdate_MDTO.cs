using System.Text.Json.Serialization;
// IMMS Class Code: c57ba7ab71a44c660bc5109a94ae2126

namespace LordaLin.Imms.Client;
/// <summary>
/// Adds changes to the subscriber list to an update. It has a class code of its own, so the JSON
/// tells it apart from SRUpdate_DTO.
/// </summary>
public class SRUpdate_MDTO : SRUpdate_DTO
{
    /// <summary>
    /// Null and empty both serialize, as null and as an empty array.
    /// </summary>
    [JsonPropertyName("addNotificationSubscribers")]
    public ICollection<Person_DTO>? AddNotificationSubscribers { get; set; }

    [JsonPropertyName("deleteNotificationSubscribers")]
    public ICollection<Person_DTO>? DeleteNotificationSubscribers { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "c57ba7ab71a44c660bc5109a94ae2126";
}
