/*
 * Carries an unavailable-block category as JSON: a name, description and a disabled flag over the
 * base entity's id.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of UnavailableBlockCategory.
    /// </summary>
    public class UnavailableBlockCategory_DTO : EntityWithId_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "959b0f10a0a2c73bbba6dd9273a0d27f";
        [JsonPropertyName("description")]
        public string Description { get; set; }
        /// <summary>
        /// A missing disabled key reads as false, leaving the category enabled.
        /// </summary>
        [JsonPropertyName("disabled")]
        public bool Disabled { get; set; }
        [JsonPropertyName("name")]
        public string Name { get; set; }
    }
}
