/*
 * Describes one entity state: name, description, colour, order and uuid, its logical states, the
 * reasons that can go with it and a flag saying whether a reason is required. Sources and Targets
 * hold other EntityState_DTO objects, so states link to each other as a graph.
 */
namespace LordaLin.Imms.Client;

using System.Text.Json.Serialization;

public class EntityState_DTO : EntityWithId_DTO, IColored, IDescribed, IHasLastModified, IHasOrder, IHasUUID, INamed
{
    [JsonPropertyName("color")]
    public int? Color { get; set; }

    [JsonPropertyName("description")]
    public string? Description { get; set; }

    [JsonPropertyName("lastModified")]
    public DateTime? LastModified { get; set; }

    [JsonPropertyName("logicals")]
    public ICollection<LogicalState_DTO>? Logicals { get; set; }

    [JsonPropertyName("name")]
    public string? Name { get; set; }

    /// <summary>
    /// Nullable, so an absent order stays null instead of 0.
    /// </summary>
    [JsonPropertyName("order")]
    public int? Order { get; set; }

    [JsonPropertyName("reasons")]
    public ICollection<StateReason_DTO>? Reasons { get; set; }

    /// <summary>
    /// Plain bool, so it is false when the JSON omits it.
    /// </summary>
    [JsonPropertyName("requiresReason")]
    public bool RequiresReason { get; set; }

    /// <summary>
    /// Sources and Targets share this type, so one state object can appear inside another's
    /// collections.
    /// </summary>
    [JsonPropertyName("sources")]
    public ICollection<EntityState_DTO>? Sources { get; set; }

    [JsonPropertyName("targets")]
    public ICollection<EntityState_DTO>? Targets { get; set; }

    [JsonPropertyName("uuid")]
    public string? Uuid { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "287f360ffcae80944b41a291d34f53f0";
}
