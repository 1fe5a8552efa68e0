using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace LordaLin.Imms.Models;

/// <summary>
/// Represents a device task that is stored in the database as a 'WorkFormPDF'.
/// </summary>
/// <param name="dataActionExecutor"> The data action executor used for processing 'Work Form Data' entities. </param>
/// <param name="hasUserSession"> An identified and authenticated session. </param>
/// <param name="fileManager"> A file manager for performing file operations. </param>
/// <param name="taskId"> The world value to reference the device task associated with this form. </param>
public sealed class DeviceTaskPdfFormEntity(
    IDataActionExecutor dataActionExecutor,
    IHasUserSession hasUserSession,
    IFileManager fileManager,
    long taskId)
    : DeviceTaskBaseFormEntity
        (dataActionExecutor,
         hasUserSession,
         fileManager,
         taskId),
      IPdfFormEntity
{

    /// <summary>
    /// Same caching rules as the native entity, but loads the PDF revision with its form and file
    /// metadata so later lookups need no extra query.
    /// </summary>
    public override async Task<WorkFormRevision?> GetFormRevisionAsync(DbContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        if (FormRevision is not null)
        {
            return FormRevision;
        }

        Task ??= await GetDeviceTaskAsync(dc, ct);

        if (Task is null)
        {
            return null;
        }

        var revision = Task.FormRevision;

        if (revision is null)
        {
            return null;
        }

        return FormRevision = await dc.Set<WorkFormPDFRevision>()
                                      .Include(it => it.Form)
                                      .Include(it => it.FileMetaData)
                                      .AsNoTrackingWithIdentityResolution()
                                      .FirstOrDefaultAsync(it => it.Id == revision.Id, ct);
    }

    /// <summary>
    /// Wraps the last completed run as a PDF form entity, or returns null when there is none.
    /// </summary>
    public override async Task<IBaseFormEntity?> GetPreviousEntityAsync(DbContext dc,
                                                                        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        var task = await GetLastCompletedTaskAsync(dc, ct);

        return task is not null
                   ? new DeviceTaskPdfFormEntity(DataActionExecutor,
                                                 HasUserSession,
                                                 FileManager,
                                                 task.Id)
                   : null;
    }

    /// <summary>
    /// Gets the PDF file meta data associated with the '<see cref="Task.FormRevision" />'.
    /// </summary>
    /// <param name="dc"> A data context instance. </param>
    /// <param name="ct"> A cancellation token instance. </param>
    /// <returns>
    /// The PDF file meta data associated with the '<see cref="Task.FormRevision" />' if
    /// '<see cref="Task.FormRevision" />' is not <see langword="null" />; Otherwise, <see langword="null" />.
    /// </returns>
    /// <exception cref="ArgumentNullException"> Data Context cannot be 'null'. </exception>
    public async Task<FileMetaData?> GetPdfFileMetaDataAsync(DbContext dc, CancellationToken ct = default)
    {
        if (dc is null)
        {
            throw new ArgumentNullException(nameof(dc));
        }

        // Fills the revision cache on first call; a revision that is not a PDF revision gives null
        // metadata.
        var revision = FormRevision ?? (FormRevision = await GetFormRevisionAsync(dc, ct));

        return (revision as WorkFormPDFRevision)?.FileMetaData;
    }

    /// <summary>
    /// Gets the XFDF file meta data associated with the '<see cref="IPdfFormEntity" />'.
    /// </summary>
    /// <param name="dc"> A data context instance. </param>
    /// <param name="ct"> A cancellation token instance. </param>
    /// <returns>
    /// The XFDF file meta data associated with the '<see cref="IPdfFormEntity" />' if
    /// the '<see cref="IPdfFormEntity" />' is not <see langword="null" />; Otherwise, <see langword="null" />.
    /// </returns>
    /// <exception cref="ArgumentNullException"> Data Context cannot be 'null'. </exception>
    public async Task<FileMetaData?> GetXfdfFileMetaDataAsync(DbContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        Task ??= await GetDeviceTaskAsync(dc, ct);

        // Without a task there is no form data to look up, so null is returned before the
        // interface method is called.
        return Task is null ? null : await ((IPdfFormEntity)this).GetXfdfFileMetaDataAsync(dc, Task.FormData, ct);
    }

    public Task<CustomFieldFormSaveData> GetCustomFieldFormSaveDataAsync(DataContext dc,
                                                                         CancellationToken ct = default)
    {
        // The null check runs eagerly, so a null context throws at the call instead of inside the
        // returned task.
        return dc is not null
                   ? DoGetCustomFieldFormSaveDataAsync(dc, ct)
                   : throw new ArgumentNullException(nameof(dc));
    }

    public async Task<bool> ShouldAllowCompletionWithoutRequiredFieldsAsync(DbContext dc,
                                                                            CancellationToken ct = default)
    {
        if (dc is null)
        {
            throw new ArgumentNullException(nameof(dc));
        }

        // Completing without required fields depends only on the current user's right to update
        // global device tasks.
        var user = await dc.GetUserAsync(HasUserSession, ct);

        return user.CanUpdateGlobalDeviceTask();
    }

    public WorkFormDataType GetWorkFormDataType()
    {
        return WorkFormDataType.DeviceTaskPdf;
    }
}
