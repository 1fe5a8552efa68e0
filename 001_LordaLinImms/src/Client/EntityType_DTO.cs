/*
 * Entity type record: name, description, a disabled flag and creation, update and last-modified
 * audit fields over the inherited id. Its fixed class code makes a reply read back as this type.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of EntityType.
    /// </summary>
    public class EntityType_DTO : EntityWithId_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "fce193e83a49a7e7761e8eca2735a892";
        [JsonPropertyName("created")]
        public DateTime? Created { get; set; }
        [JsonPropertyName("createdBy")]
        public User_DTO CreatedBy { get; set; }
        [JsonPropertyName("description")]
        public string Description { get; set; }
        /// <summary>
        /// A missing "disabled" reads as false. With the default settings only nulls are skipped,
        /// so false is always written.
        /// </summary>
        [JsonPropertyName("disabled")]
        public bool Disabled { get; set; }
        [JsonPropertyName("lastModified")]
        public DateTime? LastModified { get; set; }
        [JsonPropertyName("name")]
        public string Name { get; set; }
        [JsonPropertyName("updated")]
        public DateTime? Updated { get; set; }
        [JsonPropertyName("updatedBy")]
        public User_DTO UpdatedBy { get; set; }
        [JsonPropertyName("uuid")]
        public string Uuid { get; set; }
    }
}
