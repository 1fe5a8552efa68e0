using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Body of POST Device/AccViewer: devices by id or by contract.
    /// </summary>
    public class DeviceForAccViewerGetList
    {
        [JsonPropertyName("deviceIds")]
        public ICollection<long> DeviceIds { get; set; }
        [JsonPropertyName("contractIds")]
        public ICollection<long> ContractIds { get; set; }
    }
}
