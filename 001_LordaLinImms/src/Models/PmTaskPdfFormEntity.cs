/*
 * Gives a PM task's PDF form access to its revision, its PDF and XFDF file metadata, the previous
 * completed task's form and its custom-field save data. The Task and FormRevision properties act
 * as per-instance caches. The task is loaded once through GetPmTaskAsync. The PDF revision is then
 * looked up by the task's revision id and kept for later calls.
 */
using LordaLin.Imms.Data;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Data.Extensions.Permissions;
using Microsoft.EntityFrameworkCore;
using System.Diagnostics.CodeAnalysis;

namespace LordaLin.Imms.Models;

public sealed class PmTaskPdfFormEntity : PmTaskBaseFormEntity, IPdfFormEntity
{
    public PmTaskPdfFormEntity(
        IDataActionExecutor dataActionExecutor,
        IHasUserSession hasUserSession,
        IFileManager fileManager,
        long taskId
    ) : base(dataActionExecutor, hasUserSession, fileManager, taskId) {}

    public override async Task<WorkFormRevision?> GetFormRevisionAsync(DbContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        // A cached revision is returned without querying, even when a different context is passed
        // in.
        if (FormRevision is not null)
        {
            return FormRevision;
        }

        Task ??= await GetPmTaskAsync(dc, ct);
        var baseRevision = Task?.FormRevision;

        if (baseRevision is null)
        {
            return null;
        }

        // Reloads the revision as a WorkFormPDFRevision with its form and file metadata,
        // untracked, so the PDF-specific fields are filled. The result is null if no row has that
        // id, and a null result is not cached.
        var revision = await dc
            .Set<WorkFormPDFRevision>()
            .Include(it => it.Form)
            .Include(it => it.FileMetaData)
            .AsNoTrackingWithIdentityResolution()
            .FirstOrDefaultAsync(it => it.Id == baseRevision.Id, ct);

        FormRevision = revision;

        return FormRevision;
    }

    public override async Task<IBaseFormEntity?> GetPreviousEntityAsync(DbContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        // The last completed task is wrapped in a new entity that shares this one's services; the
        // result is null when no such task exists.
        if (await GetLastCompletedTaskAsync(dc, ct) is { } previousTask)
        {
            return new PmTaskPdfFormEntity(
                DataActionExecutor,
                HasUserSession,
                FileManager,
                previousTask.Id
            );
        }

        return null;
    }

    public async Task<FileMetaData?> GetPdfFileMetaDataAsync(DbContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        FormRevision ??= await GetFormRevisionAsync(dc, ct);

        // The result is null when there is no revision or the revision is not a PDF revision.
        return (FormRevision as WorkFormPDFRevision)?.FileMetaData;
    }

    public async Task<FileMetaData?> GetXfdfFileMetaDataAsync(DbContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        Task ??= await GetPmTaskAsync(dc, ct);

        // The cast reaches the interface's own overload, which is passed the task's form data; a
        // missing task passes null.
        return await ((IPdfFormEntity)this).GetXfdfFileMetaDataAsync(dc, Task?.FormData, ct);
    }

    public Task<CustomFieldFormSaveData> GetCustomFieldFormSaveDataAsync(DataContext dc, CancellationToken ct = default)
    {
        // The null check runs before any task is created, so a null context throws at call time
        // rather than inside the returned task.
        return dc is { }
            ? DoGetCustomFieldFormSaveDataAsync(dc, ct)
            : throw new ArgumentNullException(nameof(dc));
    }

    public async Task<bool> ShouldAllowCompletionWithoutRequiredFieldsAsync(DbContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        var user = await UserQueries.GetUserAsync(dc, HasUserSession, ct);

        // Completion without required fields is allowed only when a user is found and that user
        // may update global PM tasks.
        return user?.CanUpdateGlobalPmTask() == true;
    }

    public WorkFormDataType GetWorkFormDataType() => WorkFormDataType.PmTaskPdf;
}
