using System.Diagnostics;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Utilities.DataLoader;
using LordaLin.Imms.ViewModels;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions.Network;

/// <summary>
/// Contract action model for the GetContractByCategoryDataNetworkAction API flow.
/// </summary>
public sealed class GetContractByCategoryDataNetworkActionConfiguration
{
    /// <summary>
    /// Gets or sets ContractSyncId.
    /// </summary>
    /// <remarks>Used only as loader configuration or progress context.</remarks>
    public long ContractSyncId { get; set; }
    /// <summary>
    /// Gets or sets ContractName.
    /// </summary>
    /// <remarks>Used only as loader configuration or progress context.</remarks>
    public string? ContractName { get; set; }
    /// <summary>
    /// Gets or sets CategoryIds.
    /// </summary>
    /// <remarks>Used only as loader configuration or progress context.</remarks>
    public ISet<long>? CategoryIds { get; set; }
    /// <summary>
    /// Gets or sets Progress.
    /// </summary>
    /// <remarks>Used only as loader configuration or progress context.</remarks>
    public IProgress<ProgressUpdate>? Progress { get; set; }
}

/// <summary>
/// Executes get contract by category data network workflow steps.
/// </summary>
/// <remarks>
/// Loads the contract's cases and case updates for the configured categories, and work ticket updates
/// when the contract has work ticket workflows and work tickets stored locally.
/// </remarks>
public class GetContractByCategoryDataNetworkAction(
    GetContractByCategoryDataNetworkActionConfiguration configuration,
    DataLoaderType dataLoaderType) : AbstractNetworkAction, INetworkAction
{
    private const string TypeName = nameof(GetContractByCategoryDataNetworkAction);
    private readonly DataLoaderType loaderType = dataLoaderType;
    private readonly ILogger logger = Logging.GetLogger<GetContractByCategoryDataNetworkAction>();
    /// <summary>
    /// Zero is rejected when the action is built, because every nested action and local query is
    /// keyed by this sync ID.
    /// </summary>
    private readonly long contractSyncId = configuration.ContractSyncId != 0
        ? configuration.ContractSyncId
        : throw new InvalidOperationException(nameof(configuration.ContractSyncId));
    /// <summary>
    /// A blank name only affects the progress text, so it falls back to the localized unknown label
    /// and does not throw.
    /// </summary>
    private readonly string contractName = !string.IsNullOrWhiteSpace(configuration.ContractName) ? configuration.ContractName : AppResources.Unknown;
    /// <summary>
    /// A null or empty set throws at construction, so no nested action is ever asked to load an
    /// empty category scope.
    /// </summary>
    private readonly ISet<long> categoryIds = configuration.CategoryIds is { Count: > 0 } ? configuration.CategoryIds : throw new InvalidOperationException(nameof(configuration.CategoryIds));
    private readonly IProgress<ProgressUpdate>? progress = configuration.Progress;
    /// <summary>
    /// Loads the contract's category-scoped cases, case updates and work ticket updates. Runs asynchronously.
    /// </summary>
    /// <param name="dc">Imms database context.</param>
    /// <param name="client">Authenticated API client used by network actions.</param>
    /// <param name="ct">Cancellation token. Pass it to every network and database boundary.</param>
    /// <returns>A task that completes after the action has finished its asynchronous work.</returns>
    public async Task Execute(DataContext dc, ImmsClient client, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(client);

        var totalWatch = Stopwatch.StartNew();
        logger.LogInformation("Executing {TypeName} ...", TypeName);
        progress?.Report($"{AppResources.LoadingContract} {contractName} {AppResources.Cases}{AppResources.Ellipsis}");
        // Cases are loaded before case updates so that the updates have their cases stored
        // locally.
        await new GetSrsByContractNetworkAction(contractSyncId, categoryIds, updatedAfter: null, dataLoaderType: loaderType).Execute(dc, client, ct);
        progress?.Report($"{AppResources.LoadingContract} {contractName} {AppResources.Case} {AppResources.Updates}{AppResources.Ellipsis}");
        await new GetSrUpdatesByContractNetworkAction(contractSyncId, categoryIds, updatedAfter: null).Execute(dc, client, ct);
        // Work ticket updates are requested only when this contract already has work ticket
        // workflows and work tickets stored locally; otherwise that network call is skipped.
        if (await DoGetHasWorkTicketsForSynchronizingContractAsync(dc, ct))
        {
            progress?.Report($"{AppResources.LoadingContract} {contractName} {AppResources.WorkTicket} {AppResources.Updates}{AppResources.Ellipsis}");
            await new GetWtUpdatesByContractNetworkAction(contractSyncId, categoryIds, updatedAfter: null).Execute(dc, client, ct);
        }

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, totalWatch.Elapsed);
    }
    /// <summary>
    /// Both checks read only local data and are scoped to the contract, not to the categories, even
    /// though the variable name mentions category filtering.
    /// </summary>
    private async Task<bool> DoGetHasWorkTicketsForSynchronizingContractAsync(DataContext dc, CancellationToken ct)
    {
        var hasWorkTicketWorkFlowsConfigured = await dc.Set<WTStateMachineLink>().AnyAsync(it => contractSyncId == it.Contract.SyncId, ct);
        var hasWorkTicketsFilterByCategory = await dc.Set<WT>().AnyAsync(it => contractSyncId == it.Contract.SyncId, ct);
        // Both must be true; a contract with workflows but no local tickets, or tickets but no
        // workflows, returns false.
        return hasWorkTicketWorkFlowsConfigured && hasWorkTicketsFilterByCategory;
    }
}
