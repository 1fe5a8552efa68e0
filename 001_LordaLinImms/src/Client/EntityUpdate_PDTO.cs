/*
 * Flat view of one update: a comment, creation and effective times, the creator, source and target
 * statuses as Generic_PDTO, and numeric transition and update ids. It has no base class and no
 * classCode, unlike the DTO types around it.
 */
namespace LordaLin.Imms.Client;

using System.Text.Json.Serialization;
public class EntityUpdate_PDTO
{
    [JsonPropertyName("comment")]
    public string? Comment { get; set; }

    [JsonPropertyName("created")]
    public DateTime? Created { get; set; }

    [JsonPropertyName("createdBy")]
    public Generic_PDTO? CreatedBy { get; set; }

    [JsonPropertyName("effectiveTime")]
    public DateTime? EffectiveTime { get; set; }

    [JsonPropertyName("sourceStatus")]
    public Generic_PDTO? SourceStatus { get; set; }

    [JsonPropertyName("targetStatus")]
    public Generic_PDTO? TargetStatus { get; set; }

    /// <summary>
    /// Nullable longs, so a missing id stays null instead of 0.
    /// </summary>
    [JsonPropertyName("transitionId")]
    public long? TransitionId { get; set; }

    [JsonPropertyName("updateId")]
    public long? UpdateId { get; set; }
}
