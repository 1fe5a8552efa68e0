/*
 * Extends ArrayListResult with an API version string, a string-keyed map of dependencies, a set of
 * long ids and a metadata list, each read from and written to the JSON names in its attribute.
 */
using System.Collections.Generic;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class MobileListResult<T> : ArrayListResult<T> where T : IModelId
    {
        [JsonPropertyName("apiVersion")]
        public string ApiVersion { get; set; }
        /// <summary>
        /// Dependency values are typed over IModelId rather than T, so one map can hold entries for
        /// models of other types than the listed items.
        /// </summary>
        [JsonPropertyName("dependencies")]
        public IDictionary<string, MobileListResultDependency<IModelId>> Dependencies { get; set; }
        [JsonPropertyName("ids")]
        public ISet<long> Ids { get; set; }
        [JsonPropertyName("metadata")]
        public IList<MobileListResultMetadata> Metadata { get; set; }
        public MobileListResult() : base() { }
    }
}
