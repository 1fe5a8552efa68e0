using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using System.Collections.Immutable;
using System.Diagnostics;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions;

/// <summary>
/// Provides an action to construct a <see cref="DeviceAssetModel"/> for a device specified in the minimum necessary request context.
/// </summary>
public class GetDeviceAssetModelAction : DeviceAction, IDataAction<DeviceAssetModel>
{
    private const string TypeName = nameof(GetDeviceAssetModelAction);

    private readonly ILogger logger = Logging.GetLogger<GetDeviceAssetModelAction>();

    /// <summary>
    /// Constructs a <see cref="DeviceAssetModel"/> from the device at the <see cref="DeviceAction.DeviceId"/> in the parent type.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The asset in the result is derived from the <see cref="Device.AssetId"/> property of the device at the identified source.
    /// If the source device identifies a <see cref="DeviceType"/> that does not support assets, then a default value will be returned.
    /// </para>
    /// <para>
    /// The transitions collection in the result combines the transitions at the identified source with the transitions applicable to <see cref="DeviceTask"/>
    /// objects that are incomplete at for the identified source.
    /// </para>
    /// <para>
    /// When the logger is enabled for <see cref="LogLevel.Information"/>, diagnostic messages include:
    /// </para>
    /// <list type="bullet">
    /// <item>
    /// <description>
    /// - An initial message logged at <see cref="LogLevel.Information"/> in the format "Executing {TypeName} ...", inluding the type of action.
    /// </description>
    /// </item>
    /// <item>
    /// <description>
    /// - A log message logged at <see cref="LogLevel.Information"/> in the format "{TypeName} completed. Elapsed: {Elapsed}", including the type of action and a
    /// diagnostic value for the time elapsed since the operation started.
    /// </description>
    /// </item>
    /// </list>
    /// </remarks>
    /// <param name="dc">A required instance of the data context type.</param>
    /// <param name="ct">An optional cancellation token instance that can be used to receive a signal to cancel the operation.</param>
    /// <returns>A task that, when complete, delivers the asset model result.</returns>
    public async Task<DeviceAssetModel> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc, nameof(dc));

        // Every exit path logs the elapsed time from this timestamp, including the early returns.
        long time = Stopwatch.GetTimestamp();

        logger.LogInformation("Executing {TypeName} ...", TypeName);

        var user = await GetUserAsync(dc, ct).ConfigureAwait(false);
        // Without a signed-in user no rights can be checked, so the default model is returned.
        if (user == default(User)!)
        {
            logger.LogError("Logged in user information is null");

            logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(time));

            return DeviceAssetModel.Default;
        }

        var deviceRecord = await dc
            .Set<Device>()
            .Where(device => device.Id == DeviceId)
            .Join(dc.Set<DeviceType>(), device => device.TypeId, type => type.Id, (device, type) => new
            {
                device,
                type
            })
            .Join(dc.Set<DeviceState>(), h => h.device.StateId, state => state.Id, (h, state) => new
            {
                h.device.Id,
                h.device.SyncId,
                h.device.Uuid,
                ResolveName = string.IsNullOrWhiteSpace(h.device.DisplayName) ? h.device.Name : string.Format("{0} ({1})", h.device.DisplayName, h.device.Name),
                h.device.Disabled,
                TypeId = h.device.TypeId,
                AssetId = h.device.AssetId,
                h.device.StateId,
                DeviceClass = h.type != default ? h.type.DeviceClass : default(DeviceClass?),
                MachineId = h.type != default ? h.type.MachineId : default(long?),
                SupportsAssets = h.type != default && h.type.SupportsAssets
            })
            .FirstOrDefaultAsync(ct)
            .ConfigureAwait(false);

        // A missing row and a row without a type both land here; after this check deviceRecord is
        // non-null and TypeId.Value can be read.
        if (deviceRecord?.TypeId == default(long?))
        {
            logger.LogError("Device with {DeviceId} is not in the local persistence layer or does not have a Type", DeviceId);

            logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(time));

            return DeviceAssetModel.Default;
        }

        // Devices whose type does not support assets get the default model without the contract or
        // permission checks running.
        if (!deviceRecord.SupportsAssets)
        {
            logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(time));

            return DeviceAssetModel.Default;
        }

        // Permission checks below are scoped to the contracts active for this device; an empty set
        // is passed as it is.
        var activeContractIds = (await GetDeviceActiveContractsAsync(dc, DeviceId, ct).ConfigureAwait(false))
            .Select(it => it.Id)
            .ToImmutableHashSet();

        if (!user.CanReadAsset(activeContractIds))
        {
            logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(time));

            return DeviceAssetModel.Default;
        }

        var transitions = await GetTransitionsAsync(dc, deviceRecord.MachineId, deviceRecord.StateId, false, ct).ConfigureAwait(false);

        // Only transitions with asset capabilities that the user may perform under the active
        // contracts count; their target states drive which tasks are kept.
        var taskTransitions = transitions.Where(it => it.HasAssetCapabilities && user.CanTransitDevice(it, activeContractIds)).ToList();

        var taskTransitionTargetIds = taskTransitions.Select(it => it.TargetId).ToHashSet();

        var deviceTaskTemplateIds = await DeviceTypeQueries
            .GetDeviceTaskTemplateIdsAsync(dc, deviceRecord.TypeId.Value, activeContractIds, ct)
            .ConfigureAwait(false);

        var deviceTaskSetTemplateIds = await DeviceTypeQueries
            .GetDeviceTaskSetTemplateIdsAsync(dc, deviceRecord.TypeId.Value, activeContractIds, ct)
            .ConfigureAwait(false);

        var taskStateLinks = await GetTaskSetTaskTemplateLinkIdsAsync(dc, deviceTaskSetTemplateIds, ct)
            .ConfigureAwait(false);

        var taskStateLookup = taskStateLinks.ToTaskStateLookup();

        // A task is kept only while it is incomplete and at least one of its states, resolved
        // through the task-set lookup, is the target of a kept transition.
        var tasks = (await GetDeviceTasksAsync(dc, deviceRecord.Id, deviceTaskTemplateIds, deviceTaskSetTemplateIds, false, ct)
            .ConfigureAwait(false))
            .Where(it => it.IsIncomplete && it.GetStates(taskStateLookup).Any(state => taskTransitionTargetIds.Contains(state?.Id)))
            .ToList();

        var availableTransitions = GetAvailableTransitions(tasks, taskTransitions, taskStateLookup);

        // A device with no class, or of the Link class, is treated as non-physical and never gets
        // an install or remove option.
        var deviceIsNonPhysical = deviceRecord.DeviceClass is default(DeviceClass) or DeviceClass.Link;

        var deviceCanUpdateDevice = user.CanUpdateDevice(activeContractIds);

        // The logical kinds of the device's current state decide which asset option is shown; they
        // are compared against the enum member attribute values.
        var deviceTransitionStateLogicalKinds = await dc
            .Set<DeviceState>()
            .Where(it => (it.Id) == deviceRecord.StateId)
            .SelectMany(it => it.Logicals.Select(logical => logical.Kind))
            .ToListAsync(ct)
            .ConfigureAwait(false);

        // Removal is offered only when an asset is installed and the current state does not
        // require one to stay installed.
        var shouldDisplayRemoveAssetTransition = !deviceIsNonPhysical
            && deviceRecord.AssetId != default(long?)
            && deviceCanUpdateDevice
            && deviceTransitionStateLogicalKinds.All(it => it != EnumExtensions.GetEnumMemberAttributeValue(DeviceLogicalStateType.RequiresAssetInstalled));

        // Selection is offered only when no asset is installed, the device is enabled and the
        // current state counts as installed.
        var shouldDisplaySelectAssetTransition = !deviceIsNonPhysical
            && deviceRecord.AssetId == default(long?)
            && !deviceRecord.Disabled
            && deviceCanUpdateDevice
            && deviceTransitionStateLogicalKinds.Any(it => it == EnumExtensions.GetEnumMemberAttributeValue(DeviceLogicalStateType.ConsiderInstalled));

        // With no installed asset, no available transition and no select option there is nothing
        // to show, so the default model is returned.
        if (deviceRecord.AssetId == default(long?) && availableTransitions.Count == 0 && !shouldDisplaySelectAssetTransition)
        {
            logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(time));

            return DeviceAssetModel.Default;
        }

        // The asset is looked up only when the device points at one; a lookup that finds nothing
        // leaves the details empty below.
        var asset = deviceRecord.AssetId != default(long?)
            ? await AssetQueries.GetAssetAsync(dc, deviceRecord.AssetId.Value, ct).ConfigureAwait(false)
            : default;

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(time));

        return new DeviceAssetModel
        {
            AssetDetailsModel = asset != default(Asset)
                ? new AssetDetailsModel(asset)
                {
                    DeviceId = deviceRecord.Id,
                    DeviceResolveName = deviceRecord.ResolveName
                }
                : default,
            Transitions = availableTransitions,
            ShouldDisplayRemoveAssetTransition = shouldDisplayRemoveAssetTransition,
            ShouldDisplaySelectAssetTransition = shouldDisplaySelectAssetTransition
        };
    }
}
