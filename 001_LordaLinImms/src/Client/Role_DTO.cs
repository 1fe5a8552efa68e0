/*
 * Carries a role as JSON: name, description, creation and modification times, whether it is a
 * container role, and its RolePermission_DTO entries.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of Role.
    /// </summary>
    public class Role_DTO : EntityWithId_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "65b3a7ace03f8b34ac6e6d7c625f083f";
        [JsonPropertyName("containerRole")]
        public bool ContainerRole { get; set; }
        [JsonPropertyName("created")]
        public DateTime? Created { get; set; }
        [JsonPropertyName("description")]
        public string Description { get; set; }
        [JsonPropertyName("lastModified")]
        public DateTime? LastModified { get; set; }
        [JsonPropertyName("name")]
        public string Name { get; set; }
        /// <summary>
        /// Stays null, not empty, when the payload has no permissions key.
        /// </summary>
        [JsonPropertyName("permissions")]
        public IList<RolePermission_DTO> Permissions { get; set; }
    }
}
