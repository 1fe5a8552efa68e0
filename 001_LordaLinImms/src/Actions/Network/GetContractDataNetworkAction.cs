/*
 * Synchronizes one contract's data into the local DataContext, category by category: system
 * elements (devices), cases, PM/device tasks, form tasks, work tickets and assets. For each
 * category, the current read permissions are compared with the configuration saved by the previous
 * run. The result picks an incremental download from updatedAfter, a full download with a null
 * cutoff, or deletion of local rows when a permission was revoked. Execute reads the previous
 * configuration from the session before any step and writes the current one back only after every
 * step has finished. The device and asset delete filters receive the ids of contracts the user
 * cannot read or that are no longer loaded.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Diagnostics;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Utilities.DataLoader;
using LordaLin.Imms.ViewModels;
using DeviceTask = LordaLin.Imms.Data.Entities.DeviceTask;

namespace LordaLin.Imms.Actions.Network;

/// <summary>
/// Keeps the whole configuration as well as the copied flags, because Execute stores it in the
/// session as the baseline for the next run's comparisons.
/// </summary>
public class GetContractDataNetworkAction : AbstractNetworkAction, INetworkAction
{
    /// <summary>
    /// Also supplies HasUserSession, which is used to read the previous configuration, list the
    /// loaded contracts and save this run's configuration.
    /// </summary>
    private GetContractDataConfiguration configuration;

    private readonly Microsoft.Extensions.Logging.ILogger logger;

    private const string TypeName = nameof(GetContractDataNetworkAction);
    /// <summary>
    /// A zero sync id is rejected in the constructor, so every query and sub-action here works with
    /// a non-zero id.
    /// </summary>
    private readonly long contractSyncId;
    private readonly string contractName;
    /// <summary>
    /// Cutoff for incremental downloads; each category replaces it with null whenever its
    /// permissions changed since the last run.
    /// </summary>
    private readonly long? updatedAfter;
    /// <summary>
    /// Each permission flag is copied once at construction, so changing the configuration object
    /// later does not change what this instance downloads or deletes.
    /// </summary>
    private readonly bool canReadSystemElements;
    private readonly bool canReadAllCases;
    private readonly bool canReadCases;
    private readonly bool canReadOwnCases;
    private readonly bool canReadPmTasks;
    private readonly bool canReadDeviceTasks;
    private readonly bool canReadWorkTickets;
    private readonly bool canReadAssets;
    private readonly IProgress<ProgressUpdate>? progress;

    public GetContractDataNetworkAction(GetContractDataConfiguration configuration)
    {
        this.configuration = configuration;
        logger = Logging.GetLogger<GetContractDataNetworkAction>();
        // Throws InvalidOperationException with the property name as its message when
        // ContractSyncId is 0.
        contractSyncId = configuration.ContractSyncId != 0 ? configuration.ContractSyncId : throw new InvalidOperationException(nameof(configuration.ContractSyncId));
        // A null, empty or whitespace name falls back to AppResources.Unknown; the name only
        // appears in progress messages.
        contractName = !string.IsNullOrWhiteSpace(configuration.ContractName) ? configuration.ContractName : AppResources.Unknown;
        updatedAfter = configuration.UpdatedAfter;
        canReadSystemElements = configuration.CanReadSystemElements;
        canReadAllCases = configuration.CanReadAllCases;
        canReadCases = configuration.CanReadCases;
        canReadOwnCases = configuration.CanReadOwnCases;
        canReadPmTasks = configuration.CanReadPmTasks;
        canReadDeviceTasks = configuration.CanReadDeviceTasks;
        canReadWorkTickets = configuration.CanReadWorkTickets;
        canReadAssets = configuration.CanReadAssets;
        progress = configuration.Progress;
    }

    /// <summary>
    /// If no local user matches the session's user id, nothing is downloaded or deleted and the
    /// configuration is not saved, so the next run compares against the same older baseline.
    /// </summary>
    public async Task Execute(DataContext dc, ImmsClient client, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(client);

        // Capture previous (if any) configuration for incremental download
        var previousConfiguration = configuration.HasUserSession!.GetContractDataConfiguration(contractSyncId);

        var stopwatch = Stopwatch.StartNew();

        logger.LogInformation("Executing {TypeName} ...", TypeName);

        // Matches the session user id against User.SyncId, skipping users without a sync id;
        // GetUserPermissions shapes the query so CanReadContract can be called on the result.
        var loggedInUser =
            await dc.Set<User>()
                .GetUserPermissions()
                .Where(it => it.SyncId.HasValue && it.SyncId.Value == configuration.HasUserSession!.UserSession.UserId)
                .FirstOrDefaultAsync(ct);

        if (loggedInUser is not null)
        {
            // Loads every local contract into memory so the two id filters below can be computed
            // without further queries.
            var contracts = await dc.Set<Contract>().ToHashSetAsync(ct);

            // Only contracts the authenticated user can read should be downloaded
            var contractIdsUserHasNoAccessTo =
                contracts
                .Where(contract => !loggedInUser.CanReadContract(contract.Id))
                .Select(static contract => contract.Id)
                .ToHashSet();

            // Fetch remaining contract sync ids that are currently loaded but are being unloaded
            var remainingLoadedContractIds = await ResolveRemainingLoadedContractIdsAsync(dc, ct);

            // Extend contract sync ids user has no access to or are being unloaded
            contractIdsUserHasNoAccessTo.UnionWith(
                contracts
                    .Where(contract => !remainingLoadedContractIds.Contains(contract.Id))
                    .Select(static contract => contract.Id));

            // The steps run in this order on purpose: work tickets download an initial set only
            // when cases are not readable, and they then check for work tickets already stored
            // locally.
            await DoDownloadSystemElementsAsync(dc, client, previousConfiguration, contractIdsUserHasNoAccessTo, ct);

            await DoDownloadCasesAsync(dc, client, previousConfiguration, ct);

            await DoDownloadTasksAsync(dc, client, previousConfiguration, ct);

            await DoDownloadWorkTicketsAsync(dc, client, previousConfiguration, ct);

            // The id set passed here also contains this contract's own Id, because
            // ResolveRemainingLoadedContractIdsAsync excludes it from the loaded set.
            await DoDownloadAssetsAsync(dc, client, previousConfiguration, contractIdsUserHasNoAccessTo, ct);

            // Saved only when every step completed; if a step throws, the previous configuration
            // stays as the baseline and the next run re-evaluates from it.
            configuration.HasUserSession!.SetContractDataConfiguration(contractSyncId, configuration);

            logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, stopwatch.Elapsed);
        }
    }

    /// <summary>
    /// Example of the cutoff rule: previous {SystemElements: true, Assets: false} and now
    /// canReadAssets true gives a null cutoff, so all devices are fetched again; previous
    /// {SystemElements: true, Assets: true} keeps updatedAfter.
    /// </summary>
    private async Task DoDownloadSystemElementsAsync
    (
    DataContext dc,
    ImmsClient client,
    GetContractDataConfiguration? previousConfiguration,
    HashSet<long> noAccessOrNotLoadedContractIds,
    CancellationToken ct
    )
    {
        // Without permission no download happens; local devices are deleted only when the previous
        // run had the permission, so a first run without it leaves the database untouched.
        if(canReadSystemElements is false)
        {
            // Revocation: canReadSystemElements was true on the previous download but is now false.
            if(previousConfiguration is { CanReadSystemElements: true })
            {
                await DoDeleteContractDevicesAsync(dc, noAccessOrNotLoadedContractIds, ct);
            }
            return;
        }

        // Use previous updatedAfter if permission already existed, otherwise download the full dataset
        var systemElementsUpdatedAfter = previousConfiguration is not { CanReadSystemElements: true } || (!previousConfiguration.CanReadAssets && canReadAssets)
            ? null
            : updatedAfter;

        progress?.Report($"{AppResources.LoadingContract} {contractName} {AppResources.Devices}{AppResources.Ellipsis}");

        // Requests devices for this single contract, using the cutoff computed above and the
        // Contract loader type.
        var action =
            new GetDevicesByContractNetworkAction
            (
                configuration.HasUserSession!,
                [contractSyncId],
                updatedAfter: systemElementsUpdatedAfter,
                DataLoaderType.Contract
            );

        // Called on the same instance before Execute, with the local context, so the action is
        // prepared from what is already stored before it downloads.
        await action.PresetAlreadyOnDeviceDeviceSyncIds(dc, ct);
        await action.Execute(dc, client, ct);

        progress?.Report($"{AppResources.LoadingContract} {contractName} {AppResources.DeviceTransitions}{AppResources.Ellipsis}");

        // Transitions and attachments are fetched by two separate calls with opposite flags, both
        // using the same cutoff as the device list.
        await new GetDeviceUpdatesNetworkAction(contractSyncId, null, systemElementsUpdatedAfter, transitionsOnly: true, attachmentsOnly: false).Execute(dc, client, ct);

        progress?.Report($"{AppResources.LoadingContract} {contractName} {AppResources.DeviceAttachments}{AppResources.Ellipsis}");

        await new GetDeviceUpdatesNetworkAction(contractSyncId, null, systemElementsUpdatedAfter, transitionsOnly: false, attachmentsOnly: true).Execute(dc, client, ct);
    }

    /// <summary>
    /// Forces a full download when cases are newly granted, when work tickets are newly granted, or
    /// when either the all-cases or own-cases flag differs from the previous run. Example: previous
    /// CanReadOwnCases true, now false, so the cutoff is null.
    /// </summary>
    private async Task DoDownloadCasesAsync(DataContext dc, ImmsClient client, GetContractDataConfiguration? previousConfiguration, CancellationToken ct)
    {
        if(canReadCases is false)
        {
            if(previousConfiguration is { CanReadCases: true })
            {
                // Logs the current foreign-key enforcement state right before the bulk delete of
                // cases.
                logger.LogInformation("{TypeName} foreign_keys are {Enabled}", TypeName, await dc.AreForeignKeysEnabledAsync(ct));

                await DoDeleteContractCasesAsync(dc, ct);
            }
            return;
        }

        // Use previous updatedAfter if configuration is same, otherwise download complete data set
        var casesUpdatedAfter = previousConfiguration is not { CanReadCases: true } || (!previousConfiguration.CanReadWorkTickets && canReadWorkTickets) || previousConfiguration.CanReadAllCases != canReadAllCases || previousConfiguration.CanReadOwnCases != canReadOwnCases
            ? null
            : updatedAfter;

        // Get cases
        progress?.Report($"{AppResources.LoadingContract} {contractName} {AppResources.Cases}{AppResources.Ellipsis}");

        // Unlike devices and assets, which always pass DataLoaderType.Contract, cases use the
        // loader type from the configuration.
        await new GetSrsByContractNetworkAction
        (
            contractSyncId,
            categoryIds: null,
            updatedAfter: casesUpdatedAfter,
            dataLoaderType: configuration.DataLoaderType
        )
        .Execute(dc, client, ct);

        // Get case updates
        progress?.Report($"{AppResources.LoadingContract} {contractName} {AppResources.CaseUpdates}{AppResources.Ellipsis}");

        // Case updates reuse the cases cutoff, so a full case download also fetches all updates.
        await new GetSrUpdatesByContractNetworkAction(contractSyncId, null, casesUpdatedAfter).Execute(dc, client, ct);
    }

    private async Task DoDownloadTasksAsync(DataContext dc, ImmsClient client, GetContractDataConfiguration? previousConfiguration, CancellationToken ct)
    {
        // PM/device tasks run first, then form tasks; only the first of the two deletes local rows
        // when permission is lost.
        await DownloadPmAndDeviceTasksAsync(dc, client, previousConfiguration, ct);
        await DownloadFormTasksAsync(dc, client, previousConfiguration, ct);
    }

    /// <summary>
    /// Deletes only when both task permissions are now false and either was true before;
    /// DoDeleteContractTasksAsync then runs both of its branches. Otherwise a full download happens
    /// when there is no previous configuration or when any of the PmTasks, DeviceTasks, Cases or
    /// AllCases flags changed. Example: only CanReadAllCases flipped, so the cutoff is null.
    /// </summary>
    private async Task DownloadPmAndDeviceTasksAsync(DataContext dc, ImmsClient client, GetContractDataConfiguration? previousConfiguration, CancellationToken ct)
    {
        if(canReadPmTasks is false && canReadDeviceTasks is false)
        {
            if(previousConfiguration is { CanReadPmTasks: true } or { CanReadDeviceTasks: true })
            {
                await DoDeleteContractTasksAsync(dc, ct);
            }
            return;
        }

        // Use previous updatedAfter if configuration is same, otherwise download complete data set
        var tasksUpdatedAfter = configuration is not ({ CanReadPmTasks: true } or { CanReadDeviceTasks: true }) || previousConfiguration is null || previousConfiguration.CanReadPmTasks != canReadPmTasks || previousConfiguration.CanReadDeviceTasks != canReadDeviceTasks || (previousConfiguration.CanReadCases != canReadCases || previousConfiguration.CanReadAllCases != canReadAllCases)
            ? null
            : updatedAfter;

        // Get pm & device tasks
        progress?.Report($"{AppResources.LoadingContract} {contractName} {AppResources.Tasks}{AppResources.Ellipsis}");

        await new GetTasksByContractNetworkAction
        (
            contractSyncId,
            updatedAfter: tasksUpdatedAfter
        )
        .Execute(dc, client, ct);
    }

    /// <summary>
    /// Returns without touching local data when neither case flag is set. Otherwise it uses the
    /// full dataset unless a previous configuration exists with identical Cases and AllCases flags.
    /// </summary>
    private async Task DownloadFormTasksAsync(DataContext dc, ImmsClient client, GetContractDataConfiguration? previousConfiguration, CancellationToken ct)
    {
        if(canReadCases is false && canReadAllCases is false)
        {
            return;
        }

        // Use previous updatedAfter if configuration is same, otherwise download complete data set
        var tasksUpdatedAfter = configuration is not ({ CanReadCases: true } or { CanReadAllCases: true }) || previousConfiguration is null || previousConfiguration.CanReadCases != canReadCases || previousConfiguration.CanReadAllCases != canReadAllCases
            ? null
            : updatedAfter;

        // Get form tasks
        progress?.Report($"{AppResources.LoadingContract} {contractName} {AppResources.FormTasks}{AppResources.Ellipsis}");

        await new GetFormTasksByContractNetworkAction
        (
            contractSyncId,
            updatedAfter: tasksUpdatedAfter
        )
        .Execute(dc, client, ct);
    }

    private async Task DoDownloadWorkTicketsAsync(DataContext dc, ImmsClient client, GetContractDataConfiguration? previousConfiguration, CancellationToken ct)
    {
        if(canReadWorkTickets is false)
        {
            if(previousConfiguration is { CanReadWorkTickets: true })
            {
                await DoDeleteContractWorkTicketsAsync(dc, ct);
            }
            return;
        }

        // Download initial set of work tickets if the user didn't download any cases prior to this point in time
        if(canReadCases is false)
        {
            // This path uses a null cutoff, so the complete work-ticket set for the contract is
            // fetched whenever cases are not readable.
            progress?.Report($"{AppResources.LoadingContract} {contractName} {AppResources.WorkTickets}{AppResources.Ellipsis}");

            await new GetWorkTicketsByContractNetworkAction(contractSyncId, updatedAfter: null).Execute(dc, client, ct);
        }

        // Updates are requested only when the contract has work-ticket state-machine links and at
        // least one work ticket is stored locally. The second condition can be met by the initial
        // download just above.
        if(await DoGetHasWorkTicketsForSynchronizingContractAsync(dc, ct))
        {
            // Use previous updatedAfter if configuration is same, otherwise download complete data set
            var tasksUpdatedAfter = previousConfiguration is not { CanReadWorkTickets: true }
                ? null
                : updatedAfter;

            // Finally, get WT updates
            progress?.Report($"{AppResources.LoadingContract} {contractName} {AppResources.WorkTicketUpdates}{AppResources.Ellipsis}");

            // The cutoff is null unless work tickets were readable on the previous run.
            await new GetWtUpdatesByContractNetworkAction(contractSyncId, categoryIds: null, updatedAfter: tasksUpdatedAfter).Execute(dc, client, ct);
        }
    }

    private async Task DoDownloadAssetsAsync
    (
        DataContext dc,
        ImmsClient client,
        GetContractDataConfiguration? previousConfiguration,
        HashSet<long> noAccessOrNotLoadedContractIds,
        CancellationToken ct
    )
    {
        // Revocation works like devices: assets are deleted only when the previous run could read
        // them. There is no deletion on a first run without permission.
        if(canReadAssets is false)
        {
            // Revocation: canReadAssets was true on the previous download but is now false,
            // so locally-stored asset data is removed.
            //
            // We only delete assets whose every AssetContract link points either to
            // this contract or to a contract the user no longer has access to — this prevents
            // accidentally deleting assets that legitimately belong to another accessible contract.
            if(previousConfiguration is { CanReadAssets: true })
            {
                await DoDeleteContractAssetsAsync(dc, noAccessOrNotLoadedContractIds, ct);
            }
            return;
        }

        // Use previous updatedAfter if permission already existed, otherwise download the full dataset
        var assetsUpdatedAfter = previousConfiguration is not { CanReadAssets: true }
            ? null
            : updatedAfter;

        progress?.Report($"{AppResources.LoadingContract} {contractName} {AppResources.Assets}{AppResources.Ellipsis}");

        // Only this contract's sync id is requested; the cutoff is null unless assets were
        // readable before.
        await new GetAssetsByContractNetworkAction(new HashSet<long> { contractSyncId }, updatedAfter: assetsUpdatedAfter, DataLoaderType.Contract).Execute(dc, client, ct);
    }

    /// <summary>
    /// Both checks join against contracts with this sync id, and each is a separate AnyAsync query.
    /// The result is true only when both find a row, so a contract with workflows but no local
    /// tickets returns false.
    /// </summary>
    private async Task<bool> DoGetHasWorkTicketsForSynchronizingContractAsync(DataContext dc, CancellationToken ct)
    {
        var contracts =
            dc.Set<Contract>()
                .Where(c => c.SyncId == this.contractSyncId);

        var hasWorkTicketWorkFlowsConfigured =
            await dc.Set<WTStateMachineLink>()
                .Join(contracts, wtStateMachineLink => wtStateMachineLink.ContractId, contract => contract.Id, (wtStateMachineLink, _) => wtStateMachineLink)
                .AnyAsync(ct);

        var existingWorkTickets =
            await dc.Set<WT>()
                .Join(contracts, wt => wt.ContractId, contract => contract.Id, (wt, _) => wt)
                .AnyAsync(ct);

        return hasWorkTicketWorkFlowsConfigured && existingWorkTickets;
    }

    /// <summary>
    /// All over an empty collection is true, so devices with no contract links are deleted too.
    /// Example: a device linked to this contract and to contract B is deleted when B's Id is in the
    /// set and kept otherwise.
    /// </summary>
    private async Task DoDeleteContractDevicesAsync(DataContext dc, HashSet<long> noAccessOrNotLoadedContractIds, CancellationToken ct)
    {
        // Only delete devices whose linked contracts are all gone (either the target contract or one
        // the user can no longer access). This preserves devices that legitimately belong to other
        // accessible contracts.
        var numOfDeletedDevices =
            await dc.Set<Device>()
                .Where
                (
                    device => device.Contracts.All(c => c.SyncId == this.contractSyncId || noAccessOrNotLoadedContractIds.Contains(c.ContractId))
                )
                .ExecuteDeleteWithBackoffAsync(ct);

        // A zero count skips logging only; the delete has already run.
        if(numOfDeletedDevices == 0)
        {
            return;
        }

        logger.LogInformation("{Type}: {ContractSyncId}, {Count} device(s) deleted", TypeName, this.contractSyncId, numOfDeletedDevices);
    }

    /// <summary>
    /// Removes every case whose contract has this sync id, with no check against other contracts,
    /// because a case belongs to a single contract.
    /// </summary>
    private async Task DoDeleteContractCasesAsync(DataContext dc, CancellationToken ct)
    {
        var contracts =
            dc.Set<Contract>()
                .Where(c => c.SyncId == this.contractSyncId);

        var numOfDeletedCases =
            await dc.Set<SR>()
                .Join(contracts, sr => sr.ContractId, contract => contract.Id, (sr, _) => sr)
                .ExecuteDeleteWithBackoffAsync(ct);

        if(numOfDeletedCases == 0)
        {
            return;
        }

        logger.LogInformation("{Type}: {ContractSyncId}, {Count} case(s) deleted", TypeName, this.contractSyncId, numOfDeletedCases);
    }

    /// <summary>
    /// Each kind of task is deleted only when its own permission is false. PM tasks are found
    /// through their case's contract. Device tasks are found through devices whose links all point
    /// to this sync id, without the no-access set used for device deletion. Devices with no links
    /// also match, because All is then true.
    /// </summary>
    private async Task DoDeleteContractTasksAsync(DataContext dc, CancellationToken ct)
    {
        // Delete pm & device tasks associated with the Sync Id
        if(canReadPmTasks is false)
        {
            var contracts =
                dc.Set<Contract>()
                    .Where(c => c.SyncId == this.contractSyncId);

            // The two joins chain PM task to case to contract, so only PM tasks whose case belongs
            // to this contract are removed.
            var numOfDeletedPmTasks =
                await dc.Set<PMTask>()
                    .Join(dc.Set<SR>(), pmTask => pmTask.SrId, sr => sr.Id, (pmTask, sr) => new { PMTask = pmTask, ContractId = sr.ContractId })
                    .Join(contracts, record => record.ContractId, contract => contract.Id, (record, _) => record.PMTask)
                    .ExecuteDeleteWithBackoffAsync(ct);

            if(numOfDeletedPmTasks > 0)
            {
                logger.LogInformation("{Type}: Contract Sync Id: {ContractSyncId}, {Count} pm task(s) deleted", TypeName, this.contractSyncId, numOfDeletedPmTasks);
            }
        }

        if(canReadDeviceTasks is false)
        {
            var numOfDeletedDeviceTasks =
                await dc.Set<DeviceTask>()
                    .Join
                    (
                        dc.Set<Device>().Where(device => device.Contracts.All(c => c.SyncId == this.contractSyncId)), deviceTask => deviceTask.DeviceId, device => device.Id, (deviceTask, _) => deviceTask
                    )
                    .ExecuteDeleteWithBackoffAsync(ct);

            if(numOfDeletedDeviceTasks > 0)
            {
                logger.LogInformation("{Type}: Contract Sync Id: {ContractSyncId}, {Count} device task(s) deleted", TypeName, this.contractSyncId, numOfDeletedDeviceTasks);
            }
        }
    }

    /// <summary>
    /// Removes every work ticket of contracts with this sync id.
    /// </summary>
    private async Task DoDeleteContractWorkTicketsAsync(DataContext dc, CancellationToken ct)
    {
        var contracts =
            dc.Set<Contract>()
                .Where(c => c.SyncId == this.contractSyncId);

        // Delete work tickets associated with the Sync Id
        var numOfDeletedWorkTickets =
            await dc.Set<WT>()
                .Join(contracts, wt => wt.ContractId, contract => contract.Id, (wt, _) => wt)
                .ExecuteDeleteWithBackoffAsync(ct);

        if(numOfDeletedWorkTickets == 0)
        {
            return;
        }

        logger.LogInformation("{Type}: {ContractSyncId}, {Count} work ticket(s) deleted", TypeName, this.contractSyncId, numOfDeletedWorkTickets);
    }

    /// <summary>
    /// Same rule as device deletion, except the sync id is read through each link's Contract
    /// navigation. Assets with no contract links are deleted too, because All is then true.
    /// </summary>
    private async Task DoDeleteContractAssetsAsync(DataContext dc, HashSet<long> noAccessOrNotLoadedContractIds, CancellationToken ct)
    {
        // Only delete assets whose linked contracts are all either the target contract or a contract
        // the user can no longer access. Assets legitimately linked to another accessible contract
        // must be preserved — deleting them would break the user's remaining access to those records.
        var numOfDeletedAssets =
            await dc.Set<Asset>()
                .Where
                (
                    asset => asset.Contracts.All(c => c.Contract.SyncId == this.contractSyncId || noAccessOrNotLoadedContractIds.Contains(c.ContractId))
                )
                .ExecuteDeleteWithBackoffAsync(ct);

        if(numOfDeletedAssets == 0)
        {
            return;
        }

        logger.LogInformation("{Type}: {ContractSyncId}, {Count} asset(s) deleted", TypeName, this.contractSyncId, numOfDeletedAssets);
    }

    private ICollection<ContractStoreModel> ResolveContractStoreModels()
    {
        // Returns the models for the contracts currently loaded in the session; only their sync
        // ids are used by the caller.
        return configuration.HasUserSession.GetDataLoaderTypeLoadModels();
    }

    /// <summary>
    /// Returns local Ids, not sync ids, of loaded contracts other than this one. Example: loaded
    /// sync ids {10, 20} with this contract being 10 gives only the Id of contract 20, so Execute
    /// adds contract 10's Id and every unloaded contract's Id to the set passed to the deletes.
    /// </summary>
    private async Task<HashSet<long>> ResolveRemainingLoadedContractIdsAsync(DataContext dc, CancellationToken ct)
    {
        var currentlyLoadedContractSyncIds = ResolveContractStoreModels().Select(static model => model.ContractSyncId).ToHashSet();

        return
            await dc.Set<Contract>()
                .Where
                (
                    contract => contract.SyncId.HasValue && currentlyLoadedContractSyncIds.Contains(contract.SyncId.Value) && contractSyncId != contract.SyncId.Value
                )
                .Select(contract => contract.Id)
                .ToHashSetAsync(ct);
    }
}
