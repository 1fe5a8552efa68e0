/*
 * Ties an EavAssociation_DTO and an EntityState_DTO to a FieldBehavior, with a last-modified time
 * exposed through IHasLastModified.
 */
namespace LordaLin.Imms.Client;

using System.Text.Json.Serialization;

public class EavStateBehavior_DTO : EntityWithId_DTO, IHasLastModified
{
    [JsonPropertyName("association")]
    public EavAssociation_DTO? Association { get; set; }

    /// <summary>
    /// Nullable, so a payload without "behavior" leaves it null.
    /// </summary>
    [JsonPropertyName("behavior")]
    public FieldBehavior? Behavior { get; set; }

    [JsonPropertyName("lastModified")]
    public DateTime? LastModified { get; set; }

    [JsonPropertyName("state")]
    public EntityState_DTO? State { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "f21bcde0ec9657c9f60a70d6bdb0ac2a";
}
