/*
 * Abstract base for resource DTOs, giving a name, description, cost, amount with unit, disabled
 * flag and uuid, each mapped to JSON. Every member is virtual, so a derived DTO can override its
 * mapping or default.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public abstract class ResourceBase_DTO : EntityWithId_DTO, ICanBeDisabled, IDescribed, IHasUUID, INamed
{
    /// <summary>
    /// This override has no initializer, so its own backing field stays null until a subclass
    /// overrides it with a default or a caller sets it.
    /// </summary>
    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; }

    [JsonPropertyName("cost")]
    public virtual Price_DTO Cost { get; set; }

    [JsonPropertyName("customModel")]
    public virtual string CustomModel { get; set; }

    [JsonPropertyName("description")]
    public virtual string Description { get; set; }

    [JsonPropertyName("disabled")]
    public virtual bool Disabled { get; set; }

    [JsonPropertyName("name")]
    public virtual string Name { get; set; }

    [JsonPropertyName("resourceAmount")]
    public virtual decimal? ResourceAmount { get; set; }

    [JsonPropertyName("uom")]
    public virtual MeasureUnit? Uom { get; set; }

    [JsonPropertyName("uuid")]
    public virtual string Uuid { get; set; }
}
