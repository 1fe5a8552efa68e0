/*
 * Removes local service-record cases whose sync ids are returned by SR.EntityIds, optionally
 * limited by UpdatedAfter. FetchData stores the ids. ProcessData looks up which of them exist
 * locally, logs each match and records their case numbers through LocalDeletedCaseMarker. It then
 * batch-deletes SR rows by the full id list, with the marker write and the delete sharing one
 * transaction.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions.Network;

public class GetDeletedCasesNetworkAction : AbstractTwoStepNetworkAction
{
    public GetDeletedCasesNetworkAction()
    {
    }

    private const string TypeName = nameof(GetDeletedCasesNetworkAction);

    public long? UpdatedAfter { get; init; }

    private IList<long> caseIds = [];

    public override async Task FetchData(ImmsClient client, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(client);
        ct.ThrowIfCancellationRequested();

        var caseIdsResult = await client.SR.EntityIds(UpdatedAfter, ct);
        caseIds = caseIdsResult?.Content?.Data == null
            ? []
            : [.. caseIdsResult.Content.Data];
    }

    public override async Task ProcessData(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ct.ThrowIfCancellationRequested();

        if (!caseIds.Any()) return;

        // The foreign-key state is only logged, not changed.
        var foreignKeysEnabled = await dc.AreForeignKeysEnabledAsync(ct);
        Logger.LogInformation("{TypeName} foreign_keys are {Enabled}", TypeName, foreignKeysEnabled);

        var caseMatches = new List<(long CaseLocalId, long? CaseSyncId, string CaseNumber)>();

        // Duplicates are dropped and lookups run in chunks of SqliteInChunkSize ids to bound each
        // IN list; with a size of 500, 1,200 ids take three queries of 500, 500 and 200.
        foreach (var caseIdBatch in caseIds.Distinct().Chunk(AppConstants.SqliteInChunkSize))
        {
            ct.ThrowIfCancellationRequested();

            var caseIdSet = caseIdBatch.ToHashSet();
            var matchingCases = await dc.Set<SR>()
                .Where(it => it.SyncId.HasValue && caseIdSet.Contains(it.SyncId.Value))
                .Select(it => new
                {
                    it.Id,
                    it.SyncId,
                    it.Number,
                })
                .AsNoTracking()
                .ToListAsync(ct);

            caseMatches.AddRange(matchingCases.Select(it => (it.Id, it.SyncId, it.Number)));
        }

        foreach (var caseMatch in caseMatches)
        {
            Logger.LogInformation(
                "Deleting local case from deleted cases sync. Source={Source}, CaseLocalId={CaseLocalId}, CaseSyncId={CaseSyncId}, CaseNumber={CaseNumber}"
                , "DeletedCasesSync"
                , caseMatch.CaseLocalId
                , caseMatch.CaseSyncId
                , caseMatch.CaseNumber);
        }

        await using var transaction = await dc.BeginTransactionAsync(ct);

        // Only cases found locally are tracked, by number with a null second value; the delete
        // below still uses every fetched id, unmatched ones included.
        await LocalDeletedCaseMarker.TrackAsync(
            dc,
            "DeletedCasesSync",
            caseMatches.Select(it => (it.CaseNumber, (long?)null)),
            ct);

        Logger.LogInformation("{TypeName} deleting {CaseIdsCount} cases"
            , TypeName, caseIds.Count);

        await dc.BatchDeleteObjectsBySyncIdsAsync<SR>(caseIds, ct: ct);
        // If TrackAsync or the delete throws, this commit is never reached and the transaction is
        // disposed uncommitted.
        await transaction.CommitAsync(ct);
    }
}
