/*
 * Records cases known to be deleted locally as DeletedSR rows, stamping each with a Uuid whose
 * prefix encodes which source detected the deletion. The single-case TrackAsync wraps its
 * arguments into a one-element batch. The batch overload drops blank case numbers, builds the
 * rows, and saves them in one SaveChangesAsync call. GetSourceFromUuid reverses GetUuidPrefix, so
 * the three prefix constants and the three Sources values must stay paired.
 */
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Utilities;

public static class LocalDeletedCaseMarker
{
    private const string DeletedCasesSyncUuidPrefix = "DS-";
    private const string CaseRefresh404UuidPrefix = "CR-";
    private const string CaseDetailsRefresh404UuidPrefix = "CD-";

    public static Task TrackAsync(DataContext dc, string source, string caseNumber, long? contractId = null, CancellationToken ct = default)
        => TrackAsync(dc, source, [(caseNumber, contractId)], ct);

    public static async Task TrackAsync(DataContext dc, string source, IEnumerable<(string caseNumber, long? contractId)> cases,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentException.ThrowIfNullOrWhiteSpace(source);
        ArgumentNullException.ThrowIfNull(cases);

        // The Select is lazy. If every case number is blank, no row is built, CreateUuid never
        // runs, and an unknown source does not throw. Otherwise an unknown source throws
        // ArgumentOutOfRangeException here, before anything is added.
        var deletedCases = cases
            .Where(it => !string.IsNullOrWhiteSpace(it.caseNumber))
            .Select(it => new DeletedSR
            {
                ContractId = it.contractId,
                Number = it.caseNumber,
                Deleted = DateTime.Now,
                Uuid = CreateUuid(source)
            })
            .ToArray();

        // When nothing remains after filtering, the method skips the database round trip.
        if (deletedCases.Length == 0) return;

        await dc.AddRangeAsync(deletedCases, ct);
        await dc.SaveChangesAsync(ct);
    }

    public static string? GetSourceFromUuid(string? uuid)
    {
        if (string.IsNullOrWhiteSpace(uuid)) return null;

        // Matching is ordinal and prefix-only. For example, "CR-" followed by 32 hex digits maps
        // to CaseRefresh404, and an unknown or missing prefix yields null.
        return uuid.StartsWith(DeletedCasesSyncUuidPrefix, StringComparison.Ordinal) ? Sources.DeletedCasesSync
            : uuid.StartsWith(CaseRefresh404UuidPrefix, StringComparison.Ordinal) ? Sources.CaseRefresh404
            : uuid.StartsWith(CaseDetailsRefresh404UuidPrefix, StringComparison.Ordinal) ? Sources.CaseDetailsRefresh404
            : null;
    }

    /// <summary>
    /// The "N" format gives 32 hex digits without hyphens, so every Uuid is 35 characters: a
    /// 3-character prefix plus the 32 digits.
    /// </summary>
    private static string CreateUuid(string source) => $"{GetUuidPrefix(source)}{Guid.NewGuid():N}";

    private static string GetUuidPrefix(string source) => source switch
    {
        Sources.DeletedCasesSync => DeletedCasesSyncUuidPrefix,
        Sources.CaseRefresh404 => CaseRefresh404UuidPrefix,
        Sources.CaseDetailsRefresh404 => CaseDetailsRefresh404UuidPrefix,
        _ => throw new ArgumentOutOfRangeException(nameof(source), source, "Unknown local deleted case marker source.")
    };

    /// <summary>
    /// Each constant equals its own name through nameof, so Sources.CaseRefresh404 is the string
    /// "CaseRefresh404". Callers must pass exactly these values.
    /// </summary>
    public static class Sources
    {
        public const string DeletedCasesSync = nameof(DeletedCasesSync);
        public const string CaseRefresh404 = nameof(CaseRefresh404);
        public const string CaseDetailsRefresh404 = nameof(CaseDetailsRefresh404);
    }
}
