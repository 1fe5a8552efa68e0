/*
 * Downloads device task templates, device task set templates and SR task rules for a set of
 * contract ids, then writes them to the local database in one data-model import. FetchData stores
 * each HTTP result in a field and ProcessData reads those fields, so FetchData must finish first
 * on the same instance. Before the import, a cleanup step registered with the builder bulk-deletes
 * precondition rows tied to the incoming set templates' task-template links, matched by SyncId and
 * done in chunks. Dispose releases any HTTP results still held.
 */
using System.Diagnostics;
using JetBrains.Annotations;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Import;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Actions.Network;

[PublicAPI]
public sealed class UpdateContractSpecificDataNetworkAction : AbstractTwoStepNetworkAction
{
    /// <summary>
    /// The set is kept by reference, must not be null, and is read on each FetchData call.
    /// </summary>
    public UpdateContractSpecificDataNetworkAction(ISet<long> contractIds)
    {
        ArgumentNullException.ThrowIfNull(contractIds);

        this.contractIds = contractIds;
    }

    public override async Task FetchData(ImmsClient client, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(client);

        ct.ThrowIfCancellationRequested();

        // One stopwatch is restarted between the three downloads, so each log line reports only
        // that step's time; the downloads run one after another.
        var stepWatch = Stopwatch.StartNew();
        Logger.LogInformation("Loading device task templates ...");
        deviceTaskTemplatesResult = await client.DeviceTaskTemplate.AllEntities(this.contractIds, ct);
        Logger.LogInformation("Device task templates loaded. Elapsed: {Elapsed}", stepWatch.Elapsed);

        stepWatch.Restart();
        Logger.LogInformation("Loading device task set templates ...");
        deviceTaskSetTemplatesResult = await client.DeviceTaskSetTemplate.AllEntities(this.contractIds, ct);
        Logger.LogInformation("Device task set templates loaded. Elapsed: {Elapsed}", stepWatch.Elapsed);

        stepWatch.Restart();
        Logger.LogInformation("Loading sr task rules ...");
        srTaskRuleResult = await client.SRTaskRule.Entities(this.contractIds, null, true, ct);
        Logger.LogInformation("SR task rules loaded. Elapsed: {Elapsed}", stepWatch.Elapsed);
    }

    public override async Task ProcessData(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        var deviceTaskTemplates = deviceTaskTemplatesResult?.Content?.Data;
        var deviceTaskSetTemplates = deviceTaskSetTemplatesResult?.Content?.Data;
        var srTaskRules = srTaskRuleResult?.Content?.Data;

        // A missing result or missing Content leaves that list null; the method stops only when
        // all three are null, so any single non-null list is still imported.
        if (deviceTaskTemplates == null && deviceTaskSetTemplates == null && srTaskRules == null)
        {
            Logger.LogInformation("No contract-specific data to process");
            return;
        }

        ct.ThrowIfCancellationRequested();

        Logger.LogInformation("Building data import ...");

        var stepWatch = Stopwatch.StartNew();
        var builder = DataImport.NewDataModelImport(dc);

        // The cleanup is registered only when set templates arrived, because the link ids it
        // deletes come only from them.
        if (deviceTaskSetTemplates != null)
        {
            builder = builder.RunBeforeImport((_, taskCt) => RemoveTaskTemplatePreconditionsAsync(dc, deviceTaskSetTemplates, taskCt));
        }

        if (deviceTaskTemplates != null)
        {
            builder = builder.AddRange(deviceTaskTemplates, ct);
        }

        if (deviceTaskSetTemplates != null)
        {
            builder = builder.AddRange(deviceTaskSetTemplates, ct);
        }

        if (srTaskRules != null)
        {
            builder = builder.AddRange(srTaskRules, ct);
        }

        var import = builder.Build(ct);

        // Clearing the fields drops the downloaded payloads; the cleanup lambda holds its own
        // reference to the set-template list, so it still sees the data.
        deviceTaskTemplatesResult = null;
        deviceTaskSetTemplatesResult = null;
        srTaskRuleResult = null;

        Logger.LogInformation("Import created. Elapsed: {Elapsed}", stepWatch.Elapsed);

        ct.ThrowIfCancellationRequested();

        await import.RunImport(dc);
    }

    private readonly ISet<long> contractIds;
    private HttpResult<MobileListResult<DeviceTaskTemplate_DTO>>? deviceTaskTemplatesResult;
    private HttpResult<MobileListResult<DeviceTaskSetTemplate_DTO>>? deviceTaskSetTemplatesResult;
    private HttpResult<MobileListResult<SRTaskRule_DTO>>? srTaskRuleResult;

    /// <summary>
    /// HTTP results are released only on explicit disposal, and a field that is already null is
    /// skipped.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing == false)
        {
            return;
        }

        deviceTaskTemplatesResult?.Dispose();
        deviceTaskSetTemplatesResult?.Dispose();
        srTaskRuleResult?.Dispose();
    }

    private static async Task RemoveTaskTemplatePreconditionsAsync(
        DataContext dc,
        IEnumerable<DeviceTaskSetTemplate_DTO> deviceTaskSetTemplateDtos,
        CancellationToken ct
    )
    {
        // Walks set template, then entity-state link, then task-template link, treating null
        // templates, null collections and null links as empty, and collects the link ids into a
        // set. Example: two templates with two entity states of three links each give up to twelve
        // ids, fewer if ids repeat.
        var linkIds = deviceTaskSetTemplateDtos
            .SelectMany(template => template?.EntityStates ?? Enumerable.Empty<TaskSetEntityStateLink_DTO>())
            .SelectMany(stateLink => stateLink?.TaskTemplates ?? Enumerable.Empty<TaskSetEntityStateTaskTemplateLink_DTO>())
            .Where(link => link != null)
            .GetIdsSet();

        // With no links there is nothing to delete, so no database round trip is made.
        if (linkIds.Count == 0)
        {
            return;
        }

        //  A parent cascade wouldn't delete a superseded link's precondition rows, and a
        //  precondition naming a superseded link would block soft-deleting it, failing the import
        foreach (var linkIdChunk in SqliteParameterChunker.Chunk(linkIds))
        {
            ct.ThrowIfCancellationRequested();

            // Each chunk becomes one set-based delete of preconditions whose link has a SyncId in
            // the chunk; links without a SyncId are never matched.
            await dc
                .Set<TaskToTaskTemplatePrecondition>()
                .Where(it => it.Link.SyncId.HasValue && linkIdChunk.Contains(it.Link.SyncId!.Value))
                .ExecuteDeleteWithBackoffAsync(ct);
        }
    }
}
