using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Reply of POST Device/refresh: the devices asked for with their contracts, updates, tasks and
    /// the cases that touch them, each list imported as it is.
    /// </summary>
    public class DeviceGetBundle_MDTO
    {
        [JsonPropertyName("devices")]
        public IList<Device_MDTO> Devices { get; set; }
        [JsonPropertyName("deviceContracts")]
        public IList<DeviceContract_DTO> DeviceContracts { get; set; }
        [JsonPropertyName("deviceUpdates")]
        public IList<DeviceUpdate_DTO> DeviceUpdates { get; set; }
        [JsonPropertyName("deviceTasks")]
        public IList<DeviceTask_DTO> DeviceTasks { get; set; }
        [JsonPropertyName("pmTasks")]
        public IList<PMTask_DTO> PmTasks { get; set; }
        [JsonPropertyName("srs")]
        public IList<SR_MDTO> Srs { get; set; }
        [JsonPropertyName("srUpdates")]
        public IList<SRUpdate_MDTO> SrUpdates { get; set; }
        [JsonPropertyName("srFormTasks")]
        public IList<SRFormTask_DTO> SrFormTasks { get; set; }
    }
}
