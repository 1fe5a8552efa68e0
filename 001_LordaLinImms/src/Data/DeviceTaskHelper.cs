/*
 * Builds a text report on a DeviceTask with one line per relation, telling whether its referenced
 * ID is null, points to an existing entity, or points to a missing one. Each check runs its own
 * AnyAsync query, one after another, on the given DataContext, so the context must not be used
 * elsewhere during the call. The report starts with an empty line.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data;

public static class DeviceTaskHelper
{
    public static async Task<string> GetDeviceTaskReferencesAsync(DataContext dc, DeviceTask task, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(task);

        var sb = new StringBuilder();

        // The leading blank line separates the report from whatever text precedes it.
        sb.AppendLine();
        sb.AppendLine(await GetInfoAsync<Asset>(dc, task.AssetId, nameof(task.Asset), ct));
        sb.AppendLine(await GetInfoAsync<User>(dc, task.CompletedById, nameof(task.CompletedBy), ct));
        sb.AppendLine(await GetInfoAsync<User>(dc, task.CreatedById, nameof(task.CreatedBy), ct));
        sb.AppendLine(await GetInfoAsync<Device>(dc, task.DeviceId, nameof(task.Device), ct));
        sb.AppendLine(await GetInfoAsync<SR>(dc, task.FollowupSrId, nameof(task.FollowupSr), ct));
        sb.AppendLine(await GetInfoAsync<WorkForm>(dc, task.FormId, nameof(task.Form), ct));
        sb.AppendLine(await GetInfoAsync<WorkFormData>(dc, task.FormDataId, nameof(task.FormData), ct));
        // The form revision ID is read through the navigation property, so an unloaded
        // FormRevision is reported as a null ID.
        sb.AppendLine(await GetInfoAsync<WorkFormRevision>(dc, task.FormRevision?.Id, nameof(task.FormRevision), ct));
        sb.AppendLine(await GetInfoAsync<TaskUpdate>(dc, task.LastCompletionUpdateId, nameof(task.LastCompletionUpdate), ct));
        sb.AppendLine(await GetInfoAsync<Location>(dc, task.LocationId, nameof(task.Location), ct));
        sb.AppendLine(await GetInfoAsync<SR>(dc, task.SrId, nameof(task.Sr), ct));
        sb.AppendLine(await GetInfoAsync<TaskStatusReason>(dc, task.StatusReasonId, nameof(task.StatusReason), ct));
        sb.AppendLine(await GetInfoAsync<TaskSet>(dc, task.TaskSetId, nameof(task.TaskSet), ct));
        sb.AppendLine(await GetInfoAsync<DeviceTaskTemplate>(dc, task.TaskTemplateId, nameof(task.TaskTemplate), ct));
        sb.AppendLine(await GetInfoAsync<User>(dc, task.UpdatedById, nameof(task.UpdatedBy), ct));
        return sb.ToString();
    }

    /// <summary>
    /// A null ID needs no query. Otherwise one existence query decides the message. For example,
    /// Asset ID 42 with no row gives "Relation Asset entity missing with ID: 42".
    /// </summary>
    private static async Task<string> GetInfoAsync<T>(DataContext dc, long? id, string name, CancellationToken ct) where T : EntityWithId => id switch
    {
        null => $"Relation {name} ID is null",
        long value when await EntityExistsAsync<T>(dc, value, ct) => $"Relation {name} entity exists with ID: {value}",
        long value => $"Relation {name} entity missing with ID: {value}",
    };

    /// <summary>
    /// Queries the DbSet of T for any entity with the ID, without loading it.
    /// </summary>
    private static Task<bool> EntityExistsAsync<T>(DataContext dc, long id, CancellationToken ct) where T : EntityWithId => dc.Set<T>().AnyAsync(it => it.Id == id, ct);
}
