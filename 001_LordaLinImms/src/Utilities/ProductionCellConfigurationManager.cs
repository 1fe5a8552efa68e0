/*
 * Decides which production cell data the current user loads. Download reads the user fresh from
 * the local data after sync. If the user exists, sees at least one contract and may read
 * production cells for those contracts, it runs two network actions in order: static production
 * cell data first, then the user's own production cells. Process builds one load configuration per
 * visible production cell from its linked task template types and device types. It then pairs that
 * one list with each requested contract sync id. A contract is flagged for delete-and-reload when
 * the session holds an earlier configuration for it that does not equal the new one.
 */
using global::LordaLin.Imms.Actions.Network;
using global::LordaLin.Imms.Data;
using global::LordaLin.Imms.Data.Entities;
using global::LordaLin.Imms.Data.Extensions;
using global::LordaLin.Imms.Data.Extensions.Permissions;
using global::LordaLin.Imms.Data.Queries;
using global::LordaLin.Imms.Diagnostics;
using global::LordaLin.Imms.Models;
using global::LordaLin.Imms.ViewModels;
using global::System;
using global::System.Collections.Generic;
using global::System.Diagnostics;
using global::System.Linq;
using global::System.Threading;
using global::System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Utilities;

public sealed class ProductionCellConfigurationManager : IProductionCellConfigurationManager
{
    private readonly ILogger logger = Logging.GetLogger<ProductionCellConfigurationManager>();
    private readonly INetworkActionExecutor networkActionExecutor;
    private readonly IDataActionExecutor dataActionExecutor;
    private readonly IHasUserSession hasUserSession;
    private readonly IMemoryMonitor memoryMonitor;

    public ProductionCellConfigurationManager(INetworkActionExecutor networkActionExecutor, IDataActionExecutor dataActionExecutor,
        IHasUserSession hasUserSession, IMemoryMonitor memoryMonitor)
    {
        this.networkActionExecutor = networkActionExecutor ?? throw new ArgumentNullException(nameof(networkActionExecutor));
        this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
        this.memoryMonitor = memoryMonitor ?? throw new ArgumentNullException(nameof(memoryMonitor));
    }

    /// <summary>
    /// Downloads the required static production cell templates and user production cells for all production cells
    /// if they are not already available in the local storage.
    /// </summary>
    public async Task Download(IProgress<ProgressUpdate> progress, CancellationToken ct = default)
    {
        // The elapsed time is logged even when no download was needed. If a network action throws,
        // the completion line is never logged.
        var totalWatch = Stopwatch.StartNew();
        logger.LogInformation("Executing {TypeName} ...", nameof(Download));
        await DoDownloadProductionCellDataIfNeeded(progress, ct);
        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", nameof(Download), totalWatch.Elapsed);
    }


    /// <summary>
    /// Processes production cell configurations for contracts.
    /// </summary>
    public async Task<List<ProductionCellContractLoadConfiguration>> Process(ISet<long> contractSyncIdsToLoad, CancellationToken ct = default)
    {
        // With no session user or no visible cells the result is empty, so no contract gets a
        // configuration and no reload check runs.
        var user = await dataActionExecutor.GetUserAsync(hasUserSession, ct);
        if (user is null)
        {
            return [];
        }

        // The user's local Id, not the session's sync id, is passed on, and it is used only in the
        // log message.
        var visibleProductionCellConfigurations = await dataActionExecutor
            .Run(async (dc, ct) => await DoGenerateProductionCellConfigurationsAsync(dc, user.Id, ct), ct);

        if (visibleProductionCellConfigurations.Count == 0)
        {
            return [];
        }

        var result = new List<ProductionCellContractLoadConfiguration>();
        // Ascending order makes the result order deterministic. Every entry shares the same
        // configuration list instance.
        foreach (var contractSyncId in contractSyncIdsToLoad.OrderBy(contractSyncId => contractSyncId))
        {
            var productionCellContractLoadConfiguration = new ProductionCellContractLoadConfiguration
            {
                ContractSyncId = contractSyncId,
                LoadConfigurations = visibleProductionCellConfigurations
            };

            // The flag is set after construction because the comparison needs the finished
            // configuration object.
            productionCellContractLoadConfiguration.ShouldDeleteAndReloadContractData = ShouldDeleteAndReloadContractData(contractSyncId,
                productionCellContractLoadConfiguration);
            result.Add(productionCellContractLoadConfiguration);
        }

        return result;
    }

    /// <summary>
    /// Returns false on a contract's first load, when the session has no earlier configuration for
    /// it. It returns true only when an earlier one exists and Equals reports a difference.
    /// </summary>
    private bool ShouldDeleteAndReloadContractData(long contractSyncId, ProductionCellContractLoadConfiguration newContractLoadConfiguration)
    {
        var prevLoadConfigurations = hasUserSession.GetPreviousProductionCellLoadConfigurations(contractSyncId);
        return prevLoadConfigurations is not null && !newContractLoadConfiguration.Equals(prevLoadConfigurations);
    }

    /// <summary>
    /// The permission check and the downloads are split, so the data action only reads and the
    /// network actions run outside it.
    /// </summary>
    private async Task DoDownloadProductionCellDataIfNeeded(IProgress<ProgressUpdate> progress, CancellationToken ct)
    {
        var shouldLoadProductionCells = await dataActionExecutor
            .Run(async (dc, ct) =>
            {
                var userAfterSynchronization = await DoLoadCurrentUserAsync(dc, ct);
                if (userAfterSynchronization is null)
                {
                    return false;
                }

                var visibleContractIds = await dc.GetVisibleContractIdsAsync(ct);
                // A null or empty contract list short-circuits to false, so CanReadProductionCells
                // is only asked about a non-empty set.
                return visibleContractIds is { Count: > 0 } && userAfterSynchronization.CanReadProductionCells(visibleContractIds);
            }, ct);

        if (!shouldLoadProductionCells)
        {
            return;
        }

        // - Always sync production cell data as well to ensure latest state is available
        await new GetProductionCellStaticDataNetworkAction()
            .WithPreAction(() => progress?.Report(AppResources.LoadingProductionCells))
            .Run(networkActionExecutor, dataActionExecutor, memoryMonitor, ct);

        // This runs only after the static data action has completed. Both actions report the same
        // progress text just before they start, and a null progress is tolerated.
        await new GetUserProductionCellsNetworkAction
        {
            UserId = hasUserSession.UserSession.UserId,
        }
            .WithPreAction(() => progress?.Report(AppResources.LoadingProductionCells))
            .Run(networkActionExecutor, dataActionExecutor, memoryMonitor, ct);
    }

    /// <summary>
    /// Matches the user by SyncId against the session's user id, reads without change tracking
    /// through GetUserPermissions, and yields null when no row matches.
    /// </summary>
    private Task<User> DoLoadCurrentUserAsync(DataContext dc, CancellationToken ct)
    {
        return dc.Set<User>()
            .GetUserPermissions()
            .AsNoTracking()
            .FirstOrDefaultAsync(it => it.SyncId == hasUserSession.UserSession.UserId, ct);
    }

    /// <summary>
    /// Makes one configuration per visible production cell from the task template types and
    /// device types linked to it.
    /// </summary>
    private async Task<List<ProductionCellLoadConfiguration>> DoGenerateProductionCellConfigurationsAsync(DataContext dc, long userId, CancellationToken ct)
    {
        // No visible cells means an empty list, which makes Process return early.
        var productionCells = await dc.GetVisibleProductionCellsAsync(ct);
        if (productionCells.Count == 0)
        {
            return [];
        }

        // The local ids of the visible cells filter both link queries below.
        var relevantProductionCellIds = productionCells.Select(productionCell => productionCell.Id).ToHashSet();

        // Resolve relevant data for production cells.
        var taskTemplateTypesInCells = (await dc.Set<ProductionCellTaskTemplateType>()
            .AsNoTracking()
            .Where(link => link.ProductionCellId.HasValue && relevantProductionCellIds.Contains(link.ProductionCellId.Value) &&
                           link.TaskTemplateType.SyncId.HasValue)
            .Select(link => new { ProductionCellId = link.ProductionCellId!.Value, TypeSyncId = link.TaskTemplateType.SyncId!.Value })
            .ToListAsync(ct))
            .GroupBy(carrier => carrier.ProductionCellId)
            .ToDictionary(group => group.Key, group => group.Select(carrier => carrier.TypeSyncId).ToHashSet());

        // Links with no cell or no type SyncId are excluded in the query. Grouping then happens in
        // memory, keyed by the cell's local id, and duplicate type ids collapse inside each set.
        var deviceTypesInCells = (await dc.Set<ProductionCellDeviceType>()
            .AsNoTracking()
            .Where(link => link.ProductionCellId.HasValue && relevantProductionCellIds.Contains(link.ProductionCellId.Value) &&
                           link.DeviceType.SyncId.HasValue)
            .Select(link => new { ProductionCellId = link.ProductionCellId!.Value, TypeSyncId = link.DeviceType.SyncId!.Value })
            .ToListAsync(ct))
            .GroupBy(carrier => carrier.ProductionCellId)
            .ToDictionary(group => group.Key, group => group.Select(carrier => carrier.TypeSyncId).ToHashSet());

        logger.LogInformation("{TypeName} configured {Count} production cell(s) for user {UserId}",
            nameof(ProductionCellConfigurationManager), productionCells.Count, userId);

        // Pre-sized because exactly one configuration is added per visible cell.
        var productionCellLoadConfigurations = new List<ProductionCellLoadConfiguration>(productionCells.Count);
        foreach (var productionCell in productionCells)
        {
            // A cell with no task or device type links gets empty sets instead of being skipped.
            productionCellLoadConfigurations.Add(new ProductionCellLoadConfiguration
            {
                SyncId = productionCell.SyncId!.Value,
                TaskTemplateTypeIds = taskTemplateTypesInCells.TryGetValue(productionCell.Id, out var taskTemplateTypes) ? taskTemplateTypes : new HashSet<long>(),
                SystemElementTypeIds = deviceTypesInCells.TryGetValue(productionCell.Id, out var deviceTypes) ? deviceTypes : new HashSet<long>(),
            });
        }

        return productionCellLoadConfigurations;
    }
}
