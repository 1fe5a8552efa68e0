/*
 * Builds the screen model for moving one device through one state-machine transition. It loads the
 * transition and the device with its asset details, reads the device's custom fields for that
 * transition, and asks two static helpers whether an asset uninstall step, an install step, or
 * both apply. It also fetches a status-dependency message. The helper results decide the uninstall
 * visibility flags. TransitionId must be set before Execute, and a missing transition or device
 * throws InvalidOperationException.
 */
using System.Diagnostics;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions;

/// <remarks>
/// Please keep in sync with <see cref="DeviceCreateTransitionModelAction"/>.
/// </remarks>
public class GetDeviceAssetTransitionModelAction : DeviceAction,
    IDataAction<DeviceAssetTransitionModel>
{
    private readonly IFileManager fileManager;
    private readonly IHasUserSession hasUserSession;
    private readonly ILogger logger;
    private const string TypeName = nameof(GetDeviceAssetTransitionModelAction);

    public GetDeviceAssetTransitionModelAction(IHasUserSession hasUserSession, IFileManager fileManager)
    {
        this.fileManager = fileManager ?? throw new ArgumentNullException(nameof(fileManager));
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
        logger = Logging.GetLogger<GetDeviceAssetTransitionModelAction>();
    }

    public long TransitionId { get; set; }

    public async Task<DeviceAssetTransitionModel> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        var totalWatchStartTimestamp = Stopwatch.GetTimestamp();
        logger.LogInformation("Executing {TypeName} ...", TypeName);

        // A transition that cannot be loaded throws with no message, so nothing below has to
        // handle a null transition.
        var transition = await GetTransitionAsync(dc, TransitionId, ct) ??
                         throw new InvalidOperationException();

        // Loading without tracking but with identity resolution gives one instance per related row
        // (for example a shared state) and leaves nothing attached to the context.
        var device = await GetDeviceQuery(dc)
                         .GetAssetDetails()
                         .AsNoTrackingWithIdentityResolution()
                         .FirstOrDefaultAsync(ct) ??
                     throw new InvalidOperationException();

        var deviceCustomFields = new GetEntityCustomFieldsAction<DeviceCustomFieldsEntity>
        {
            Entity = new(hasUserSession, DeviceId),
            UserSyncId = hasUserSession.UserSession.UserId,
            Transition = await GetTransitionAsync(dc, TransitionId, ct),
            FileManager = fileManager
        };

        var entityCustomFieldsModel = await deviceCustomFields.Execute(dc, ct);

        var unInstallModel = GenerateAssetUnInstallModel(device, transition);
        var installModel = GenerateAssetInstallModel(device, transition);

        // Uninstall is optional only when it stands alone. If the source state needs an asset and
        // the target does not, only the uninstall model exists, so optional is true and visible is
        // false. For a replacement between two asset-required states both models exist, so
        // optional is false and visible is true.
        var isUninstallOptional = unInstallModel != null && installModel == null;

        var getDeviceTransitionStatusDependencyMessageAction = new GetDeviceTransitionStatusDependencyMessageAction
        {
            DeviceId = device.Id,
            TransitionId = transition.Id
        };

        var transitionStatusDependencyMessage = await getDeviceTransitionStatusDependencyMessageAction.Execute(dc, ct);

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));

        return new DeviceAssetTransitionModel
        {
            Device = device,
            TransitionStatusDependencyMessage = transitionStatusDependencyMessage,
            Asset = device.Asset,
            Transition = transition,
            IsStateReasonRequired = transition.Target?.RequiresReason ?? false,
            IsExpectedReleaseDateVisible = transition.Target?.AllowsReleaseDate ?? false,
            IsExpectedReleaseDateRequired = transition.Target?.RequiresReleaseDate ?? false,
            UnInstallModel = unInstallModel,
            InstallModel = installModel,
            IsUninstallOptional = isUninstallOptional,
            IsUninstallVisible = unInstallModel != null && isUninstallOptional == false,
            TargetStateReasons = transition.Target?.Reasons ?? Enumerable.Empty<StateReason>(),
            CustomFieldsModel = entityCustomFieldsModel
        };
    }

    /// <summary>
    /// Wraps the current asset for removal. This requires asset operations to be allowed, an
    /// installed asset, and both transition ends loaded. The transition must either leave an
    /// asset-required state for one that is not, or be a replacement between two asset-required
    /// states.
    /// </summary>
    private static AssetUnInstallModel? GenerateAssetUnInstallModel(Device device, DeviceMachineTransition transition)
    {
        if (device.IsAssetOperationAllowed == false)
        {
            return null;
        }

        if (device.Asset == null)
        {
            return null;
        }

        if (transition.Source == null || transition.Target == null)
        {
            return null;
        }

        if (transition is { Source.RequiresAssetInstalled: true, Target.RequiresAssetInstalled: false })
        {
            return new(device.Asset);
        }

        if (transition.Source.RequiresAssetInstalled &&
            transition.Target.RequiresAssetInstalled &&
            transition.IsReplacementTransition)
        {
            return new(device.Asset);
        }

        return null;
    }

    /// <summary>
    /// Returns an empty install model under the same preconditions as the uninstall check. It fires
    /// when entering an asset-required state from one that is not, or on a replacement between two
    /// asset-required states.
    /// </summary>
    private static AssetInstallModel? GenerateAssetInstallModel(Device device, DeviceMachineTransition transition)
    {
        if (device.IsAssetOperationAllowed == false)
        {
            return null;
        }

        // No install step is offered while the device's current state demands an asset that is
        // absent.
        if (device.State != null &&
            device.State.RequiresAssetInstalled &&
            device.Asset == null)
        {
            return null;
        }

        if (transition.Source == null || transition.Target == null)
        {
            return null;
        }

        if (transition is { Source.RequiresAssetInstalled: false, Target.RequiresAssetInstalled: true })
        {
            return new();
        }

        // Together with the uninstall check, a replacement transition produces both models:
        // uninstall the old asset and install a new one.
        if (transition.Source.RequiresAssetInstalled &&
            transition.Target.RequiresAssetInstalled &&
            transition.IsReplacementTransition)
        {
            return new();
        }

        return null;
    }
}
