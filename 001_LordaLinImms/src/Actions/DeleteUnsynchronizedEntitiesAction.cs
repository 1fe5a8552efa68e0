/*
 * Removes every never-synchronized row (SyncId is null) from a fixed set of tables, all inside one
 * transaction. Execute opens the transaction, runs one raw DELETE per table name, commits, and
 * logs the start and the elapsed time.
 */
using Microsoft.EntityFrameworkCore.Storage;
using LordaLin.Imms.Data;
using LordaLin.Imms.Diagnostics;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Utilities;
using System.Collections.Immutable;

namespace LordaLin.Imms.Actions;

/// <summary>
/// Deletes records that have never been synchronized (SyncId is null) from the tables
/// that can hold locally created records.
/// </summary>
internal sealed class DeleteUnsynchronizedEntitiesAction : IDataAction
{
    private const string TypeName = nameof(DeleteUnsynchronizedEntitiesAction);

    /// <summary>
    /// Tables that may hold locally created records (SyncId is null).
    /// </summary>
    private static readonly ISet<string> LocallyCreatedEntityTables = new string[]
    {
        "Activity",

        "Asset",
        "AssetAttributeChoice",
        "AssetAttributeContract",
        "AssetAttributeDatetime",
        "AssetAttributeDouble",
        "AssetAttributeLong",
        "AssetAttributeString",

        "BillableLabor",

        "DeviceAttributeChoice",
        "DeviceAttributeContract",
        "DeviceAttributeDatetime",
        "DeviceAttributeDouble",
        "DeviceAttributeLong",
        "DeviceAttributeString",
        "DeviceIssue",

        "EntityUpdate",

        "InitialDeviceIssue",

        "LocationAttributeChoice",
        "LocationAttributeContract",
        "LocationAttributeDatetime",
        "LocationAttributeDouble",
        "LocationAttributeLong",
        "LocationAttributeString",

        "MaterialUsage",
        "MiscellaneousUsage",

        "SR",
        "SRAssignee",
        "SRAttributeChoice",
        "SRAttributeDatetime",
        "SRAttributeDouble",
        "SRAttributeLong",
        "SRAttributeString",
        "SRInitialSymptom",
        "SRSymptom",
        "SRUpdateAssignee",
        "StateUpdateRecord",

        "Task",
        "TaskSet",
        "UpdateFile",

        "WorkFormData",
        "WorkFormValueChoice",
        "WorkFormValueDatetime",
        "WorkFormValueDouble",
        "WorkFormValueLong",
        "WorkFormValueString",
        "WT",
        "WTAssignee"
    }.ToImmutableHashSet();

    private readonly ILogger logger = Logging.GetLogger<DeleteUnsynchronizedEntitiesAction>();

    public async Task Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc, nameof(dc));

        long totalStartTimestamp = System.Diagnostics.Stopwatch.GetTimestamp();
        this.logger.LogInformation("Executing {TypeName} ...", TypeName);

        // Wrap the entire function in a transaction.
        await using IDbContextTransaction tx = await dc.BeginTransactionAsync(ct);

        // An ImmutableHashSet does not enumerate in the order its names are listed, so the order
        // in which the tables are deleted is not guaranteed.
        foreach (string table in LocallyCreatedEntityTables)
        {
            // Table names are inserted into the SQL text because identifiers cannot be passed as
            // parameters. Only the constant names from the set ever reach this string.
            string query = $"DELETE FROM {table} WHERE SyncId IS NULL";
            await dc.ExecuteSqlRawAsync(query, ct);
        }

        // The commit comes only after the DELETE for every table has run. If any statement throws
        // or the token is cancelled first, the transaction is disposed without a commit, and the
        // deletes are rolled back.
        await tx.CommitAsync(ct);

        // The completion line is logged only after a successful commit, so it never appears for a
        // run that was rolled back.
        this.logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalStartTimestamp));
    }
}
