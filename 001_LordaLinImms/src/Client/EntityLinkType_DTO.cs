/*
 * Abstract base for link-type records: a name, a description, from and to labels, directed and
 * disabled flags, a uuid, and audit timestamps and users. Every member is virtual, so a subclass
 * can override any of them, and classCode has no literal default here.
 */
namespace LordaLin.Imms.Client;

using System.Text.Json.Serialization;

public abstract class EntityLinkType_DTO : EntityWithId_DTO, ICanBeDisabled, IDescribed, IHasLastModified, IHasUUID, INamed
{
    /// <summary>
    /// The default! only silences the nullable warning; the value stays null until a subclass or
    /// the deserializer sets it.
    /// </summary>
    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = default!;

    [JsonPropertyName("created")]
    public virtual DateTime? Created { get; set; }

    [JsonPropertyName("createdBy")]
    public virtual User_DTO? CreatedBy { get; set; }

    [JsonPropertyName("description")]
    public virtual string? Description { get; set; }

    /// <summary>
    /// Directed and Disabled are plain bools and read as false when the JSON omits them.
    /// </summary>
    [JsonPropertyName("directed")]
    public virtual bool Directed { get; set; }

    [JsonPropertyName("disabled")]
    public virtual bool Disabled { get; set; }

    [JsonPropertyName("fromLabel")]
    public virtual string? FromLabel { get; set; }

    [JsonPropertyName("lastModified")]
    public virtual DateTime? LastModified { get; set; }

    [JsonPropertyName("name")]
    public virtual string? Name { get; set; }

    [JsonPropertyName("toLabel")]
    public virtual string? ToLabel { get; set; }

    [JsonPropertyName("updated")]
    public virtual DateTime? Updated { get; set; }

    [JsonPropertyName("updatedBy")]
    public virtual User_DTO? UpdatedBy { get; set; }

    [JsonPropertyName("uuid")]
    public virtual string? Uuid { get; set; }
}
