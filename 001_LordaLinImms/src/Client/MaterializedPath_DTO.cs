/*
 * Path value with no server id. It implements IClassCode directly rather than deriving from
 * EntityWithId_DTO, and its class code is virtual so a derived type can override it.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of MaterializedPath.
    /// </summary>
    public class MaterializedPath_DTO : IClassCode
    {
        [JsonPropertyName("classCode")]
        public virtual string ClassCode { get; set; } = "7b574d25d73b58e86005785e638e7d0c";
        [JsonPropertyName("path")]
        public string Path { get; set; }
    }
}
