/*
 * Carries filter ids, on/off flags and optional limits for a production-cell task query as a plain
 * JSON-mapped property bag. Each property is bound to a camelCase JSON key through
 * JsonPropertyName, and the class has no logic or validation.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class ProductionCellTaskConfig
{
    /// <summary>
    /// The id sets have no initializer, so each is null when its key is absent. When the JSON array
    /// is read into a set, repeated ids collapse to one entry.
    /// </summary>
    [JsonPropertyName("contractIds")]
    public ISet<long> ContractIds { get; set; }

    [JsonPropertyName("currentDeviceIds")]
    public ISet<long> CurrentDeviceIds { get; set; }

    [JsonPropertyName("currentDeviceTaskIds")]
    public ISet<long> CurrentDeviceTaskIds { get; set; }

    [JsonPropertyName("currentWorkPackageIds")]
    public ISet<long> CurrentWorkPackageIds { get; set; }

    [JsonPropertyName("currentWorkTicketIds")]
    public ISet<long> CurrentWorkTicketIds { get; set; }

    /// <summary>
    /// Nullable, so an omitted value stays null rather than becoming 0; UpdatedAfter works the same
    /// way, while the bool flags fall back to false.
    /// </summary>
    [JsonPropertyName("numberOfDaysBackToResolveCompletedTasks")]
    public int? NumberOfDaysBackToResolveCompletedTasks { get; set; }

    [JsonPropertyName("productionCellIds")]
    public ISet<long> ProductionCellIds { get; set; }

    [JsonPropertyName("shouldResolveChildComponentsConnections")]
    public bool ShouldResolveChildComponentsConnections { get; set; }

    [JsonPropertyName("shouldResolveDeviceUpdates")]
    public bool ShouldResolveDeviceUpdates { get; set; }

    [JsonPropertyName("shouldResolveWorkPackageUpdates")]
    public bool ShouldResolveWorkPackageUpdates { get; set; }

    [JsonPropertyName("shouldResolveWorkTicketUpdates")]
    public bool ShouldResolveWorkTicketUpdates { get; set; }

    [JsonPropertyName("systemElementTypeIds")]
    public ISet<long> SystemElementTypeIds { get; set; }

    [JsonPropertyName("updatedAfter")]
    public long? UpdatedAfter { get; set; }
}
