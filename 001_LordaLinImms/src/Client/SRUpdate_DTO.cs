using System.Text.Json.Serialization;
// IMMS Class Code: 6fb4783ac6cdfbbd58cb7c489bccca40

namespace LordaLin.Imms.Client;
/// <summary>
/// One update on a service request. Its assignees become the current ones while it is the latest
/// update.
/// </summary>
public class SRUpdate_DTO : ImmsEntityUpdate_DTO
{
    /// <summary>
    /// An empty collection and a null one are distinct values once serialized.
    /// </summary>
    [JsonPropertyName("assigned")]
    public ICollection<SRUpdateAssignee_DTO>? Assigned { get; set; }

    [JsonPropertyName("geolocation")]
    public Geolocation_DTO? Geolocation { get; set; }

    /// <summary>
    /// This is not a reference to the SRHistory table. Instead, it captures the details of a specific history
    /// event for the service request. The SRHistory object added by this update will reference this one via
    /// SRHistory.update. IMMS software may update SRHistory after creating a new SRUpdate, so do not rely on
    /// SRHistory matching the information in this query result, except at the point in time immediately after
    /// your call to the API returns.
    /// </summary>
    [JsonPropertyName("history")]
    public SRHistory_DTO? History { get; set; }

    /// <summary>
    /// This reads as false when omitted from the JSON.
    /// </summary>
    [JsonPropertyName("restartMetrics")]
    public bool RestartMetrics { get; set; }

    /// <summary>
    /// SRUpdate_MDTO overrides this code with its own.
    /// </summary>
    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "6fb4783ac6cdfbbd58cb7c489bccca40";
}
