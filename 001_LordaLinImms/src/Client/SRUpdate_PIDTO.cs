using System.Text.Json.Serialization;
// IMMS Class Code: 5f72132f506adc54dd849ee8fe87ee98

namespace LordaLin.Imms.Client;
/// <summary>
/// This contains a property for all of the EntityUpdate_PDTO and SRUpdate_DTO properties.
/// Those properties have the same meaning as the top-level properties with the same name.
/// In particular, their nullability is identical to the nullability of those top-level properties.
/// </summary>
public class SRUpdate_PIDTO
{
    /// <summary>
    /// Assignees can be given by email or by id. Both are optional collections.
    /// </summary>
    [JsonPropertyName("assigneeEmails")]
    public ICollection<string>? AssigneeEmails { get; set; }

    [JsonPropertyName("assigneeIds")]
    public ICollection<long>? AssigneeIds { get; set; }

    [JsonPropertyName("causeId")]
    public long? CauseId { get; set; }

    /// <summary>
    /// This reads as false when omitted, so leaving it out never clears the cause.
    /// </summary>
    [JsonPropertyName("clearCause")]
    public bool ClearCause { get; set; }

    /// <summary>
    /// This reads as false when omitted, so leaving it out never clears the resolution.
    /// </summary>
    [JsonPropertyName("clearResolution")]
    public bool ClearResolution { get; set; }

    [JsonPropertyName("comment")]
    public string? Comment { get; set; }

    /// <summary>
    /// The type of the ICollection passed as values in this map must be either ICollection{string} or ICollection{Guid}. In the latter case,
    /// the Guids are converted to lowercase strings. Other invalid types cause a ValidationException to be thrown.
    /// </summary>
    [JsonPropertyName("customFields")]
    public IDictionary<string, ICollection<string>>? CustomFields { get; set; }

    [JsonPropertyName("deviceIssues")]
    public ICollection<SRDeviceIssue_PIDTO>? DeviceIssues { get; set; }

    /// <summary>
    /// A long rather than a DateTime, so the time is a numeric value.
    /// </summary>
    [JsonPropertyName("effectiveTime")]
    public long? EffectiveTime { get; set; }

    [JsonPropertyName("fileIds")]
    public ICollection<long>? FileIds { get; set; }

    /// <summary>
    /// These are ids only. DeviceIssues above carries the structured form.
    /// </summary>
    [JsonPropertyName("issueIds")]
    public ICollection<long>? IssueIds { get; set; }

    [JsonPropertyName("reason")]
    public string? Reason { get; set; }

    [JsonPropertyName("resolutionId")]
    public long? ResolutionId { get; set; }

    /// <summary>
    /// The target is given by state name as a string, not by entity reference.
    /// </summary>
    [JsonPropertyName("targetStatusName")]
    public string? TargetStatusName { get; set; }
}
