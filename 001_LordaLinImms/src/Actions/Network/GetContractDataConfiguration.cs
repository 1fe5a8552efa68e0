using System.Text.Json.Serialization;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities.DataLoader;
using LordaLin.Imms.ViewModels;

namespace LordaLin.Imms.Actions.Network;

/// <summary>
/// Contract action model for the GetContractDataNetworkAction API flow.
/// </summary>
public sealed class GetContractDataConfiguration
{
    /// <summary>
    /// Gets or initializes ContractSyncId.
    /// </summary>
    /// <remarks>Used only as loader configuration or progress context.</remarks>
    public required long ContractSyncId { get; init; }
    /// <summary>
    /// Gets or initializes ContractName.
    /// </summary>
    /// <remarks>Used only as loader configuration or progress context.</remarks>
    public required string? ContractName { get; init; }

    /// <summary>
    /// Gets or initializes UpdatedAfter.
    /// </summary>
    /// <remarks>Used only as loader configuration or progress context.</remarks>
    [JsonIgnore]
    public long? UpdatedAfter { get; init; }

    /// <summary>
    /// Gets or initializes CanReadSystemElements.
    /// </summary>
    /// <remarks>Used only as loader configuration or progress context.</remarks>
    public bool CanReadSystemElements { get; init; }
    /// <summary>
    /// Gets or initializes CanReadCases.
    /// </summary>
    /// <remarks>Used only as loader configuration or progress context.</remarks>
    public bool CanReadCases { get; init; }
    /// <summary>
    /// Gets or initializes CanReadOwnCases.
    /// </summary>
    /// <remarks>Used only as loader configuration or progress context.</remarks>
    public bool CanReadOwnCases { get; init; }
    /// <summary>
    /// Gets or initializes CanReadAllCases.
    /// </summary>
    /// <remarks>Used only as loader configuration or progress context.</remarks>
    public bool CanReadAllCases { get; init; }
    /// <summary>
    /// Gets or initializes CanReadWorkTickets.
    /// </summary>
    /// <remarks>Used only as loader configuration or progress context.</remarks>
    public bool CanReadWorkTickets { get; init; }
    /// <summary>
    /// Gets or initializes CanReadOwnWorkTickets.
    /// </summary>
    /// <remarks>Used only as loader configuration or progress context.</remarks>
    public bool CanReadOwnWorkTickets { get; init; }
    /// <summary>
    /// Gets or initializes CanReadAllWorkTickets.
    /// </summary>
    /// <remarks>Used only as loader configuration or progress context.</remarks>
    public bool CanReadAllWorkTickets { get; init; }
    /// <summary>
    /// Gets or initializes CanReadAssets.
    /// </summary>
    /// <remarks>Used only as loader configuration or progress context.</remarks>
    public bool CanReadAssets { get; init; }
    /// <summary>
    /// Gets or initializes CanReadPmTasks.
    /// </summary>
    /// <remarks>Used only as loader configuration or progress context.</remarks>
    public bool CanReadPmTasks { get; init; }
    /// <summary>
    /// Gets or initializes CanReadDeviceTasks.
    /// </summary>
    /// <remarks>Used only as loader configuration or progress context.</remarks>
    public bool CanReadDeviceTasks { get; init; }
    /// <summary>
    /// Gets or initializes HasUserSession.
    /// </summary>
    /// <remarks>Used only as loader configuration or progress context.</remarks>
    [JsonIgnore]
    public IHasUserSession? HasUserSession { get; init; }
    /// <summary>
    /// Gets or initializes Progress.
    /// </summary>
    /// <remarks>Used only as loader configuration or progress context.</remarks>
    [JsonIgnore]
    public IProgress<ProgressUpdate>? Progress { get; init; }
    /// <summary>
    /// Gets or initializes DataLoaderType.
    /// </summary>
    /// <remarks>Used only as loader configuration or progress context.</remarks>
    [JsonIgnore]
    public DataLoaderType? DataLoaderType { get; init; }
}
