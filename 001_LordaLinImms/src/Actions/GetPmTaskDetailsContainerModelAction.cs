/*
 * Builds the data for a PM task details screen for one task id. It loads the task with its related
 * rows, the task's latest update, the user for the task's contract and the device's contracts.
 * From these it decides whether a case can be created, whether related cases show, and which
 * button title to use. For an incomplete task under the mobile sustainment load type it also runs
 * GetLastCompletedTaskAction twice and adds both results to the config. If the task or the user is
 * missing, it logs an error and returns the Empty model.
 */
using System.Diagnostics;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using PMTaskUpdate = LordaLin.Imms.Data.Entities.PMTaskUpdate;

namespace LordaLin.Imms.Actions;

public class GetPmTaskDetailsContainerModelAction : BaseTaskDetailsContainerModelAction,
    IDataAction<PmTaskDetailsContainerModel>
{
    private const string TypeName = nameof(GetPmTaskDetailsContainerModelAction);

    private readonly ILogger logger = Logging.GetLogger<GetPmTaskDetailsContainerModelAction>();

    public GetPmTaskDetailsContainerModelAction(long taskId, IHasUserSession hasUserSession,
        IFileManager fileManager) : base(taskId, hasUserSession, fileManager)
    {
    }

    public async Task<PmTaskDetailsContainerModel> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc, nameof(dc));

        // Only the success path logs elapsed time, so the early Empty returns leave no timing
        // entry.
        long startTimestamp = Stopwatch.GetTimestamp();

        logger.LogInformation("Executing {TypeName} ...", TypeName);

        var task = await GetTaskAsync(dc, ct);

        if (task is null)
        {
            logger.LogError("Couldn't find PM task with id: {TaskId}", TaskId);

            // The caller gets the shared Empty model, not null, so it must check for Empty instead
            // of a null result.
            return PmTaskDetailsContainerModel.Empty;
        }

        var lastUpdate = await GetTaskLastUpdateAsync(dc, ct);

        // When the task has no Sr or no contract, contract id 0 is passed to the user lookup.
        var user = await UserQueries.GetUserForContractAsync(dc, HasUserSession, task.Sr?.Contract?.Id ?? 0, ct);

        if (user is null)
        {
            logger.LogError("User for contract {Contract} not found", task.Sr?.Contract?.Id);

            return PmTaskDetailsContainerModel.Empty;
        }

        var device = await task.GetDeviceAsync(dc, ct);
        // Missing location, asset or device ids fall back to 0 rather than null, so 0 means "none"
        // in the result.
        var locationId = task.Location?.Id ?? 0;
        var assetId = device?.Asset?.Id ?? 0;
        var deviceContracts = await DeviceContractQueries.GetContractsAsync(dc, task.DeviceId ?? 0, ct);
        // Only the rule's contract id is ever added, so this set holds zero or one id.
        var caseCategoryContracts = new HashSet<long>();

        // A case is offered only if three things hold: the rule has a contract, the user may
        // create cases on it, and the device belongs to that contract.
        if (task.Rule?.Contract is not null &&
            user.CanCreateCase(task.Rule.Contract.Id) &&
            deviceContracts.Contains(task.Rule.Contract))
        {
            var availableCategories = await CaseCategoryAvailabilityQuery.GetAvailableManualCaseCategoriesAsync(
                dc, user, task.Rule.Contract.Id, [device?.TypeId], ct);

            // Even when all three checks pass, the contract counts only if at least one manual
            // case category is available.
            if (availableCategories.Count != 0)
                caseCategoryContracts.Add(task.Rule.Contract.Id);
        }

        bool canCreateCase = caseCategoryContracts.Count != 0;
        var relatedCases = await GetRelatedCasesAsync(dc, ct);

        // Related cases still show when creation is not allowed, as long as any exist.
        bool showRelatedCases = canCreateCase || relatedCases.Count > 0;

        string createCaseButtonTitle = canCreateCase
            ? await GetCreateCaseButtonTitleAsync(dc, user, caseCategoryContracts, device?.TypeId, ct)
            : AppResources.AddCaseShort;

        PmTaskDetailsModel model;

        // Only incomplete tasks for a user with the mobile sustainment load type get the two
        // earlier-task lookups; otherwise PreviousPm and LastPm stay unset.
        if (task.IsIncomplete && user.MobileSustainmentLoadType())
        {
            // The first lookup keys on the current task and the device.
            var lastPm = await new GetLastCompletedTaskAction
            {
                CurrentTaskId = task.Id,
                DeviceId = task.DeviceId ?? 0
            }.Execute(dc, ct);

            // The second lookup keys on the form and the device, with SameForm set.
            var previousPm = await new GetLastCompletedTaskAction
            {
                FormId = task.Form?.Id ?? 0,
                DeviceId = task.DeviceId ?? 0,
                SameForm = true
            }.Execute(dc, ct);

            var config = new PmTaskDetailsConfig
            {
                Task = task,
                Device = device,
                DeviceContracts = deviceContracts,
                TaskLastUpdateDescription = lastUpdate?.Description,
                PreviousPm = previousPm,
                LastPm = lastPm,
                RevisionAndDataDownloaded = await VerifyRevisionAndDataDownloadedAsync(dc, task, ct)
            };

            config.User = user;
            model = new PmTaskDetailsModel(config);
        }
        else
        {
            var config = new PmTaskDetailsConfig
            {
                Task = task,
                Device = device,
                DeviceContracts = deviceContracts,
                TaskLastUpdateDescription = lastUpdate?.Description,
                RevisionAndDataDownloaded = await VerifyRevisionAndDataDownloadedAsync(dc, task, ct)
            };

            config.User = user;
            model = new PmTaskDetailsModel(config);
        }

        var result = new PmTaskDetailsContainerModel
        {
            Model = model,
            RelatedCases = relatedCases,
            LocationId = locationId,
            AssetId = assetId,
            CanCreateCase = canCreateCase,
            ShowRelatedCases = showRelatedCases,
            CreateCaseButtonTitle = createCaseButtonTitle
        };

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName,
            StopwatchUtils.GetElapsedTime(startTimestamp));

        return result;
    }

    /// <summary>
    /// Loads the task read-only with all the navigation data the model needs. Nested paths such as
    /// Form.Current also load the parent Form. The result is null when no task has TaskId.
    /// </summary>
    private Task<PMTask?> GetTaskAsync(DbContext dc, CancellationToken ct) =>
        dc.Set<PMTask>()
            .Include(it => it.FormSavedBy)
            .Include(it => it.Location)
            .Include(it => it.Form.Current)
            .Include(it => it.Form.Revisions)
            .Include(it => it.FormData.Revision)
            .Include(it => it.CompletedBy)
            .Include(it => it.Wts).ThenInclude(it => it.Wt)
            .Include(it => it.Sr.Contract)
            .Include(it => it.Sr).ThenInclude(it => it.State).ThenInclude(it => it.Logicals)
            .Include(it => it.Rule.Contract)
            .Include(it => it.FollowupSr)
            .Include(it => it.StatusReason)
            .AsNoTracking()
            .FirstOrDefaultAsync(it => it.Id == TaskId, ct);

    /// <summary>
    /// Picks the update with the latest EffectiveTime for this task, or null if the task has none.
    /// </summary>
    private Task<PMTaskUpdate?> GetTaskLastUpdateAsync(DbContext dc, CancellationToken ct) =>
        dc.Set<PMTaskUpdate>()
            .OrderByDescending(it => it.EffectiveTime)
            .AsNoTracking()
            .FirstOrDefaultAsync(it => it.Task.Id == TaskId, ct);

    /// <summary>
    /// Asks the resolver for a title only when exactly one contract qualifies. For example, the set
    /// {42} goes to the resolver with contract 42, while an empty set returns AddCaseShort. Since
    /// the set holds at most one id, canCreateCase being true always reaches the resolver.
    /// </summary>
    private static Task<string> GetCreateCaseButtonTitleAsync(DataContext dc, User user,
        HashSet<long> contractIds, long? deviceTypeId, CancellationToken ct)
    {
        if (contractIds.Count == 1)
        {
            return CaseButtonTitleResolver.GetCreateCaseButtonTitleAsync(
                dc, user, contractIds.First(), [deviceTypeId], ct);
        }

        return Task.FromResult(AppResources.AddCaseShort);
    }
}
