using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Models;

/// <summary>
/// Common atributes of client and server side native forms.
/// </summary>
public interface INativeFormEntity : IBaseFormEntity
{
    /// <summary>
    /// Gets type's device and case custom fields.
    /// </summary>
    Task<EntityDetailsModel> GetEntityDetailsAsync(DbContext dc, CancellationToken ct = default);

    /// <summary>
    /// Gets type's attributes.
    /// </summary>
    Task<ICollection<WorkFormAttribute>> GetTypeAttributesAsync(DbContext dc, CancellationToken ct = default);

    /// <summary>
    /// Gets form field values.
    /// </summary>
    /// <exception cref="ArgumentNullException"></exception>
    Task<ICollection<IEavValue>> GetFormFieldValuesAsync(DbContext dc, CancellationToken ct = default);

    /// <summary>
    /// Gets the form field values for the provided form data, which belongs to the specified form entity.
    /// </summary>
    /// <exception cref="ArgumentNullException"></exception>
    async Task<ICollection<IEavValue>> GetFormFieldValuesAsync(DbContext dc, WorkFormData formData,
        CancellationToken ct = default)
    {
        // A null context is a caller error, while a missing form below only means there is nothing
        // to show.
        if (dc == null)
            throw new ArgumentNullException(nameof(dc));

        // No saved form data yields an empty collection rather than null, so callers can enumerate
        // without checks.
        if (formData == null)
            return [];

        // Tracking is off so the read has no effect on the caller's context, while identity
        // resolution keeps shared related rows as single instances within this graph.
        var fieldData = await dc.Set<WorkFormNativeData>()
            .AsNoTrackingWithIdentityResolution()
            .GetFormFieldValues()
            .FirstOrDefaultAsync(it => it.Id == formData.Id, ct);
        // A form data id with no native row also yields an empty collection.
        return fieldData?.GetFormFieldValues() ?? [];
    }

    /// <summary>
    /// Gets form field values from the device's last completed task of the provided task type.
    /// </summary>
    /// <exception cref="ArgumentNullException"></exception>
    async Task<ICollection<IEavValue>> GetFormFieldValuesFromLastCompletedTaskAsync(DbContext dc,
        CancellationToken ct = default)
    {
        if (dc == null)
            throw new ArgumentNullException(nameof(dc));

        var lastCompletedWorkflowTask = await GetLastCompletedTaskAsync(dc, ct);
        // Both a missing task and a task that never saved form data count as nothing to pre-fill.
        if (lastCompletedWorkflowTask?.FormData == null)
            return [];

        var fieldData = await dc.Set<WorkFormNativeData>()
            .AsNoTrackingWithIdentityResolution()
            .GetFormFieldValues()
            .FirstOrDefaultAsync(it => it.Id == lastCompletedWorkflowTask.FormData.Id, ct);
        return fieldData?.GetFormFieldValues() ?? [];
    }

    /// <summary>
    /// Gets form field values from the device's most recent completed task of the provided task type.
    /// </summary>
    /// <exception cref="ArgumentNullException"></exception>
    async Task<ICollection<IEavValue>> GetFormFieldValuesFromMostRecentCompletedTaskAsync(DataContext dc,
        CancellationToken ct = default)
    {
        if (dc == null)
            throw new ArgumentNullException(nameof(dc));

        var task = await GetMostRecentCompletedTaskAsync(dc, ct);
        // This overload matches on the foreign key, so it needs no loaded FormData navigation,
        // unlike the last completed task path.
        if (task?.FormDataId == null)
            return [];

        var fieldData = await dc.Set<WorkFormNativeData>()
            .AsNoTrackingWithIdentityResolution()
            .GetFormFieldValues()
            .FirstOrDefaultAsync(it => it.Id == task.FormDataId, ct);
        return fieldData?.GetFormFieldValues() ?? [];
    }

    /// <summary>
    /// Gets attributes for the matching most recent completed task of the same type, matched on task type if present,
    /// otherwise task template.
    /// </summary>
    Task<List<WorkFormAttribute>> GetMostRecentCompletedTaskTypeAttributesAsync(DataContext dc,
        CancellationToken ct = default);

    /// <summary>
    /// Whether task with this attribute should show the additional data flag.
    /// </summary>
    bool ShouldShowAdditionalData();

    /// <summary>
    /// Whether to show the date on this task.
    /// </summary>
    Task<bool> ShouldShowDateAsync(DbContext dc, CancellationToken ct = default);
}
