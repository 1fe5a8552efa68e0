/*
 * Joins one role to one permission as an entity with an id, and gives it a fixed default ClassCode
 * string.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class RolePermission_DTO : EntityWithId_DTO
{
    [JsonPropertyName("permission")]
    public Permission_DTO Permission { get; set; }

    [JsonPropertyName("role")]
    public Role_DTO Role { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "15dcc22915f488e99bb4dbc5ce82ff75";
}
