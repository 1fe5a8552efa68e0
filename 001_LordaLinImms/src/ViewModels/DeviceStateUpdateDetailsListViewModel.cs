/*
 * Shows the details of one device state update and lets the user undo it. Initialize loads the
 * update identified by EntityUpdateId through the data action executor, finds any later update
 * that undid it, and fills the details model. The model's CanBeUndone flag depends on
 * GetUndoTransitionAsync. DoUndoTransition runs that same check again on fresh data, then closes
 * the window and asks the device action manager to create a new update that applies the undo
 * transition.
 */
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Services;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using Microsoft.EntityFrameworkCore;
using DeviceUpdate = LordaLin.Imms.Data.Entities.DeviceUpdate;

namespace LordaLin.Imms.ViewModels;

public sealed class DeviceStateUpdateDetailsListViewModel : BaseStateUpdateDetailsListViewModel
{
    private readonly IDeviceActionManager deviceActionManager;

    public DeviceStateUpdateDetailsListViewModel(
        IDataActionExecutor dataActionExecutor,
        IViewModelNavigator navigator,
        IHasUserSession hasUserSession,
        IUserLocationService userLocationService,
        IDeviceActionManager deviceActionManager)
        : base(dataActionExecutor, navigator, hasUserSession, userLocationService)
    {
        this.deviceActionManager = deviceActionManager ?? throw new ArgumentNullException(nameof(deviceActionManager));
    }

    public override async Task Initialize(CancellationToken ct = default)
    {
        // The executor supplies the DataContext to the loader, and the built model replaces Model.
        Model = await DataActionExecutor.Run(GetStateUpdateDetailsInfoAsync, ct);
    }

    private async Task<EntityStateUpdateDetailsModel> GetStateUpdateDetailsInfoAsync(DataContext dc, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        var update = await GetDeviceUpdateAsync(dc, ct);
        // An unknown update id yields an empty model rather than an error.
        if (update is null)
        {
            return new EntityStateUpdateDetailsModel();
        }

        // Null here means the update has not been undone yet.
        var undoUpdate = await GetUndoUpdatedAsync(dc, update, ct);

        var user = await dc.GetUserAsync(HasUserSession, ct: ct);
        if (user is null)
        {
            return new EntityStateUpdateDetailsModel();
        }
        // Device is dereferenced without a check, so this relies on GetDeviceUpdateAsync including
        // it.
        var canUpdate = user.CanUpdateDevice(update.Device!.GetActiveContractIds());

        return new EntityStateUpdateDetailsModel
        {
            Created = update.EffectiveTime?.ToString("MM/dd/yy HH:mm"),
            CreatedBy = update.CreatedBy?.FullName,
            FromStatus = update.StateUpdate?.Transition?.Source?.Name,
            StateReason = update.StateUpdate?.Reason?.Name,
            ExpectedReleaseDate = update.StateUpdate?.ExpectedRelease?.ToString("MM/dd/yy HH:mm"),
            Description = update.Description,
            Undone = undoUpdate?.EffectiveTime?.ToString("MM/dd/yy HH:mm"),
            UndoneBy = undoUpdate?.CreatedBy?.FullName,
            CanBeUndone = undoUpdate is null && canUpdate && await CanStatusUpdateBeUndoneAsync(dc, update, ct),
        };
    }

    private static Task<DeviceUpdate?> GetUndoUpdatedAsync(DbContext dc, DeviceUpdate update, CancellationToken ct)
    {
        // Finds the update whose state update records this update's state update as the one it
        // undid.
        return dc.Set<DeviceUpdate>()
            .Include(it => it.CreatedBy)
            .AsNoTrackingWithIdentityResolution()
            .FirstOrDefaultAsync(
                it => it.Device == update.Device
                    && it.StateUpdate != null
                    && it.StateUpdate.UndoneRecord == update.StateUpdate,
                ct);
    }

    private async Task<bool> CanStatusUpdateBeUndoneAsync(DataContext dc, DeviceUpdate update, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        return (await GetUndoTransitionAsync(dc, update, ct)) is not null;
    }

    private async Task<MachineTransition?> GetUndoTransitionAsync(DataContext dc, DeviceUpdate? update, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();
        // An update without a configured undo transition can never be undone.
        if (update?.StateUpdate?.Transition?.UndoTransition is null)
        {
            return null;
        }

        // The undo transition must belong to the same state machine and be enabled, and Permission
        // is loaded for the permission check below.
        var transition =  await dc.Set<DeviceMachineTransition>()
            .Include(it => it.Permission)
            .AsNoTrackingWithIdentityResolution()
            .FirstOrDefaultAsync(
                it => it.Id == update.StateUpdate.Transition.UndoTransition.Id
                    && it.Machine == update.StateUpdate.Transition.Machine
                    && !it.Disabled,
                ct);

        if (transition is null)
        {
            return null;
        }

        var user = await dc.GetUserAsync(HasUserSession, ct: ct);

        // A missing user or a missing transition permission for the device's active contracts
        // hides the undo.
        if (user is null || !user.CanTransitDevice(transition, update.Device!.GetActiveContractIds()))
        {
            return null;
        }

        // Finds the device's most recent effective state update that is neither undone nor itself
        // an undo.
        var lastUpdate = await dc.Set<DeviceUpdate>()
            .Where(it => it.Device == update.Device && it.StateUpdate != null && !it.StateUpdate.Undone && it.StateUpdate.UndoneRecord == null)
            .OrderByDescending(it => it.EffectiveTime)
            .AsNoTrackingWithIdentityResolution()
            .FirstOrDefaultAsync(ct);

        // Only that latest active update can be undone. For example, if updates at 09:00 and 10:00
        // are both active, only the 10:00 one returns a transition.
        return update == lastUpdate ? transition : null;
    }

    protected override async Task DoUndoTransition(CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        await DataActionExecutor.Run(async (dc, ct) =>
        {
            // The update is re-read and re-validated here, so an undo that became invalid after
            // the view loaded is silently skipped.
            var update = await GetDeviceUpdateAsync(dc, ct);
            var undoTransition = await GetUndoTransitionAsync(dc, update, ct);
            if (undoTransition is null)
            {
                return;
            }
            // The null-forgiving operator on update is valid because a non-null transition implies
            // the update was found.
            var device = update!.Device ?? throw new InvalidOperationException("device");

            // The details window closes before the device update view opens.
            BaseStateUpdateDetailsViewModel.CloseWindow();
            // The new update uses the undo transition and takes its effective time and backdating
            // setting from the user session, and Allow lets it open even if a similar view is
            // already shown.
            await deviceActionManager.CreateDeviceUpdate(
                new DeviceUpdateModel
                {
                    DeviceId = device.Id,
                    TransitionId = undoTransition.Id,
                    IsBackdatingEnabled = HasUserSession.IsBackdatingEnabled(),
                    EffectiveTime = HasUserSession.GetLastUsedEffectiveTime(),
                },
                options: ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow),
                ct: ct);
        }, ct);
    }

    private Task<DeviceUpdate?> GetDeviceUpdateAsync(DataContext dc, CancellationToken ct)
    {
        // Loads the device with its contracts, the creator and the transition graph, which provide
        // every navigation the other methods dereference.
        return dc.Set<DeviceUpdate>()
            .Include(it => it.Device)
                .ThenInclude(it => it!.Contracts)
                    .ThenInclude(it => it.Contract)
            .Include(it => it.CreatedBy)
            .Include(it => it.StateUpdate!.Transition!.Source)
            .Include(it => it.StateUpdate!.Transition!.Target)
            .Include(it => it.StateUpdate!.Transition!.UndoTransition)
            .Include(it => it.StateUpdate!.Transition!.Machine)
            .Include(it => it.StateUpdate!.Reason)
            .AsNoTrackingWithIdentityResolution()
            .FirstOrDefaultAsync(it => it.Id == EntityUpdateId, ct);
    }
}
