/*
 * Builds the model for a device task details screen. It loads the task, picks the contracts that
 * apply (the Sr contract, else the device's active contracts) and loads the user for those
 * contracts. From these it works out case-creation rights, related cases, the create-case button
 * title and the task flags, then assembles the container. A missing task, an empty contract set or
 * a missing user each return the empty model.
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

namespace LordaLin.Imms.Actions;

/// <summary>
/// Represents an action that loads all data required by a device task details screen.
/// </summary>
/// <param name="taskId">
/// The id of the device task of interest.
/// </param>
/// <param name="hasUserSession">
/// The provider of the current user session.
/// </param>
/// <param name="fileManager">
/// The file manager.
/// </param>
public class GetDeviceTaskDetailsContainerModelAction(
    long taskId,
    IHasUserSession hasUserSession,
    IFileManager fileManager) : BaseTaskDetailsContainerModelAction(taskId, hasUserSession, fileManager), IDataAction<DeviceTaskDetailsContainerModel>
{
    private const string TypeName = nameof(GetDeviceTaskDetailsContainerModelAction);
    private readonly ILogger logger = Logging.GetLogger<GetDeviceTaskDetailsContainerModelAction>();

    /// <inheritdoc />
    public async Task<DeviceTaskDetailsContainerModel> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        // A raw timestamp, turned into elapsed time only at the end; the early returns below skip
        // the completion log.
        var stopwatch = Stopwatch.GetTimestamp();
        logger.LogInformation("Executing {TypeName} ...", TypeName);

        var deviceTask = await GetTaskAsync(dc, ct);

        if (deviceTask is null)
        {
            return DeviceTaskDetailsContainerModel.Empty;
        }

        HashSet<long>? contractIds = null;
        // The Sr contract takes precedence over the device's contracts. An Sr without a contract
        // falls through to the device branch.
        if (deviceTask.Sr?.Contract != null)
        {
            contractIds = [deviceTask.Sr.Contract.Id];
        }
        else if (deviceTask.Device != null)
        {
            contractIds = deviceTask.Device.GetActiveContractIds();
        }

        // The set is null when the task has neither an Sr contract nor a device, and empty when
        // the device has no active contracts.
        if (contractIds is null || contractIds.Count == 0)
        {
            return DeviceTaskDetailsContainerModel.Empty;
        }

        // The user is loaded against exactly these contract ids, so later permission checks see
        // only these contracts.
        var user = await dc.GetUserForSyncIdContractsAsync(HasUserSession.UserSession.UserId, contractIds, ct);

        if (user is null)
        {
            return DeviceTaskDetailsContainerModel.Empty;
        }

        var createCaseContractIds = await GetCreateCaseContractIdsAsync(
            dc,
            user,
            contractIds,
            deviceTask.Device?.TypeId,
            ct);
        // For example, with contracts {5, 7}, case rights on both, and manual categories only on
        // 7, the result is {7} and canCreateCase is true.
        var canCreateCase = createCaseContractIds.Count > 0;
        var relatedCases = await GetRelatedCasesAsync(dc, ct);

        // The related-cases section still shows for a user who cannot create cases, provided cases
        // already exist.
        var showRelatedCases = canCreateCase || relatedCases.Count > 0;
        var createCaseButtonTitle = canCreateCase
            ? await GetCreateCaseButtonTitleAsync(dc, user, createCaseContractIds, deviceTask.Device?.TypeId, ct)
            : AppResources.AddCaseShort;

        var revisionAndDataDownloaded = await VerifyRevisionAndDataDownloadedAsync(dc, deviceTask, ct);

        // HasAccModel runs the production-cell query only when the device reports an ACC model,
        // because && short-circuits before the await.
        DeviceTaskDetailsModel detailsModel = new(deviceTask, revisionAndDataDownloaded)
        {
            CanBeReset = user.CanResetDeviceTask(deviceTask),
            CanBeUpdated = user.CanUpdateDeviceTask(deviceTask),
            CompletesWithoutActions = !deviceTask.HasForm && !deviceTask.HasEditableCustomFields() && deviceTask.CanBeUpdated(user),
            HasAccModel = deviceTask.Device?.HasAccModel == true && await IsInAnyProductionCellAsync(dc, deviceTask, ct),
            AccModelViewerUrl = deviceTask.Device?.AccModelViewerUrl,
            TorqueManagementDetails = await new GetTorqueManagementTaskDetailsAction(deviceTask, FileManager, HasUserSession).Execute(dc, ct)
        };

        var containerModel = new DeviceTaskDetailsContainerModel
        {
            Model = detailsModel,
            RelatedCases = relatedCases,
            CanCreateCase = canCreateCase,
            ShowRelatedCases = showRelatedCases,
            CreateCaseButtonTitle = createCaseButtonTitle
        };

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(stopwatch));

        return containerModel;
    }

    /// <summary>
    /// Joins production-cell template types to device task templates by type id. Returns true when
    /// the task's template is one of those joined templates, and returns false without querying
    /// when the task has no template id.
    /// </summary>
    public static async Task<bool> IsInAnyProductionCellAsync(DataContext dc, DeviceTask deviceTask, CancellationToken ct) =>
        deviceTask.TaskTemplateId.HasValue
        && await dc
            .Set<ProductionCellTaskTemplateType>()
            .Join(
                dc.Set<DeviceTaskTemplate>(),
                productionCellTaskTemplateType => productionCellTaskTemplateType.TaskTemplateTypeId,
                deviceTaskTemplate => deviceTaskTemplate.TypeId,
                (_, deviceTaskTemplate) => deviceTaskTemplate)
            .AnyAsync(deviceTaskTemplate =>
                deviceTaskTemplate.Id == deviceTask.TaskTemplateId!.Value,
                ct);

    /// <summary>
    /// Applies the GetDeviceTaskListDetails query shape before selecting by TaskId. Returns null
    /// when no task matches.
    /// </summary>
    private Task<DeviceTask?> GetTaskAsync(DbContext dc, CancellationToken ct) =>
        dc.Set<DeviceTask>()
            .GetDeviceTaskListDetails()
            .FirstOrDefaultAsync(it => it.Id == TaskId, ct);

    private static async Task<HashSet<long>> GetCreateCaseContractIdsAsync(
        DataContext dc,
        User user,
        HashSet<long> contractIds,
        long? deviceTypeId,
        CancellationToken ct)
    {
        // As the PM task container does: a contract counts when the user holds case rights on it
        // and at least one manual case category is available there for the device type.
        var createCaseContractIds = new HashSet<long>();
        // Runs one awaited category query per contract in sequence. CanCreateCase is checked
        // first, so contracts without rights skip the query.
        foreach (var contractId in contractIds)
        {
            if (user.CanCreateCase(contractId) &&
                (await CaseCategoryAvailabilityQuery.GetAvailableManualCaseCategoriesAsync(dc, user, contractId, [deviceTypeId], ct)).Count != 0)
            {
                createCaseContractIds.Add(contractId);
            }
        }

        return createCaseContractIds;
    }

    private static Task<string> GetCreateCaseButtonTitleAsync(
        DataContext dc,
        User user,
        HashSet<long> contractIds,
        long? deviceTypeId,
        CancellationToken ct)
    {
        // Only a single qualifying contract gets a resolver-specific title. With two or more
        // contracts, the generic short label is returned without touching the database.
        if (contractIds.Count == 1)
        {
            return CaseButtonTitleResolver.GetCreateCaseButtonTitleAsync(
                dc,
                user,
                contractIds.First(),
                [deviceTypeId],
                ct);
        }

        return Task.FromResult(AppResources.AddCaseShort);
    }
}
