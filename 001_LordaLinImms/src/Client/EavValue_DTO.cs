/*
 * Base of the EAV values: a uuid and the attribute the value belongs to, over the inherited id.
 * Derived value types such as EavString_DTO override the class code, and that code decides which
 * of them a reply is read as.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of EavValue.
    /// </summary>
    public class EavValue_DTO : EntityWithId_DTO, IHasUUID
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "6f92548fdcefa2ef95d74354fc1a1f8f";
        [JsonPropertyName("uuid")]
        public string Uuid { get; set; }
        [JsonPropertyName("attribute")]
        public EavAttribute_DTO Attribute { get; set; }
    }
}
