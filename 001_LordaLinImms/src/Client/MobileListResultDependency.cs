using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// The entities of one kind that the items of a mobile list reply refer to.
    /// </summary>
    public class MobileListResultDependency<T> : ArrayListResult<T> where T : IModelId
    {
        [JsonPropertyName("ids")]
        public ISet<long> Ids { get; set; }
    }
}
