/*
 * Wraps one PM task, chosen by id, as a native form entity. It loads the task, its form revision
 * and the most recent completed task on first use and caches them in shared properties, so later
 * calls skip those loads. The revision, attributes, details and field values all start from the
 * cached task.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Utilities;

using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Models;

/// <summary>
/// Wraps PMTask's FormRevision as a <see cref="INativeFormEntity"/> for use in
/// the generic native-form backing model so that custom fields and form details
/// can be rendered without a task type abstraction.
/// </summary>
public sealed class PmTaskNativeFormEntity(
    IDataActionExecutor dataActionExecutor,
    IHasUserSession hasUserSession,
    IFileManager fileManager,
    long taskId
) : PmTaskBaseFormEntity(dataActionExecutor, hasUserSession, fileManager, taskId), INativeFormEntity {

    /// <inheritdoc />
    public override async Task<WorkFormRevision?> GetFormRevisionAsync(
        DbContext dc,
        CancellationToken ct = default
    ) {
        ArgumentNullException.ThrowIfNull(dc);
        // A cached revision is returned at once, without querying the context.
        if (FormRevision is not null) return FormRevision;
        // Loads the task once and keeps it, so the other methods reuse it.
        var task = Task ??= await GetPmTaskAsync(dc, ct);
        var baseRevision = task?.FormRevision;
        if (baseRevision is null) return null;
        // The task's revision is loaded again by id with its full form structure, untracked but
        // with identity resolution. If no native revision matches, the result is null and the
        // cache stays empty, so the next call queries again.
        FormRevision = await dc.Set<WorkFormNativeRevision>()
            .GetFormStructure()
            .AsNoTrackingWithIdentityResolution()
            .FirstOrDefaultAsync(it => it.Id == baseRevision.Id, ct);
        return FormRevision;
    }

    /// <inheritdoc />
    public override async Task<IBaseFormEntity?> GetPreviousEntityAsync(
        DbContext dc,
        CancellationToken ct = default
    ) {
        ArgumentNullException.ThrowIfNull(dc);
        var lastTask = await GetLastCompletedTaskAsync(dc, ct);
        // The new entity gets the same services but starts with empty caches, so it loads its own
        // task.
        return lastTask != null
            ? new PmTaskNativeFormEntity(DataActionExecutor, HasUserSession, FileManager, lastTask.Id)
            : null;
    }

    /// <inheritdoc />
    public async Task<EntityDetailsModel?> GetEntityDetailsAsync(
        DbContext dc,
        CancellationToken ct = default
    ) {
        ArgumentNullException.ThrowIfNull(dc);
        Task ??= await GetPmTaskAsync(dc, ct);
        // Returns null when the task cannot be loaded. The time zone is null when the case,
        // contract or calendar is missing.
        if (Task == null) return null;
        return new EntityDetailsModel(
            Task.Id,
            Task.Name,
            CustomFieldEntityType.WorkFormData,
            Task.FormData?.SyncId,
            Task.Sr?.Contract?.Calendar?.TimeZoneId
        );
    }

    [SuppressMessage("Maintainability", "MA0051:Method is too long")]
    [SuppressMessage("Style", "IDE0063")]
    [SuppressMessage("Style", "IDE0130")]
    [SuppressMessage("StyleCop.CSharp.SpacingRules", "SA1009:Closing parenthesis should not be followed by a space", Justification = "Ignore")]
    public async Task<ICollection<WorkFormAttribute>> GetTypeAttributesAsync(DbContext dc, CancellationToken ct = default) {
        if (dc is null) throw new ArgumentNullException(nameof(dc));
        // Reuses the cached revision or loads it through the method above.
        var revision = FormRevision ??= await GetFormRevisionAsync(dc, ct);
        if (revision is null) return [];
        // Keeps only entries that have an attribute and whose section belongs to this revision.
        // The list is empty when none match.
        return await dc.Set<WorkFormAttribute>()
            .GetFormAttributes()
            .AsNoTrackingWithIdentityResolution()
            .Where(it => it.Attribute != null && it.Section!.Revision!.Id == revision.Id)
            .ToListAsync(ct);
    }
    [SuppressMessage("Style", "IDE0063")]
    public override async Task<List<WorkFormAttribute>> GetMostRecentCompletedTaskTypeAttributesAsync(DataContext dc, CancellationToken ct = default) {
        if (dc is null) throw new ArgumentNullException(nameof(dc));
        // Uses the most recent completed task's revision, not this task's, and caches that task.
        var task = MostRecentCompletedTask ??= await GetMostRecentCompletedTaskAsync(dc, ct);
        var revision = task?.FormRevision;
        if (revision is null) return [];
        return await dc.Set<WorkFormAttribute>()
            .GetFormAttributes()
            .AsNoTrackingWithIdentityResolution()
            .Where(it => it.Attribute != null && it.Section!.Revision!.Id == revision.Id)
            .ToListAsync(ct);
    }

    /// <inheritdoc/>
    public async Task<ICollection<IEavValue>?> GetFormFieldValuesAsync(
        DbContext dc,
        CancellationToken ct = default
    ) {
        if (dc is null) throw new ArgumentNullException(nameof(dc));
        // Casts to the interface to reach its overload that takes form data. If the task is
        // missing, null form data is passed.
        return await ((INativeFormEntity)this).GetFormFieldValuesAsync(dc, (Task ??= await GetPmTaskAsync(dc, ct))?.FormData, ct);
    }

    public bool ShouldShowAdditionalData() => true;

    public async Task<bool> ShouldShowDateAsync(DbContext dc, CancellationToken ct = default) {
        if (dc is null) throw new ArgumentNullException(nameof(dc));
        // The date is shown exactly when the result is shown.
        return await ShouldShowResultAsync(dc, ct);
    }
}
