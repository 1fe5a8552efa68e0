using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Body of POST Device/devices: the devices to fetch by id.
    /// </summary>
    public class DevicePostIdsGetData
    {
        [JsonPropertyName("deviceIds")]
        public ICollection<long> DeviceIds { get; set; }
        [JsonPropertyName("skipDependencies")]
        public bool SkipDependencies { get; set; }
    }
}
