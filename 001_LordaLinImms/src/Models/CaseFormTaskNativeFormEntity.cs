/*
 * Represents one case form task, found by taskId, as a native form entity. It reads from a
 * DbContext and caches the task and its form revision in the inherited Task and FormRevision
 * properties, so later calls reuse them instead of querying again. GetFormRevisionAsync takes the
 * revision id from the task and loads the matching native revision with its structure.
 * GetTypeAttributesAsync needs that revision to filter attributes. Entity details and field values
 * come from the loaded task and its FormData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Models;

public sealed class CaseFormTaskNativeFormEntity(
    IDataActionExecutor dataActionExecutor,
    IHasUserSession hasUserSession,
    IFileManager fileManager,
    long taskId)
    : CaseFormTaskBaseFormEntity(dataActionExecutor, hasUserSession, fileManager, taskId), INativeFormEntity
{
    public override async Task<WorkFormRevision?> GetFormRevisionAsync(DbContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        // ReSharper disable once InvertIf
        if (FormRevision is not null)
            return FormRevision;

        // The task is fetched only while Task is null; a missing task or revision returns null
        // without caching, so the next call queries again.
        var baseRevision = (Task ??= await GetCaseFormTaskAsync(dc, ct))?.FormRevision;
        if (baseRevision is null)
            return null;

        // Looks up the native revision by the task revision's Id, untracked; if no native row
        // matches, FormRevision stays null.
        var formStructure = await dc.Set<WorkFormNativeRevision>().GetFormStructure()
            .AsNoTrackingWithIdentityResolution()
            .FirstOrDefaultAsync(it => it.Id == baseRevision.Id, ct);

        return FormRevision = formStructure;
    }

    public override async Task<IBaseFormEntity?> GetPreviousEntityAsync(DbContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        var previousTask = await GetLastCompletedTaskAsync(dc, ct);

        // The previous entity gets the same services and the id of the last completed task.
        return previousTask is not null
            ? new CaseFormTaskNativeFormEntity(DataActionExecutor, HasUserSession, FileManager, previousTask.Id)
            : null;
    }

    public async Task<EntityDetailsModel> GetEntityDetailsAsync(DbContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        Task ??= await GetCaseFormTaskAsync(dc, ct);

        // Sr, Calendar and FormData are read null-conditionally, so a task without a calendar
        // gives a null time zone id.
        return new EntityDetailsModel(
            Task.Id,
            Task.Name,
            CustomFieldEntityType.WorkFormData,
            Task.FormData?.SyncId,
            Task.Sr?.Contract.Calendar?.TimeZoneId
        );
    }

    public async Task<ICollection<WorkFormAttribute>> GetTypeAttributesAsync(DbContext dc,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        var revision = FormRevision;
        if (revision is null)
        {
            var rev = await GetFormRevisionAsync(dc, ct);
            revision = FormRevision = rev;
        }

        // With no revision, returns an empty array without running the attribute query.
        if (revision is null)
            return Array.Empty<WorkFormAttribute>();

        // Keeps only entries that have an Attribute and whose section belongs to this revision.
        return await dc.Set<WorkFormAttribute>().GetFormAttributes()
            .AsNoTrackingWithIdentityResolution()
            .Where(it => it.Attribute != null && it.Section.Revision.Id == revision.Id)
            .ToListAsync(ct);
    }

    public async Task<ICollection<IEavValue>> GetFormFieldValuesAsync(DbContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        // The cast calls the interface's overload that takes FormData; FormData is null when no
        // task was found.
        return await ((INativeFormEntity)this).GetFormFieldValuesAsync(dc, (Task ??= await GetCaseFormTaskAsync(dc, ct))?.FormData, ct: ct);
    }

    public bool ShouldShowAdditionalData() => false;

    /// <summary>
    /// Whether the date is shown follows the same rule as whether the result is shown.
    /// </summary>
    public async Task<bool> ShouldShowDateAsync(DbContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        return await ShouldShowResultAsync(dc, ct);
    }
}
