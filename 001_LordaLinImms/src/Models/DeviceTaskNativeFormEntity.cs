using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Models;

/// <summary>
/// Represents a device task that is stored in the database as a 'WorkFormNative'.
/// </summary>
/// <param name="dataActionExecutor"> The data action executor used for processing 'Work Form Data' entities. </param>
/// <param name="hasUserSession"> An identified and authenticated session. </param>
/// <param name="fileManager"> A file manager for performing file operations. </param>
/// <param name="taskId"> The world value to reference the device task associated with this form. </param>
public sealed class DeviceTaskNativeFormEntity(
    IDataActionExecutor dataActionExecutor,
    IHasUserSession hasUserSession,
    IFileManager fileManager,
    long taskId)
    : DeviceTaskBaseFormEntity
        (dataActionExecutor,
         hasUserSession,
         fileManager,
         taskId),
      INativeFormEntity
{

    /// <summary>
    /// Returns the cached revision when one is already loaded, so the query runs at most once per
    /// instance unless a lookup came back empty.
    /// </summary>
    public override async Task<WorkFormRevision?> GetFormRevisionAsync(DbContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        if (FormRevision is not null)
        {
            return FormRevision;
        }

        // Loads the task only on first use; later calls reuse the same task instance.
        Task ??= await GetDeviceTaskAsync(dc, ct);

        if (Task is null)
        {
            return null;
        }

        // A task with no form revision yields null rather than an error, so callers must handle a
        // missing form.
        var revision = Task.FormRevision;

        if (revision is null)
        {
            return null;
        }

        // Reloads the revision as the native subtype with its form structure, untracked, and
        // caches it; an id with no matching native revision stays null.
        return FormRevision = await dc.Set<WorkFormNativeRevision>()
                                      .GetFormStructure()
                                      .AsNoTrackingWithIdentityResolution()
                                      .FirstOrDefaultAsync(it => it.Id == revision.Id, ct);
    }

    /// <summary>
    /// Builds a fresh entity for the last completed run of this task, or null when none exists; it
    /// shares this entity's executor, session and file manager.
    /// </summary>
    public override async Task<IBaseFormEntity?> GetPreviousEntityAsync(DbContext dc,
                                                                        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        var task = await GetLastCompletedTaskAsync(dc, ct);

        return task is not null
                   ? new DeviceTaskNativeFormEntity(DataActionExecutor,
                                                    HasUserSession,
                                                    FileManager,
                                                    task.Id)
                   : null;
    }

    /// <summary>
    /// Every detail is null-propagated, so a missing task, form data, contract or calendar yields
    /// null fields instead of throwing.
    /// </summary>
    public async Task<EntityDetailsModel> GetEntityDetailsAsync(DbContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        Task ??= await GetDeviceTaskAsync(dc, ct);

        return new EntityDetailsModel(Task?.Id,
                                      Task?.Name,
                                      CustomFieldEntityType.WorkFormData,
                                      Task?.FormData?.SyncId,
                                      Task?.Sr?.Contract?.Calendar?.TimeZoneId);
    }

    /// <summary>
    /// Gets the attributes associated with the '<see cref="Task.FormRevision" />'.
    /// </summary>
    /// <param name="dc"> A data context instance. </param>
    /// <param name="ct"> A cancellation token instance. </param>
    /// <returns>
    /// A list of attributes associated with the '<see cref="Task.FormRevision" />'.
    /// </returns>
    public async Task<ICollection<WorkFormAttribute>> GetTypeAttributesAsync(DbContext dc,
                                                                             CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        // Reuses the cached revision; with no revision an empty array is returned and no query
        // runs.
        var revision = FormRevision ?? (FormRevision = await GetFormRevisionAsync(dc, ct));

        return revision is null
                   ? Array.Empty<WorkFormAttribute>()
                   : await dc.Set<WorkFormAttribute>()
                             .GetFormAttributes()
                             .Where(it => (it.Attribute != null) && (it.Section.Revision.Id == revision.Id))
                             .AsNoTrackingWithIdentityResolution()
                             .ToListAsync(ct);
    }

    /// <summary>
    /// Gets a list of form field values that either have a selected value or have a declination comment.
    /// </summary>
    /// <param name="dc"> A data context instance. </param>
    /// <param name="ct"> A cancellation token instance. </param>
    /// <returns>
    /// A list of form field values that either have a selected value or have a declination comment.
    /// </returns>
    /// <exception cref="ArgumentNullException"> Data Context ('dc') cannot be 'null'. </exception>
    public async Task<ICollection<IEavValue>> GetFormFieldValuesAsync(DbContext dc,
                                                                      CancellationToken ct = default)
    {
        if (dc is null)
        {
            throw new ArgumentNullException(nameof(dc));
        }

        // Passes null form data when the task is missing and leaves that case to the interface
        // method.
        return await ((INativeFormEntity)this).GetFormFieldValuesAsync(dc,
                                                                       (Task ??= await GetDeviceTaskAsync(dc, ct))?.FormData,
                                                                       ct);
    }

    /// <summary>
    /// Determines if the '<see cref="Task.FormData" />' additional date should be displayed.
    /// </summary>
    public bool ShouldShowAdditionalData()
    {
        // Additional data is never shown for native device task forms.
        return false;
    }

    public async Task<bool> ShouldShowDateAsync(DbContext dc, CancellationToken ct = default)
    {
        if (dc is null)
        {
            throw new ArgumentNullException(nameof(dc));
        }

        // The date is shown exactly when the result is shown.
        return await ShouldShowResultAsync(dc, ct);
    }

}
