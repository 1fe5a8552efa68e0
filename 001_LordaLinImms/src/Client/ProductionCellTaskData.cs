/*
 * Pairs id sets for devices, device tasks, SRs and work tickets with lists of the matching
 * objects, each under a camelCase JSON key.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class ProductionCellTaskData
{
    /// <summary>
    /// The All* sets and the object lists are independent properties, so nothing here keeps them in
    /// step; an id in a set need not have an object in a list.
    /// </summary>
    [JsonPropertyName("allDeviceIds")]
    public ISet<long> AllDeviceIds { get; set; }

    [JsonPropertyName("allDeviceTaskIds")]
    public ISet<long> AllDeviceTaskIds { get; set; }

    [JsonPropertyName("allSRIds")]
    public ISet<long> AllSRIds { get; set; }

    [JsonPropertyName("allWorkTicketIds")]
    public ISet<long> AllWorkTicketIds { get; set; }

    [JsonPropertyName("deviceTasks")]
    public IList<DeviceTask_DTO> DeviceTasks { get; set; }

    [JsonPropertyName("devices")]
    public IList<Device_MDTO> Devices { get; set; }

    [JsonPropertyName("srs")]
    public IList<SR_MDTO> Srs { get; set; }

    [JsonPropertyName("workTickets")]
    public IList<WT_MDTO> WorkTickets { get; set; }
}
