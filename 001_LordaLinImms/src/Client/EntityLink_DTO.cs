/*
 * Abstract typed edge from one EntityWithId_DTO to another, tagged with an EntityLinkType_DTO
 * subtype and a uuid.
 */
namespace LordaLin.Imms.Client;

using System.Text.Json.Serialization;

public abstract class EntityLink_DTO<FROM, TO, TYPE> : EntityWithId_DTO, IHasUUID
    where FROM : EntityWithId_DTO
    where TO : EntityWithId_DTO
    where TYPE : EntityLinkType_DTO
{
    /// <summary>
    /// Null at run time despite default!, until a subclass or deserialization sets it.
    /// </summary>
    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = default!;

    [JsonPropertyName("from")]
    public virtual FROM? From { get; set; }

    [JsonPropertyName("to")]
    public virtual TO? To { get; set; }

    [JsonPropertyName("type")]
    public virtual TYPE? Type { get; set; }

    [JsonPropertyName("uuid")]
    public virtual string? Uuid { get; set; }
}
