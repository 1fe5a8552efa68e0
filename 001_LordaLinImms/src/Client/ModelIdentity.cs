/*
 * Abstract identity pairing a typed model with an id, a parent id and arrays of entity and
 * container ids. Each member is virtual, so subclasses can replace its JSON mapping or behavior.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public abstract class ModelIdentity<T> : IEntityIdentity where T : IModelId
    {
        [JsonPropertyName("entitiesId")]
        public virtual object[] EntitiesId { get; set; }
        /// <summary>
        /// Declared as object, so System.Text.Json writes the runtime value as is but, by default,
        /// reads it back as a JsonElement rather than a number or string.
        /// </summary>
        [JsonPropertyName("id")]
        public virtual object Id { get; set; }
        [JsonPropertyName("model")]
        public virtual T Model { get; set; }
        [JsonPropertyName("parentId")]
        public virtual object ParentId { get; set; }
        [JsonPropertyName("containersId")]
        public virtual object[] ContainersId { get; set; }
        protected ModelIdentity() : base() { }
    }
}
