/*
 * Gives access to the PDF form behind one work ticket form task. It returns the PDF revision with
 * its form and file metadata, the XFDF file stored for the task's form data, and the entity for
 * the last completed task. The task and revision are loaded lazily into inherited properties and
 * reused by later calls. As a result, the PDF metadata lookup reads the file from the cached
 * revision instead of querying separately.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Models;

public sealed class WorkTicketFormTaskPdfFormEntity(IDataActionExecutor dataActionExecutor,
        IHasUserSession hasUserSession,
        IFileManager fileManager,
        long taskId)
    : WorkTicketFormTaskBaseFormEntity(dataActionExecutor,
            hasUserSession,
            fileManager,
            taskId),
        IPdfFormEntity {
    #region IBaseFormEntity Members

    /// <inheritdoc/>
    public override async Task<WorkFormRevision?> GetFormRevisionAsync(DbContext dc,
        CancellationToken ct = default) {
        ArgumentNullException.ThrowIfNull(dc);

        if (FormRevision is not null) return FormRevision;

        var wtfTask = Task ??= await GetWorkTicketFormTaskAsync(dc, ct);
        var baseRevision = wtfTask?.FormRevision;
        if (baseRevision is null) return null;

        // Form and FileMetaData are loaded eagerly because GetPdfFileMetaDataAsync reads
        // FileMetaData straight from the cached revision. A revision of a non-PDF kind is not
        // found in this set and gives null.
        var revision = await dc.Set<WorkFormPDFRevision>()
           .Include(it => it.Form)
           .Include(it => it.FileMetaData)
           .AsNoTrackingWithIdentityResolution()
           .FirstOrDefaultAsync(it => it.Id == baseRevision.Id, ct);
        return FormRevision = revision;
    }

    /// <inheritdoc/>
    public override async Task<IBaseFormEntity?> GetPreviousEntityAsync(DbContext dc,
        CancellationToken ct = default) {
        ArgumentNullException.ThrowIfNull(dc);

        var lastCompletedTask = await GetLastCompletedTaskAsync(dc, ct);

        // The previous entity is a new PDF entity for the last completed task, built with this
        // instance's services, or null when no task has been completed.
        return lastCompletedTask is not null
            ? new WorkTicketFormTaskPdfFormEntity(DataActionExecutor,
                    HasUserSession,
                    FileManager,
                    lastCompletedTask.Id)
            : null;
    }

    #endregion IBaseFormEntity Members

    #region IPdfFormEntity Members

    /// <inheritdoc/>
    public async Task<FileMetaData?> GetPdfFileMetaDataAsync(DbContext dc,
        CancellationToken ct = default) {
        if (dc is null) throw new ArgumentNullException(nameof(dc));

        var revision = FormRevision ??= await GetFormRevisionAsync(dc, ct);
        // If the cached revision is not a PDF revision, the cast gives null and so does the
        // result.
        return (revision as WorkFormPDFRevision)?.FileMetaData;
    }

    /// <inheritdoc/>
    public async Task<FileMetaData?> GetXfdfFileMetaDataAsync(DbContext dc,
        CancellationToken ct = default) {
        if (dc is null) throw new ArgumentNullException(nameof(dc));

        IPdfFormEntity formEntity = this;
        // Passes the lazily loaded task's form data to the interface overload, or null when no
        // task is found.
        return await formEntity.GetXfdfFileMetaDataAsync(dc, (Task ??= await GetWorkTicketFormTaskAsync(dc, ct))?.FormData, ct);
    }

    /// <inheritdoc/>
    public Task<CustomFieldFormSaveData?> GetCustomFieldFormSaveDataAsync(DataContext dc,
        CancellationToken ct = default) => dc is null
        ? throw new ArgumentNullException(nameof(dc))
        : DoGetCustomFieldFormSaveDataAsync(dc, ct);

    /// <inheritdoc/>
    public Task<bool> ShouldAllowCompletionWithoutRequiredFieldsAsync(DbContext dc,
        CancellationToken ct = default) => dc is null
        ? throw new ArgumentNullException(nameof(dc))
        : System.Threading.Tasks.Task.FromResult(false);

    #endregion IPdfFormEntity Members

    /// <inheritdoc/>
    public WorkFormDataType GetWorkFormDataType() => WorkFormDataType.WtFormTaskPdf;
}
