/*
 * Finds a device's incomplete tasks that apply to the target state of a chosen transition and
 * gathers precondition warnings for them. Execute loads the device and returns an empty model
 * early when the device has no type or no tasks. Otherwise it keeps only tasks whose task template
 * and task-set template belong to the device type under its active contracts, and whose linked
 * states include the transition target. The kept tasks are ordered and mapped to models, and
 * GetPreconditionTaskWarningsAsync adds warnings using the session and file manager. TransitionId
 * must be set before Execute runs.
 */
namespace LordaLin.Imms.Actions;

using System.Diagnostics;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

public class GetDeviceTransitionPreconditionWarnings(IHasUserSession hasUserSession, IFileManager fileManager)
    : DeviceAction, IDataAction<DeviceTaskPreconditionsModel>
{
    private const string TypeName = nameof(GetDeviceTransitionPreconditionWarnings);

    private readonly ILogger logger = Logging.GetLogger<GetDeviceTransitionPreconditionWarnings>();
    private readonly IHasUserSession hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
    private readonly IFileManager fileManager = fileManager ?? throw new ArgumentNullException(nameof(fileManager));

    public long TransitionId { get; set; }

    public async Task<DeviceTaskPreconditionsModel> Execute(DataContext dc, CancellationToken ct = default)
    {
        _ = dc ?? throw new ArgumentNullException(nameof(dc));
        var logTime = Stopwatch.GetTimestamp();

        logger.LogInformation("Executing {TypeName} ...", TypeName);

        // FirstAsync throws when the query yields no row rather than returning null.
        var device = await GetDeviceQuery(dc)
            .AsNoTrackingWithIdentityResolution()
            .FirstAsync(ct);

        ILookup<(long? TaskSetTemplateId, long? TaskTemplateId), TaskSetEntityStateTaskTemplateLink> taskStateLookup;

        // A device without a type has no type-based templates to match, so no preconditions apply.
        if (device == null || device.TypeId == null)
        {
            return new DeviceTaskPreconditionsModel([]);
        }

        // FirstAsync throws when no transition has this id; Target is included because the task
        // filter and ActionEntityName both read it.
        var transition = await GetDeviceTransition(dc, TransitionId, ct);
        // This existence check avoids the template and link queries for devices without tasks.
        if (!await dc.Set<DeviceTask>().AnyAsync(it => it.DeviceId == device.Id, ct))
        {
            return new DeviceTaskPreconditionsModel([]);
        }

        // Template ids depend on both the device type and its active contracts, so one type can
        // yield different preconditions per contract.
        var contractIds = device.GetActiveContractIds();

        var taskTemplateIds = await DeviceTypeQueries
            .GetDeviceTaskTemplateIdsAsync(dc, device.TypeId.Value, contractIds, ct);

        var taskSetTemplateIds = await DeviceTypeQueries
            .GetDeviceTaskSetTemplateIdsAsync(dc, device.TypeId.Value, contractIds, ct);

        var taskSetTemplateTaskTemplateLinks = await GetFormTaskSetTaskTemplateLinksAsync(dc, taskSetTemplateIds, ct);
        // The lookup is keyed by (task-set template id, task template id), and GetStates uses it
        // below to find each task's linked states.
        taskStateLookup = taskSetTemplateTaskTemplateLinks.ToTaskStateLookup();

        // The related form, data, image and EAV entities are loaded in this single untracked
        // query.
        var allDeviceTasks = await dc.Set<DeviceTask>()
            .Include(it => it.Form.Current)
            .Include(it => it.FormData.Revision)
            .Include(it => it.FormImage.File)
            .Include(it => it.TaskTemplate.EavIncludes)
            .GetIncompleteDeviceTasks(device)
            .AsNoTrackingWithIdentityResolution()
            .ToListAsync(ct);

        // Tasks without a task set or template are dropped, as are tasks that do not list the
        // transition target among their linked states.
        var formTasks = allDeviceTasks
            .Where(it => it.TaskTemplate is { Id: var taskTemplateId }
                && taskTemplateIds.Contains(taskTemplateId)
                    && it.TaskSet?.TaskSetTemplate is { Id: var taskSetTemplateId }
                        && taskSetTemplateIds.Contains(taskSetTemplateId)
                            && it.GetStates(taskStateLookup).Contains(transition.Target!))
            .ToList();
        if (formTasks.Count == 0)
        {
            return new DeviceTaskPreconditionsModel([]);
        }

        // Tasks are sorted by template OrderNum, and ties are sorted by task name.
        var ordered = formTasks
            .OrderBy(it => it.TaskTemplate.OrderNum)
            .ThenBy(it => it.Name);

        var result = new DeviceTaskPreconditionsModel(ordered.Select(it => it.ToTaskModel(true, false)))
        {
            ActionType = DeviceTaskPreconditionsModel.EntityActionType.StateTransition,
            ActionEntityName = transition.Target?.Name ?? AppResources.NotAvailable
        };
        // Warnings are built from the unsorted formTasks list, not from the ordered models.
        result.TaskWarnings = await GetPreconditionTaskWarningsAsync(hasUserSession, fileManager, dc, formTasks, ct);

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(logTime));
        return result;
    }

    private static Task<DeviceMachineTransition> GetDeviceTransition(DbContext dc, long transitionId, CancellationToken ct) => dc.Set<DeviceMachineTransition>()
        .Include(it => it.Target)
        .AsNoTrackingWithIdentityResolution()
        .FirstAsync(it => it.Id == transitionId, ct);
}
