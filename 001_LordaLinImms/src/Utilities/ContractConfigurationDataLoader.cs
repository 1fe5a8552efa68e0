/*
 * Downloads contract configuration for a non-empty set of contract sync ids and then adds those
 * ids to the session's loading set. LoadDataAsync returns early when the network is unavailable.
 * Otherwise it runs DoLoadDataAsync and turns every exception into a Result with a user-facing
 * message. DoLoadDataAsync first tests authentication and reports a progress text. It then runs
 * the static case-creation data action and the contract-specific data action, and the device data
 * action if IncludeContractDeviceInformation is set. The session's loading set is updated only
 * after all of these have completed.
 */
#nullable enable
using System.Diagnostics;
using System.Net;
using LordaLin.Imms.Actions.Network;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.ViewModels;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Utilities;

public sealed class ContractConfigurationDataLoader(
    INetworkActionExecutor networkActionExecutor,
    INetworkStatusMonitor networkStatusMonitor,
    IDataActionExecutor dataActionExecutor,
    IHasUserSession hasUserSession,
    IProgress<ProgressUpdate>? progress,
    ISet<long> contractSyncIds
)
{
    public bool IncludeContractDeviceInformation { get; init; }

    private readonly Microsoft.Extensions.Logging.ILogger logger = Logging.GetLogger<ContractConfigurationDataLoader>();

    private readonly INetworkActionExecutor networkActionExecutor = networkActionExecutor
        ?? throw new ArgumentNullException(nameof(networkActionExecutor));

    private readonly INetworkStatusMonitor networkStatusMonitor = networkStatusMonitor
        ?? throw new ArgumentNullException(nameof(networkStatusMonitor));

    private readonly IDataActionExecutor dataActionExecutor = dataActionExecutor
        ?? throw new ArgumentNullException(nameof(dataActionExecutor));

    private readonly IHasUserSession hasUserSession = hasUserSession
        ?? throw new ArgumentNullException(nameof(hasUserSession));

    private readonly IProgress<ProgressUpdate>? progress = progress;

    /// <summary>
    /// A null set throws ArgumentNullException and an empty set throws InvalidOperationException,
    /// so every later step can assume at least one id. The field refers to the caller's set object
    /// itself.
    /// </summary>
    private readonly ISet<long> contractSyncIds = (contractSyncIds ?? throw new ArgumentNullException(nameof(contractSyncIds))) is { Count: > 0 }
        ? contractSyncIds
        : throw new InvalidOperationException("contractSyncIds is empty");

    public async Task<Result> LoadDataAsync(CancellationToken ct)
    {
        var totalWatch = Stopwatch.StartNew();

        logger.LogInformation("Executing {TypeName} LoadDataAsync...", GetType().Name);

        // This return comes before the try block, so in the offline case the completion log in the
        // finally block is not written.
        if (networkStatusMonitor.NetworkStatus != NetworkStatus.Available)
        {
            return new Result(false, AppResources.OfflineCheckConnection);
        }

        try
        {
            await DoLoadDataAsync(ct);

            return new Result(true);
        }
        catch (HttpStatusCodeException ex) when (ex.StatusCode == HttpStatusCode.Unauthorized)
        {
            return new Result(false, AppResources.ContractConfigurationCouldNotBeDownloadedAuthenticate);
        }
        catch (OperationCanceledException)
        {
            return new Result(false);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Contract configuration download failed");

            CrashHelper.TrackError(ex);

            return new Result(false, AppResources.ContractConfigurationDownloadFailedContactAdministrator);
        }
        finally
        {
            logger.LogInformation("{TypeName} LoadDataAsync completed. Elapsed: {Elapsed}", GetType().Name, totalWatch.Elapsed);
        }
    }

    private async Task DoLoadDataAsync(CancellationToken ct)
    {
        // If the authentication test throws, no progress text is reported and none of the data
        // actions run.
        await DoCheckNetworkConnectionAsync(ct);

        var userText = AppResources.SynchronizingColonMultipleContracts;

        // A name lookup is only done for a single id. For example, {42} with a stored name "North"
        // reports the single-contract prefix followed by " North". A missing or blank name keeps
        // the multiple-contracts text.
        if (contractSyncIds.Count == 1)
        {
            var contractName = await DoGetContractNameForSyncIdAsync(contractSyncIds.First(), ct);
            if (!string.IsNullOrWhiteSpace(contractName))
            {
                userText = AppResources.SynchronizingColon + " " + contractName;
            }
        }

        progress?.Report(userText);

        await networkActionExecutor.Run(new GetContractDataForCaseCreationStaticDataNetworkAction { ContractSyncIds = contractSyncIds }, ct);

        await networkActionExecutor.Run(new UpdateContractSpecificDataNetworkAction(contractSyncIds), ct);

        if (IncludeContractDeviceInformation)
        {
            await networkActionExecutor.Run(new GetDeviceStaticDataNetworkAction { ContractSyncIds = contractSyncIds }, ct);
        }

        // This is reached only when every awaited action succeeded, so a failed or cancelled load
        // never marks the ids as loading.
        UpdateLoadingContractSyncIds();
    }

    /// <summary>
    /// Message is null on success and on cancellation.
    /// </summary>
    public sealed class Result(bool success, string? message = null)
    {
        public bool Success { get; } = success;

        public string? Message { get; } = message;
    }

    /// <summary>
    /// The test runs as an Interactive network action. The static lambda keeps no reference to this
    /// instance.
    /// </summary>
    private Task DoCheckNetworkConnectionAsync(CancellationToken ct)
    {
        return networkActionExecutor.Run(
            async static (client, ct) =>
            {
                return await client.Authentication.Test(ct);
            },
            NetworkActionType.Interactive,
            ct
        );
    }

    /// <summary>
    /// The ids are merged into whatever the session already holds rather than replacing it. For
    /// example, existing {1, 2} plus {2, 3} is stored as {1, 2, 3}. A null from the session starts
    /// a new set.
    /// </summary>
    private void UpdateLoadingContractSyncIds()
    {
        var syncIds = hasUserSession.GetLoadingContractSyncIds() ?? new HashSet<long>();

        syncIds.UnionWith(contractSyncIds);

        hasUserSession.SetLoadingContractSyncIds(syncIds);
    }

    /// <summary>
    /// Returns null when no contract has this sync id, because FirstOrDefaultAsync yields the
    /// default for string.
    /// </summary>
    private Task<string?> DoGetContractNameForSyncIdAsync(long syncId, CancellationToken ct)
    {
        return dataActionExecutor.Run(
            async (dc, ct) =>
            {
                return await dc
                    .Set<Data.Entities.Contract>()
                    .Where(it => it.SyncId == syncId)
                    .Select(it => it.Name)
                    .FirstOrDefaultAsync(ct);
            },
            ct
        );
    }
}
