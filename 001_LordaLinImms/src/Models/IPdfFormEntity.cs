/*
 * Defines what a PDF form entity supplies: its PDF and XFDF file metadata, custom-field save data,
 * a completion rule and a form data type. The default XFDF lookups chain together: the
 * last-completed-task method gets a task from GetLastCompletedTaskAsync and passes its FormData to
 * the form-data overload, which does the database read. A missing task, missing form data or
 * missing row each yields null instead of an error.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Models;

/// <summary>
/// PDF form
/// </summary>
public interface IPdfFormEntity : IBaseFormEntity
{
    Task<FileMetaData> GetPdfFileMetaDataAsync(DbContext dc, CancellationToken ct = default);

    Task<FileMetaData> GetXfdfFileMetaDataAsync(DbContext dc, CancellationToken ct = default);

    /// <exception cref="ArgumentNullException"></exception>
    Task<FileMetaData> GetXfdfFileMetaDataAsync(DbContext dc, WorkFormData formData, CancellationToken ct = default)
    {
        if (dc == null)
            throw new ArgumentNullException(nameof(dc));

        // A null formData is not an error; the caller gets a finished task holding null, the same
        // as when no row matches.
        if (formData == null)
            return System.Threading.Tasks.Task.FromResult((FileMetaData)null);

        // Finds the WorkFormPDFData row whose Id equals formData.Id and returns its File without
        // tracking, or null when there is no such row.
        return dc.Set<WorkFormPDFData>()
            .Include(it => it.File)
            .Where(it => it.Id == formData.Id)
            .Select(it => it.File)
            .AsNoTracking()
            .FirstOrDefaultAsync(ct);
    }

    /// <exception cref="ArgumentNullException"></exception>
    async Task<FileMetaData> GetXfdfFileMetaDataFromLastCompletedTaskAsync(DbContext dc,
        CancellationToken ct = default)
    {
        if (dc == null)
            throw new ArgumentNullException(nameof(dc));

        var dbTask = await GetLastCompletedTaskAsync(dc, ct);
        // Returns null both when no completed task is found and when that task has no form data.
        if (dbTask?.FormData == null)
            return null;

        return await GetXfdfFileMetaDataAsync(dc, dbTask.FormData, ct);
    }

    Task<CustomFieldFormSaveData> GetCustomFieldFormSaveDataAsync(DataContext dc, CancellationToken ct = default);

    Task<bool> ShouldAllowCompletionWithoutRequiredFieldsAsync(DbContext dc, CancellationToken ct = default);

    WorkFormDataType GetWorkFormDataType();
}
