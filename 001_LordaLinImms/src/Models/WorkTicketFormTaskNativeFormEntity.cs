/*
 * Loads and caches the native (non-PDF) form behind one work ticket form task, chosen by the task
 * id passed to the constructor. Each method first loads the task into the inherited Task property.
 * It then derives its result from that task: the revision with its structure and sections, that
 * revision's attributes, the saved field values, or the entity for the last completed task. Loaded
 * values stay on the instance for later calls.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

namespace LordaLin.Imms.Models;

public sealed class WorkTicketFormTaskNativeFormEntity(IDataActionExecutor dataActionExecutor,
        IHasUserSession hasUserSession,
        IFileManager fileManager,
        long taskId)
    : WorkTicketFormTaskBaseFormEntity(dataActionExecutor,
            hasUserSession,
            fileManager,
            taskId),
        INativeFormEntity {
    #region IBaseFormEntity Members

    /// <inheritdoc/>
    public override async Task<WorkFormRevision?> GetFormRevisionAsync(DbContext dc,
        CancellationToken ct = default) {
        ArgumentNullException.ThrowIfNull(dc);

        // A revision loaded by an earlier call is returned without querying again.
        if (FormRevision is not null) return FormRevision;

        var wtfTask = Task ??= await GetWorkTicketFormTaskAsync(dc, ct);
        var baseRevision = wtfTask?.FormRevision;
        if (baseRevision is null) return null;

        // The lookup searches only the native revision set for the task's revision id, so a
        // revision of another kind gives null. That null is stored and leaves FormRevision empty,
        // so the next call queries again. Results are untracked, but shared related entities
        // resolve to single instances.
        var revision = await dc.Set<WorkFormNativeRevision>().GetFormStructure()
           .Include(it => it.Sections)
           .AsNoTrackingWithIdentityResolution()
           .FirstOrDefaultAsync(it => it.Id == baseRevision.Id, ct);
        return FormRevision = revision;
    }

    /// <inheritdoc/>
    public override async Task<IBaseFormEntity?> GetPreviousEntityAsync(DbContext dc,
        CancellationToken ct = default) {
        ArgumentNullException.ThrowIfNull(dc);

        var lastCompletedTask = await GetLastCompletedTaskAsync(dc, ct);

        // Builds a new native entity for the last completed task with this instance's services, or
        // returns null when none exists.
        return lastCompletedTask is not null
            ? new WorkTicketFormTaskNativeFormEntity(DataActionExecutor,
                    HasUserSession,
                    FileManager,
                    lastCompletedTask.Id)
            : null;
    }

    #endregion IBaseFormEntity Members

    #region INativeFormEntity Members

    // INativeFormEntity

    /// <inheritdoc/>
    public async Task<EntityDetailsModel> GetEntityDetailsAsync(DbContext dc,
        CancellationToken ct = default) {
        ArgumentNullException.ThrowIfNull(dc);

        Task ??= await GetWorkTicketFormTaskAsync(dc, ct);

        return new EntityDetailsModel(Task.Id,
            Task.Name,
            CustomFieldEntityType.WorkFormData,
            Task.FormData?.SyncId,
            Task.Wt?.Contract?.Calendar?.TimeZoneId);
    }

    /// <inheritdoc/>
    public async Task<ICollection<WorkFormAttribute>> GetTypeAttributesAsync(DbContext dc,
        CancellationToken ct = default) {
        if (dc is null) throw new ArgumentNullException(nameof(dc));

        // With no revision there is nothing to match sections against, so an empty list is
        // returned.
        var revision = FormRevision ??= await GetFormRevisionAsync(dc, ct);
        if (revision is null) return [];

        // Keeps only rows that have an attribute set and whose section belongs to this task's
        // revision.
        return await dc.Set<WorkFormAttribute>().GetFormAttributes()
           .Where(it => it.Attribute != null && it.Section!.Revision!.Id == revision.Id)
           .AsNoTrackingWithIdentityResolution()
           .ToListAsync(ct);
    }

    /// <inheritdoc/>
    public async Task<ICollection<IEavValue>> GetFormFieldValuesAsync(DbContext dc,
        CancellationToken ct = default) {
        if (dc is null) throw new ArgumentNullException(nameof(dc));

        INativeFormEntity formEntity = this;

        // Passes the loaded task's form data to the interface overload, or null when no task is
        // found.
        return await formEntity.GetFormFieldValuesAsync(dc, (Task ??= await GetWorkTicketFormTaskAsync(dc, ct))?.FormData, ct);
    }

    /// <inheritdoc/>
    public bool ShouldShowAdditionalData() => false;

    /// <inheritdoc/>
    public async Task<bool> ShouldShowDateAsync(DbContext dc,
        CancellationToken ct = default) {
        if (dc is null) throw new ArgumentNullException(nameof(dc));

        // The date is shown under the same rule as the result.
        return await ShouldShowResultAsync(dc, ct);
    }

    #endregion INativeFormEntity Members
}
