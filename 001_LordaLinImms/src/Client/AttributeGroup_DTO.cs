/*
 * Carries an attribute group as JSON: its name, sort number, uuid and last modification time, each
 * bound to the name in its JsonPropertyName.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of AttributeGroup.
    /// </summary>
    public class AttributeGroup_DTO : EntityWithId_DTO
    {
        /// <summary>
        /// The default class code for this type; an incoming classCode value replaces it.
        /// </summary>
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "bd2a9930b0e24e161d4f4b995ba27d37";
        [JsonPropertyName("name")]
        public string Name { get; set; }
        [JsonPropertyName("orderNum")]
        public int OrderNum { get; set; }
        [JsonPropertyName("uuid")]
        public string Uuid { get; set; }
        /// <summary>
        /// Nullable, so an absent or null lastModified stays null instead of a default DateTime.
        /// </summary>
        [JsonPropertyName("lastModified")]
        public DateTime? LastModified { get; set; }
    }
}
