/*
 * Production line: a name and a description over the inherited id, with its own fixed class code
 * that makes a reply read back as this type.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of ProductionLine.
    /// </summary>
    public class ProductionLine_DTO : EntityWithId_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "ef61f37d35590889e41957e31ffc3c8c";
        [JsonPropertyName("description")]
        public string Description { get; set; }
        [JsonPropertyName("name")]
        public string Name { get; set; }
    }
}
