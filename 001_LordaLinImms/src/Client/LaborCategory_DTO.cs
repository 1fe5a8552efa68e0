/*
 * Labor category: a name, a description and a disabled flag over the inherited id, with its own
 * fixed class code.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of LaborCategory.
    /// </summary>
    public class LaborCategory_DTO : EntityWithId_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "c6b77dd5beacba7913aea4e752c1b646";
        [JsonPropertyName("name")]
        public string Name { get; set; }
        [JsonPropertyName("description")]
        public string Description { get; set; }
        /// <summary>
        /// Missing reads as false. With the default settings it is written even when false.
        /// </summary>
        [JsonPropertyName("disabled")]
        public bool Disabled { get; set; }
    }
}
