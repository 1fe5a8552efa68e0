/*
 * Records one update to an entity: free-text changes and description, an effective time, attached
 * files, an optional group and relationship, rejection status and reason, and audit timestamps and
 * users. PreviousUpdate points to another EntityUpdate_DTO, so updates can chain as nested
 * objects.
 */
namespace LordaLin.Imms.Client;

using System.Text.Json.Serialization;

public class EntityUpdate_DTO : EntityWithId_DTO, IHasLastModified, IHasUUID
{
    [JsonPropertyName("changes")]
    public string? Changes { get; set; }

    [JsonPropertyName("created")]
    public DateTime? Created { get; set; }

    [JsonPropertyName("createdBy")]
    public User_DTO? CreatedBy { get; set; }

    /// <summary>
    /// Deleted and Rejected are plain bools and read as false when absent from the JSON.
    /// </summary>
    [JsonPropertyName("deleted")]
    public bool Deleted { get; set; }

    [JsonPropertyName("description")]
    public string? Description { get; set; }

    [JsonPropertyName("effectiveTime")]
    public DateTime? EffectiveTime { get; set; }

    [JsonPropertyName("files")]
    public ICollection<UpdateFile_DTO>? Files { get; set; }

    [JsonPropertyName("group")]
    public EntityUpdateGroup_DTO? Group { get; set; }

    [JsonPropertyName("highlightedBy")]
    public User_DTO? HighlightedBy { get; set; }

    [JsonPropertyName("lastModified")]
    public DateTime? LastModified { get; set; }

    /// <summary>
    /// Self-typed, so each linked earlier update nests one level deeper when the object is
    /// serialized.
    /// </summary>
    [JsonPropertyName("previousUpdate")]
    public EntityUpdate_DTO? PreviousUpdate { get; set; }

    [JsonPropertyName("rejected")]
    public bool Rejected { get; set; }

    [JsonPropertyName("rejectionReason")]
    public string? RejectionReason { get; set; }

    [JsonPropertyName("relationship")]
    public EntityUpdateRelationship? Relationship { get; set; }

    [JsonPropertyName("updated")]
    public DateTime? Updated { get; set; }

    [JsonPropertyName("updatedBy")]
    public User_DTO? UpdatedBy { get; set; }

    [JsonPropertyName("uuid")]
    public string? Uuid { get; set; }

    /// <summary>
    /// EntityUpdateWithState_DTO overrides this with its own literal.
    /// </summary>
    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "54f6c26c031765608286629a69ebdb41";
}
