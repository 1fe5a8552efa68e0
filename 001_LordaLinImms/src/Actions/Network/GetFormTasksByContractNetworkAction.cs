/*
 * Fetches the service-request and work-ticket form tasks for one contract, keeps only those linked
 * to the given case or work-ticket ids when such ids are supplied, and imports both lists in a
 * single import. The constructor captures the contract id, the optional updated-after cutoff and
 * the two optional id sets. Execute requests the two task lists one after the other, filters each
 * list on its own, and then builds and runs the import against the data context.
 */
using LordaLin.Imms.Data;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Import;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Diagnostics;

namespace LordaLin.Imms.Actions.Network;

public sealed class GetFormTasksByContractNetworkAction : AbstractNetworkAction, INetworkAction
{
    private readonly ILogger logger;
    private readonly long contractId;
    private const string TypeName = nameof(GetFormTasksByContractNetworkAction);

    private readonly long? updatedAfter;
    private readonly HashSet<long>? caseSyncIds;
    private readonly HashSet<long>? workTicketSyncIds;

    public GetFormTasksByContractNetworkAction(long contractId, long? updatedAfter, HashSet<long>? caseSyncIds = null, HashSet<long>? workTicketSyncIds = null)
    {
        this.updatedAfter = updatedAfter;
        this.caseSyncIds = caseSyncIds;
        this.workTicketSyncIds = workTicketSyncIds;
        this.logger = Logging.GetLogger<GetFormTasksByContractNetworkAction>();
        // A zero id is rejected here, so every request in Execute carries a nonzero contract id.
        this.contractId = contractId == 0
            ? throw new ArgumentNullException(nameof(contractId))
            : contractId;
    }

    public async Task Execute(DataContext dc, ImmsClient client, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(client);
        var swTotal = Stopwatch.StartNew();
        logger.LogInformation("Executing {TypeName} ...", TypeName);

        var swStep = Stopwatch.StartNew();
        // Both requests use the same contract and cutoff, and the work-ticket request starts only
        // after the service-request result has arrived.
        var srFormTasksResult = await client.SRFormTask.Entities(
            contractIds: new HashSet<long> { this.contractId },
            showAllAvailable: null,
            updatedAfter: updatedAfter,
            serviceRequestOrigins: null,
            sortForMobile: true,
            ct: ct);
        var wtFormTasksResult = await client.WTFormTask.Entities(
            contractIds: new HashSet<long> { this.contractId },
            showAllAvailable: null,
            updatedAfter: updatedAfter,
            serviceRequestOrigins: null,
            sortForMobile: true,
            ct: ct);

        // A null or empty set means no filtering. For example, with the set {5}, a task whose Sr
        // id is 5 is kept, while a task with no Sr or another Sr id is dropped. The Where is
        // deferred LINQ, so it runs only when the sequence is enumerated.
        var filteredSRFormTasks = caseSyncIds != null && caseSyncIds.Count > 0
            ? srFormTasksResult.Content.Data.Where(dto => dto.Sr != null && caseSyncIds.Contains(dto.Sr.Id))
            : srFormTasksResult.Content.Data;

        var filteredWTFormTasks = workTicketSyncIds != null && workTicketSyncIds.Count > 0
            ? wtFormTasksResult.Content.Data.Where(dto => dto.Wt != null && workTicketSyncIds.Contains(dto.Wt.Id))
            : wtFormTasksResult.Content.Data;

        // Both filtered lists go into one builder, so they are imported by a single RunImport
        // call.
        var import = DataImport.NewDataModelImport(dc)
            .AddRange(filteredSRFormTasks, ct)
            .AddRange(filteredWTFormTasks, ct)
            .Build(ct);
        // This step time covers the fetching, filtering and building, while swTotal also includes
        // the import.
        logger.LogInformation("Import created. Elapsed: {Elapsed}", swStep.Elapsed);
        await import.RunImport(dc, ct);

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, swTotal.Elapsed);
    }
}
