/*
 * Builds a read-only details model for one activity, identified by ActivityId, on behalf of the
 * session's user. Execute loads the activity and the user, and returns null if either is missing
 * or the activity is disabled. It then fills at most one related-object section: the task if
 * TaskId is set, otherwise the work ticket, otherwise the service request. Queries run without
 * change tracking, and the run time is logged.
 */
using System.Diagnostics;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Actions;

public class GetActivityDetailsModelAction : IDataAction<ActivityDetailsModel>
{
    /// <summary>
    /// Source of the current session, from which UserQueries resolves the user that the model is
    /// built for.
    /// </summary>
    private readonly IHasUserSession hasUserSession;
    private readonly ILogger logger;
    private const string TypeName = nameof(GetActivityDetailsModelAction);

    public GetActivityDetailsModelAction(IHasUserSession hasUserSession)
    {
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));

        logger = Logging.GetLogger<GetActivityDetailsModelAction>();
    }

    /* Input */
    public long ActivityId { get; init; }


    /* Action */
    public async Task<ActivityDetailsModel> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc, nameof(dc));

        // Taken before any query so that the logged elapsed time covers the whole run; the early
        // null returns skip the completion log.
        long totalStartTimestamp = Stopwatch.GetTimestamp();

        logger.LogInformation("Executing {TypeName} ...", TypeName);

        /* Query */
        var activity = await GetActivityAsync(dc, ct);
        // A disabled activity is reported the same way as a missing one, so callers get null in
        // both cases.
        if (activity == null || activity.Disabled)
        {
            return null;
        }

        var user = await UserQueries.GetUserAsync(dc, hasUserSession, ct);
        if (user == null)
        {
            return null;
        }

        var model = new ActivityDetailsModel(activity, user);
        // The related-object checks run in a fixed order, so an activity that has both a TaskId
        // and a WtId gets only the task section.
        if (activity.TaskId != null)
        {
            var task = await GetTaskAsync(dc, activity.TaskId.Value, ct);
            var device = await task.GetDeviceAsync(dc, ct);

            model.TaskModel = new EntityTaskListModel.Model(task, device, resolveTaskDate: false);
            // Any ImmsTask that matches neither pattern is reported as Unknown, but its TaskModel
            // is still filled.
            model.RelatedObjectType = task switch
            {
                PMTask => ActivityRelatedObjectType.PmTask,
                DeviceTask => ActivityRelatedObjectType.DeviceTask,
                _ => ActivityRelatedObjectType.Unknown
            };
        }
        else if (activity.WtId != null)
        {
            var workTicket = await WorkTicketQueries.GetWorkTicketAsync(dc, activity.WtId.Value, ct);

            model.WorkTicketListModel = new WorkTicketListModel(workTicket, null);
            model.RelatedObjectType = ActivityRelatedObjectType.WorkTicket;
        }
        else if (activity.SrId != null)
        {
            var @case = await CaseQueries.GetCaseWithCustomFieldsAsync(dc, activity.SrId.Value, ct);
            var instanceSetting = await InstanceSettingQueries.GetInstanceSettingAsync(dc, ct);

            // A case with no State is treated as closed.
            model.CaseListModel = new CaseListModel(@case, isOpen: @case.State?.IsOpen ?? false, timeZoneOffsetProvider: null, instanceSetting)
            {
                FieldBehaviorModel = new SRFieldBehaviorListModel(
                    @case.Category,
                    SRCategoryStateFieldBehaviorQueries.GetSRCategoryStateFieldBehaviors(dc, @case),
                    enableCategoryStateBehaviorsForNonProblemCategories: false)
            };
            // When none of the three IDs is set, no related section is filled and
            // RelatedObjectType keeps the value set by the model constructor.
            model.RelatedObjectType = ActivityRelatedObjectType.ServiceRequest;
        }

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalStartTimestamp));

        /* Output */
        return model;
    }


    /* Private */
    private async Task<Activity> GetActivityAsync(DataContext dc, CancellationToken ct)
    {
        // The joins are inner joins, so the activity is returned only when its contract, category
        // and assignee rows all exist; if any one is missing, the result is null and Execute
        // treats the activity as not found.
        var record = await dc.Set<Activity>()
                             .Include(it => it.BillableLabor.Category)
                             .Where(it => it.Id == ActivityId)
                             .Join(dc.Set<Contract>(),
                                   activity => activity.ContractId,
                                   contract => contract.Id,
                                   (activity, contract) => new { Activity = activity, Contract = contract })
                             .Join(dc.Set<ActivityCategory>(),
                                   data => data.Activity.CategoryId,
                                   category => category.Id,
                                   (data, category) => new { data.Activity, data.Contract, Category = category })
                             .Join(dc.Set<User>(),
                                   data => data.Activity.AssigneeId,
                                   assignee => assignee.Id,
                                   (data, assignee) => new { data.Activity, data.Contract, data.Category, Assignee = assignee })
                             .AsNoTrackingWithIdentityResolution()
                             .FirstOrDefaultAsync(ct);

        // Only the activity is handed back; the joined contract, category and assignee serve to
        // filter the row.
        return record?.Activity;
    }

    /// <summary>
    /// Loads the task with the query shape from GetDetails, untracked, and yields null when no task
    /// has this ID.
    /// </summary>
    private static Task<ImmsTask> GetTaskAsync(DbContext dc, long taskId, CancellationToken ct) =>
        dc.Set<ImmsTask>().GetDetails()
          .AsNoTrackingWithIdentityResolution()
          .FirstOrDefaultAsync(it => it.Id == taskId, ct);
}
