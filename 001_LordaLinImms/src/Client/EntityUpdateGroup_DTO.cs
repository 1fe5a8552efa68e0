/*
 * Update group that carries only its kind over the inherited id. Kind is free text, not an enum,
 * so the serializer accepts any string for it.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of EntityUpdateGroup.
    /// </summary>
    public class EntityUpdateGroup_DTO : EntityWithId_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "95452a1ab424ade298688654118f6b79";
        [JsonPropertyName("kind")]
        public string Kind { get; set; }
    }
}
