/*
 * PDF counterpart of the native task entity, with the same lazy loading and caching of the task
 * and revision. The revision is loaded as a WorkFormPDFRevision that includes its Form and
 * FileMetaData. The PDF file comes from that revision, and the XFDF file comes from the task's
 * FormData.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Models;

public sealed class CaseFormTaskPdfFormEntity(
    IDataActionExecutor dataActionExecutor,
    IHasUserSession hasUserSession,
    IFileManager fileManager,
    long taskId)
    : CaseFormTaskBaseFormEntity(dataActionExecutor, hasUserSession, fileManager, taskId), IPdfFormEntity
{
    public override async Task<WorkFormRevision?> GetFormRevisionAsync(DbContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        // ReSharper disable once InvertIf
        if (FormRevision is not null)
            return FormRevision;

        var baseRevision = (Task ??= await GetCaseFormTaskAsync(dc, ct))?.FormRevision;
        if (baseRevision is null)
            return null;

        // Includes Form and FileMetaData so the PDF metadata can be read later without another
        // query.
        return FormRevision = await dc.Set<WorkFormPDFRevision>()
            .Include(it => it.Form)
            .Include(it => it.FileMetaData)
            .AsNoTrackingWithIdentityResolution()
            .FirstOrDefaultAsync(it => it.Id == baseRevision!.Id, ct);
    }

    public override async Task<IBaseFormEntity?> GetPreviousEntityAsync(DbContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        var previousTask = await GetLastCompletedTaskAsync(dc, ct);
        return previousTask is not null
            ? new CaseFormTaskPdfFormEntity(DataActionExecutor, HasUserSession, FileManager, previousTask.Id)
            : null;
    }

    /// <summary>
    /// Returns null when the cached or loaded revision is not a WorkFormPDFRevision or is missing.
    /// </summary>
    public async Task<FileMetaData?> GetPdfFileMetaDataAsync(DbContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        var revision = FormRevision ?? (FormRevision = await GetFormRevisionAsync(dc, ct));
        return revision is WorkFormPDFRevision pdfRevision
            ? pdfRevision.FileMetaData
            : null;
    }

    public async Task<FileMetaData?> GetXfdfFileMetaDataAsync(DbContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        return await ((IPdfFormEntity)this).GetXfdfFileMetaDataAsync(dc, (Task ??= await GetCaseFormTaskAsync(dc, ct))?.FormData, ct);
    }

    /// <summary>
    /// Checks dc before handing off to DoGetCustomFieldFormSaveDataAsync, so a null dc throws right
    /// away rather than inside a faulted task.
    /// </summary>
    public Task<CustomFieldFormSaveData> GetCustomFieldFormSaveDataAsync(DataContext dc,
        CancellationToken ct = default)
    {
        return dc is not null
            ? DoGetCustomFieldFormSaveDataAsync(dc, ct)
            : throw new ArgumentNullException(nameof(dc));
    }

    /// <summary>
    /// For a non-null dc this always returns false, so completing the task without its required
    /// fields is never allowed.
    /// </summary>
    public Task<bool> ShouldAllowCompletionWithoutRequiredFieldsAsync(DbContext dc, CancellationToken ct = default)
    {
        return dc is not null
            ? System.Threading.Tasks.Task.FromResult(false)
            : throw new ArgumentNullException(nameof(dc));
    }

    public WorkFormDataType GetWorkFormDataType() => WorkFormDataType.SrFormTaskPdf;
}
