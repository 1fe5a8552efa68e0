using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;


namespace LordaLin.Imms.Utilities;

public abstract class BaseOptionalTasksWorkFormPdfRevisionResolver(HashSet<long> contractIds)
{
    protected readonly HashSet<long> ContractIds = contractIds ?? throw new ArgumentNullException(nameof(contractIds));

    private ILogger? logger;
    /// <summary>
    /// The logger is created on first use and named after the concrete subclass.
    /// </summary>
    protected ILogger Logger => LazyInitializer.EnsureInitialized(ref logger, () => Diagnostics.Logging.GetLogger(GetType()));

    /// <summary>
    /// Resolves the current PDF revision ids of the work forms behind a task set's optional tasks: optional,
    /// non-repeating links whose template has no existing task record, and repeating links whose template has
    /// no incomplete task record. Links whose template has no form with a current revision are skipped.
    /// </summary>
    protected static async Task<HashSet<long>> GetOptionalTasksAsync(
        DbContext dc, IReadOnlyCollection<FormTaskRecord> formTasks, HashSet<long>? taskSetTemplateIds, CancellationToken ct)
    {

        // With no task-set templates there is nothing to match, so return early without querying.
        if (taskSetTemplateIds == null || taskSetTemplateIds.Count == 0)
            return [];

        // A null task list is treated as no tasks, so every optional link counts as not yet
        // created.
        var existingTemplateIds = (formTasks ?? [])
            .Select(t => t.TaskTemplateId)
            .ToHashSet();
        // A repeating template drops out while any one of its records is still incomplete.
        var incompleteTemplateIds = (formTasks ?? [])
            .Where(t => !t.Status.IsCompleted())
            .Select(t => t.TaskTemplateId)
            .ToHashSet();

        // Links without a task template or without a task-set template are excluded by the query.
        var links = await dc.Set<TaskSetEntityStateTaskTemplateLink>()
            .Where(templateLink => templateLink.TaskTemplateId.HasValue &&
                templateLink.TaskSetEntityState!.TaskSetTemplateId.HasValue &&
                taskSetTemplateIds.Contains(templateLink.TaskSetEntityState!.TaskSetTemplateId!.Value))
            .Select(templateLink => new { TaskTemplateId = templateLink.TaskTemplateId!.Value, templateLink.Optional, templateLink.Repeating })
            .AsNoTracking()
            .ToListAsync(ct);
        var taskTemplateIds = links.Select(link => link.TaskTemplateId).ToHashSet();

        // Templates whose form has no current revision, or whose current revision row is missing,
        // produce no entry here and are skipped below.
        var templateMap = await dc.Set<FormTaskTemplate>()
            .Where(formTaskTemplate => formTaskTemplate.FormId.HasValue && taskTemplateIds.Contains(formTaskTemplate.Id))
            .Join(
                dc.Set<WorkForm>().Where(form => form.CurrentId.HasValue),
                formTaskTemplate => formTaskTemplate.FormId!.Value,
                form => form.Id,
                (formTaskTemplate, form) => new { TaskTemplateId = formTaskTemplate.Id, PdfRevisionId = form.CurrentId!.Value })
            .Join(
                dc.Set<WorkFormPDFRevision>(),
                record => record.PdfRevisionId,
                revision => revision.Id,
                (record, revision) => new { record.TaskTemplateId, PdfRevisionId = revision.Id })
            .ToDictionaryAsync(record => record.TaskTemplateId, record => record.PdfRevisionId, ct);

        // Repeating links qualify whether or not they are marked optional, and a repeating
        // template with no task record at all also counts. Several links that resolve to the same
        // revision collapse to one id.
        var optionalTaskTemplateIds = new HashSet<long>(links
            .Where(link =>
                ((link.Optional && !link.Repeating && !existingTemplateIds.Contains(link.TaskTemplateId)) ||
                 (link.Repeating && !incompleteTemplateIds.Contains(link.TaskTemplateId))) &&
                templateMap.ContainsKey(link.TaskTemplateId))
            .Select(link => templateMap[link.TaskTemplateId]));
        // The set is handed to the caller, so the spare capacity from building it is released.
        optionalTaskTemplateIds.TrimExcess();

        return optionalTaskTemplateIds;
    }

    /// <summary>
    /// The template and status of every SR form task on an SR of the contracts.
    /// </summary>
    protected Task<List<FormTaskRecord>> DoGetSrFormTasksAsync(DbContext dc, CancellationToken ct)
        => dc.Set<SRFormTask>().AsNoTracking()
            .Join(
                dc.Set<SR>().Where(sr => sr.ContractId.HasValue && ContractIds.Contains(sr.ContractId.Value)),
                srFormTask => srFormTask.SrId,
                sr => (long?)sr.Id,
                (srFormTask, sr) => new FormTaskRecord(srFormTask.TaskTemplateId, srFormTask.Status))
            .ToListAsync(ct);

    /// <summary>
    /// The template and status of every WT form task on a work ticket of the contracts.
    /// </summary>
    protected Task<List<FormTaskRecord>> DoGetWtFormTasksAsync(DbContext dc, CancellationToken ct)
        => dc.Set<WTFormTask>().AsNoTracking()
            .Join(
                dc.Set<WT>().Where(wt => wt.ContractId.HasValue && ContractIds.Contains(wt.ContractId.Value)),
                wtFormTask => wtFormTask.WtId,
                wt => (long?)wt.Id,
                (wtFormTask, wt) => new FormTaskRecord(wtFormTask.TaskTemplateId, wtFormTask.Status))
            .ToListAsync(ct);

    /// <summary>Pairs a task record's TaskTemplateId with its Status for optional-tasks filtering.</summary>
    protected sealed record FormTaskRecord(long? TaskTemplateId, TaskStatus? Status);
}
