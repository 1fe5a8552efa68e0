/*
 * Carries a single choice as JSON: its text value, uuid and an optional magnitude.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of Choice.
    /// </summary>
    public class Choice_DTO : EntityWithId_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "9d1641a73d8f863f581bd1d81de8afc6";
        /// <summary>
        /// Nullable, so a choice without a magnitude stays null rather than 0.
        /// </summary>
        [JsonPropertyName("magnitude")]
        public int? Magnitude { get; set; }
        [JsonPropertyName("uuid")]
        public string Uuid { get; set; }
        [JsonPropertyName("value")]
        public string Value { get; set; }
    }
}
