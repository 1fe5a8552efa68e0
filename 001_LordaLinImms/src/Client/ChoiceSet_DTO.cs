/*
 * Carries a choice set as JSON: its name, description, uuid, ordinal flag and the list of its
 * values.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of ChoiceSet.
    /// </summary>
    public class ChoiceSet_DTO : EntityWithId_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "5dc8491f0c34f950f50318c18d673a4a";
        [JsonPropertyName("description")]
        public string Description { get; set; }
        [JsonPropertyName("name")]
        public string Name { get; set; }
        /// <summary>
        /// Not nullable, so an absent ordinal flag reads as false.
        /// </summary>
        [JsonPropertyName("ordinal")]
        public bool Ordinal { get; set; }
        [JsonPropertyName("uuid")]
        public string Uuid { get; set; }
        /// <summary>
        /// Null when the JSON has no values array.
        /// </summary>
        [JsonPropertyName("values")]
        public IList<ChoiceSetValue_DTO> Values { get; set; }
    }
}
