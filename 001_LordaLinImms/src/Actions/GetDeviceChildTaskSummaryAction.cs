/*
 * Loads the enabled child devices of one parent device and counts their tasks per task template,
 * querying in chunks of child ids and merging the counts into one summary row per template. Rows
 * are sorted by template name and then by template id. When every child passes the termination-UI
 * check, each row also lists the conductor custom-field values of the children that have tasks for
 * that template. Otherwise rows are flagged to show child tasks instead. An empty list is returned
 * when there are no enabled children, or when every child passes that check but the session check
 * fails.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using StringResources = LordaLin.Imms.AppResources;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Actions;

/// <summary>
/// Summarizes the tasks of a device's enabled child devices per task template. Conductor children with
/// termination enabled can drill into each child device; all other children keep the parent-task summary entry.
/// </summary>
public sealed class GetDeviceChildTaskSummaryAction : IDataAction<IReadOnlyList<ChildTaskSummaryModel>>
{
    /// <summary>
    /// Only children whose ParentId equals this value and that are not disabled are summarized.
    /// </summary>
    public long ParentDeviceId { get; init; }

    /// <summary>
    /// Passed through to the custom-field value reading in GetConductorValues.
    /// </summary>
    public IFileManager? FileManager { get; init; }

    /// <summary>
    /// Read only when every child passes the termination-UI check.
    /// </summary>
    public IHasUserSession? HasUserSession { get; init; }

    public async Task<IReadOnlyList<ChildTaskSummaryModel>> Execute(DataContext dc,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc, nameof(dc));

        // Custom field values and the device type are loaded here because the type description and
        // conductor values are later read from these in-memory entities.
        var children = await dc.Set<Device>()
            .Where(it => it.ParentId == ParentDeviceId && !it.Disabled)
            .GetCustomFieldValues()
            .Include(it => it.Type)
            .AsNoTrackingWithIdentityResolution()
            .ToListAsync(ct);

        if (children.Count == 0)
        {
            return [];
        }

        // All is evaluated on a non-empty list, so a single child that fails the check turns
        // drilling off for every row.
        var canDrillIntoConductors = children.All(it =>
            TorqueManagementConfiguration.UsesTerminationUi(it.Type?.Description));

        if (canDrillIntoConductors && !HasUserSession.IsBteTorqueFunctionalityActive())
        {
            return [];
        }

        var childIds = children.Select(it => it.Id).ToHashSet();
        // Keyed by template id so that counts for one template coming from different chunks add up
        // into a single entry.
        var countsByTaskTemplateId = new Dictionary<long, ChildTaskCountAccumulator>();

        foreach (var childIdChunk in SqliteParameterChunker.Chunk(childIds, 0))
        {
            ct.ThrowIfCancellationRequested();

            // The inner join drops tasks whose template row is missing. Completed counts both
            // Completed and UnableToPerform, so a group of 5 tasks with 2 Completed and 1
            // UnableToPerform yields total 5 and completed 3.
            var rows = await dc.Set<DeviceTask>()
                .Where(task => task.DeviceId.HasValue &&
                    childIdChunk.Contains(task.DeviceId.Value) &&
                    task.TaskTemplateId.HasValue)
                .Join(dc.Set<TaskTemplate>(),
                    task => task.TaskTemplateId,
                    taskTemplate => taskTemplate.Id,
                    (task, taskTemplate) => new
                    {
                        task,
                        taskTemplate
                    })
                .GroupBy(it => new
                {
                    TaskTemplateId = it.taskTemplate.Id,
                    TaskTemplateName = it.taskTemplate.Name
                }, it => it.task)
                .Select(taskGroup => new ChildTaskCountRow(
                    taskGroup.Key.TaskTemplateId,
                    taskGroup.Key.TaskTemplateName,
                    taskGroup.Count(),
                    taskGroup.Count(task =>
                        task.Status == TaskStatus.Completed ||
                        task.Status == TaskStatus.UnableToPerform)))
                .ToListAsync(ct);

            foreach (var row in rows)
            {
                // Example: chunk one gives template 7 total 4, completed 1, and chunk two gives
                // template 7 total 3, completed 3, so the accumulated entry becomes total 7,
                // completed 4.
                if (countsByTaskTemplateId.TryGetValue(row.TaskTemplateId, out var summary))
                {
                    summary.TotalCount += row.TotalCount;
                    summary.CompletedCount += row.CompletedCount;
                }
                else
                {
                    // The name from the first chunk that contains the template is kept, and later
                    // chunks only add to the counts.
                    countsByTaskTemplateId[row.TaskTemplateId] = new ChildTaskCountAccumulator(
                        row.TaskTemplateName,
                        row.TotalCount,
                        row.CompletedCount);
                }
            }
        }

        // The empty lookup is never indexed, because ConductorValues is built only when drilling
        // is on.
        var childIdsByTaskTemplateId = canDrillIntoConductors
            ? await LoadChildIdsByTaskTemplateIdAsync(dc, childIds, ct)
            : Enumerable.Empty<(long TaskTemplateId, long ChildId)>().ToLookup(row => row.TaskTemplateId, row => row.ChildId);

        var typeIds = children
            .Where(it => it.TypeId.HasValue)
            .Select(it => it.TypeId!.Value)
            .ToHashSet();

        var typeAttributes = new List<DeviceTypeAttribute>();

        // Type attributes are used only for conductor values, so they are loaded only when
        // drilling is on.
        if (canDrillIntoConductors && typeIds.Count > 0)
        {
            foreach (var typeIdChunk in SqliteParameterChunker.Chunk(typeIds, 0))
            {
                ct.ThrowIfCancellationRequested();

                typeAttributes.AddRange(await dc.Set<DeviceTypeAttribute>()
                    .AsNoTrackingWithIdentityResolution()
                    .Include(it => it.Attribute)
                    .Where(it => it.DeviceTypeId.HasValue &&
                        typeIdChunk.Contains(it.DeviceTypeId.Value))
                    .ToListAsync(ct));
            }
        }

        // The lookup is keyed by the nullable DeviceTypeId so that child.TypeId can index it
        // directly, and a missing key yields an empty sequence.
        var typeAttributesByDeviceTypeId = typeAttributes
            .ToLookup(it => it.DeviceTypeId);

        // Every id in childIdsByTaskTemplateId comes from childIds, which was built from this same
        // list, so indexing by those ids finds a device.
        var childrenById = children.ToDictionary(it => it.Id);

        // Names compare case-insensitively, and a null name sorts before any text. Equal names
        // fall back to the template id, and a null name is displayed as the NSlashA resource text.
        return [.. countsByTaskTemplateId
            .OrderBy(it => it.Value.TaskTemplateName, StringComparer.OrdinalIgnoreCase)
            .ThenBy(it => it.Key)
            .Select(it => new ChildTaskSummaryModel
            {
                TaskTemplateId = it.Key,
                TaskTemplateName = it.Value.TaskTemplateName ?? StringResources.NSlashA,
                CompletedCount = it.Value.CompletedCount,
                TotalCount = it.Value.TotalCount,
                CanDrillIntoConductors = canDrillIntoConductors,
                CanShowChildTasks = !canDrillIntoConductors,
                ConductorValues = canDrillIntoConductors
                    ? [.. GetConductorValues(
                        childIdsByTaskTemplateId[it.Key].Select(childId => childrenById[childId]),
                        typeAttributesByDeviceTypeId)]
                    : []
            })];
    }

    /// <summary>
    /// Builds a map from template id to the distinct child ids that have at least one task of that
    /// template. Distinct runs in the query, so a child appears at most once per template in each
    /// chunk.
    /// </summary>
    private static async Task<ILookup<long, long>> LoadChildIdsByTaskTemplateIdAsync(DataContext dc,
        HashSet<long> childIds, CancellationToken ct)
    {
        var rows = new List<(long TaskTemplateId, long ChildId)>();

        foreach (var childIdChunk in SqliteParameterChunker.Chunk(childIds, 0))
        {
            ct.ThrowIfCancellationRequested();

            var taskRows = await dc.Set<DeviceTask>()
                .Where(task => task.DeviceId.HasValue &&
                    childIdChunk.Contains(task.DeviceId.Value) &&
                    task.TaskTemplateId.HasValue)
                .Select(task => new
                {
                    ChildId = task.DeviceId!.Value,
                    TaskTemplateId = task.TaskTemplateId!.Value
                })
                .Distinct()
                .ToListAsync(ct);

            rows.AddRange(taskRows.Select(it => (it.TaskTemplateId, it.ChildId)));
        }

        return rows.ToLookup(it => it.TaskTemplateId, it => it.ChildId);
    }

    /// <summary>
    /// Collects the conductor-field values of the given children and removes blanks. Values that
    /// differ only in case collapse to their ordinal-smallest spelling: for example, "Ab", "ab" and
    /// "AB" become "AB", since 'B' (66) sorts before 'b' (98). The result is sorted
    /// case-insensitively and then ordinally.
    /// </summary>
    private IEnumerable<string> GetConductorValues(IEnumerable<Device> children,
        ILookup<long?, DeviceTypeAttribute> typeAttributesByDeviceTypeId)
    {
        return children
            .SelectMany(child => typeAttributesByDeviceTypeId[child.TypeId]
                .Where(typeAttribute => typeAttribute.Attribute is not null &&
                    TorqueManagementConfiguration.IsConductorTypeField(typeAttribute.Attribute!.Name))
                .SelectMany(typeAttribute => child.GetCustomFieldValues()
                    .CustomFieldValues(typeAttribute.Attribute!, FileManager, false)
                    .Select(it => it.StringValue())))
            .Where(it => !string.IsNullOrWhiteSpace(it))
            .Select(it => it!)
            .GroupBy(it => it, StringComparer.OrdinalIgnoreCase)
            .Select(group => group.OrderBy(it => it, StringComparer.Ordinal).First())
            .OrderBy(it => it, StringComparer.OrdinalIgnoreCase)
            .ThenBy(it => it, StringComparer.Ordinal);
    }

    /// <summary>
    /// One row per template within a single chunk query, before merging.
    /// </summary>
    private sealed record ChildTaskCountRow(
        long TaskTemplateId,
        string? TaskTemplateName,
        int TotalCount,
        int CompletedCount);

    /// <summary>
    /// Counts are mutated in place as later chunks report the same template, while the name stays
    /// fixed from construction.
    /// </summary>
    private sealed class ChildTaskCountAccumulator(
        string? taskTemplateName,
        int totalCount,
        int completedCount)
    {
        public string? TaskTemplateName { get; } = taskTemplateName;

        public int TotalCount { get; set; } = totalCount;

        public int CompletedCount { get; set; } = completedCount;
    }
}
