/*
 * Abstract resource DTO that adds an entity update record; its ClassCode override again has no
 * default.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public abstract class ResourceUsage_DTO : ResourceBase_DTO
{
    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; }

    [JsonPropertyName("update")]
    public virtual ImmsEntityUpdate_DTO Update { get; set; }
}
