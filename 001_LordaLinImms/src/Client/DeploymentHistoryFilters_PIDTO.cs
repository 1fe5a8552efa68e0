/*
 * Adds asset and device filters to the inherited paging fields, so callers can select deployments
 * by numeric id or by uuid string for either side.
 */
using System.Text.Json.Serialization;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Client;

public class DeploymentHistoryFilters_PIDTO : PublishPaging_PIDTO
{
    [JsonPropertyName("assetIds")]
    public ICollection<long> AssetIds { get; set; }

    [JsonPropertyName("assetUuids")]
    public ICollection<string> AssetUuids { get; set; }

    [JsonPropertyName("deviceIds")]
    public ICollection<long> DeviceIds { get; set; }

    [JsonPropertyName("deviceUuids")]
    public ICollection<string> DeviceUuids { get; set; }
}
