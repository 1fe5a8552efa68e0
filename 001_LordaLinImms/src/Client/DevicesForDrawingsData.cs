using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Body of POST Drawing/DevicesForDrawingsMapList: the drawings whose devices are wanted.
    /// </summary>
    public class DevicesForDrawingsData
    {
        [JsonPropertyName("contractIds")]
        public ICollection<long> ContractIds { get; set; }
        [JsonPropertyName("drawingIds")]
        public ICollection<long> DrawingIds { get; set; }
        [JsonPropertyName("skipDependencies")]
        public bool SkipDependencies { get; set; }
    }
}
