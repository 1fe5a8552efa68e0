/*
 * Models a named, described category with audit fields: creation and update timestamps and the
 * User_DTO for each.
 */
namespace LordaLin.Imms.Client;

using System.Text.Json.Serialization;

public class EntityCategory_DTO : EntityWithId_DTO, IDescribed, INamed
{
    [JsonPropertyName("created")]
    public DateTime? Created { get; set; }

    [JsonPropertyName("createdBy")]
    public User_DTO? CreatedBy { get; set; }

    [JsonPropertyName("description")]
    public string? Description { get; set; }

    [JsonPropertyName("name")]
    public string? Name { get; set; }

    [JsonPropertyName("updated")]
    public DateTime? Updated { get; set; }

    [JsonPropertyName("updatedBy")]
    public User_DTO? UpdatedBy { get; set; }

    /// <summary>
    /// Set when an instance is constructed; a JSON payload that contains "classCode" replaces it
    /// during deserialization.
    /// </summary>
    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "928859ce4e7f8bdba487393d900e45b0";
}
