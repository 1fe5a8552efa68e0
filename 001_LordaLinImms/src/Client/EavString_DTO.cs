/*
 * Text form of an EAV value: it adds Value to the inherited uuid and attribute, and its own class
 * code makes a reply read back as this type.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of EavString.
    /// </summary>
    public class EavString_DTO : EavValue_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "482f73ec8e82e89b0e1f140dfcadd484";
        [JsonPropertyName("value")]
        public string Value { get; set; }
    }
}
