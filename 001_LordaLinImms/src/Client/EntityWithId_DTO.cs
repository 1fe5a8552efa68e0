using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Base of the transfer objects that carry a server id. The class code names the concrete
    /// type on the wire; each derived DTO overrides it with its own fixed code.
    /// </summary>
    public class EntityWithId_DTO : IModelId
    {
        [JsonPropertyName("id")]
        public long Id { get; set; }
        /// <summary>
        /// True when only the identity fields are filled in, as for a reference to an entity sent
        /// in full elsewhere.
        /// </summary>
        [JsonPropertyName("referenceOnly")]
        public bool ReferenceOnly { get; set; }
        [JsonPropertyName("classCode")]
        public virtual string ClassCode { get; set; }
    }
}
