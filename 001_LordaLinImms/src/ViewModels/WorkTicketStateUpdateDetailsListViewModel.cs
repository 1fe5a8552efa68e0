/*
 * Shows the details of one work-ticket state update and lets the user undo it. Initialize loads a
 * display model through the data action executor, and every lookup keys off the inherited
 * EntityUpdateId. GetUndoTransitionAsync decides whether an undo is possible, and its result feeds
 * both the CanBeUndone flag and DoUndoTransition. To undo, the class builds an update model from
 * the undo transition, passes it to the work ticket action manager, and then closes the details
 * window.
 */
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Services;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using WTUpdate = LordaLin.Imms.Data.Entities.WTUpdate;

namespace LordaLin.Imms.ViewModels;

public sealed class WorkTicketStateUpdateDetailsListViewModel : BaseStateUpdateDetailsListViewModel
{
    /// <summary>
    /// Creates the undo update entry. The constructor throws if it is null.
    /// </summary>
    private readonly IWorkTicketActionManager workTicketActionManager;

    public WorkTicketStateUpdateDetailsListViewModel(IDataActionExecutor dataActionExecutor, IViewModelNavigator navigator, 
        IHasUserSession hasUserSession, IUserLocationService userLocationService, 
        IWorkTicketActionManager workTicketActionManager) : base(dataActionExecutor, navigator, 
        hasUserSession, userLocationService)
    {
        this.workTicketActionManager = workTicketActionManager ?? throw new ArgumentNullException(nameof(workTicketActionManager));
    }


    public override async Task Initialize(CancellationToken ct = default)
    {
        // Runs the load inside the executor, which supplies the data context passed to the loader.
        Model = await DataActionExecutor.Run(GetStateUpdateDetailsInfoAsync, ct);
    }


    protected override async Task DoUndoTransition(CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        await DataActionExecutor.Run(async (dc, token) =>
        {
            // Checks the undo transition again at click time instead of relying on the flag
            // computed at load. A null result ends the action quietly and leaves the window open.
            var undoTransition = await GetUndoTransitionAsync(dc, token);
            if (undoTransition == null)
                return;

            var workTicket = await GetWorkTicketAsync(dc, token) 
                ?? throw new InvalidOperationException("workTicket");

            // The user is resolved for the ticket's contract, and a missing user aborts the action
            // with an exception.
            var user = await dc.GetUserForContractAsync(HasUserSession, workTicket.Contract.Id, token) 
                ?? throw new InvalidOperationException("user");


            var wtUpdateModel = await WorkTicketUpdateViewModel.GetWorkTicketUpdateModel(dc, workTicket, undoTransition, 
                user, HasUserSession, UserLocationService, ct: ct); 

            await workTicketActionManager.CreateEntityUpdate(wtUpdateModel, ct: token);

            // The window closes only after the undo update has been created.
            BaseStateUpdateDetailsViewModel.CloseWindow();

        }, ct);
    }

    /// <summary>
    /// Builds the display model, or returns an empty model when the update or the current user
    /// cannot be found. Times are shown as month/day/year with 24-hour time, for example 03/07/24
    /// 14:05.
    /// </summary>
    private async Task<EntityStateUpdateDetailsModel> GetStateUpdateDetailsInfoAsync(DataContext dc, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        var update = await dc.Set<WTUpdate>()
            .Include(it => it.Wt.Contract)
            .Include(it => it.Wt.Assigned).ThenInclude(it => it.User)
            .Include(it => it.CreatedBy)
            .Include(it => it.StateUpdate.Transition.Source)
            .Include(it => it.StateUpdate.Transition.Target)
            .Include(it => it.StateUpdate.Reason)
            .AsNoTrackingWithIdentityResolution()
            .FirstOrDefaultAsync(it => it.Id == EntityUpdateId, ct);

        if (update == null) 
            return new EntityStateUpdateDetailsModel();

        // A later update whose state update names this one as its undone record means this update
        // has already been undone.
        var undoUpdate = await GetUndoUpdatedAsync(dc, update, ct);
        var user = await dc.GetUserAsync(HasUserSession, ct);

        if (user == null)
            return new EntityStateUpdateDetailsModel();

        bool hasUserPermission = user.CanUpdateWorkTicket(update.Wt); 

        var model = new EntityStateUpdateDetailsModel
        {
            Created = update.EffectiveTime?.ToString("MM/dd/yy HH:mm"),
            CreatedBy = update.CreatedBy?.FullName,
            FromStatus = update.StateUpdate?.Transition?.Source?.Name,
            StateReason = update.StateUpdate?.Reason?.Name,
            ExpectedReleaseDate = update.StateUpdate?.ExpectedRelease?.ToString("MM/dd/yy HH:mm"),
            Description = update.Description,
            Undone = undoUpdate?.EffectiveTime?.ToString("MM/dd/yy HH:mm"),
            UndoneBy = undoUpdate?.CreatedBy?.FullName
        };

        // Undo is offered only when the update is not yet undone, the user may update the ticket,
        // and an undo transition is available.
        model.CanBeUndone = undoUpdate == null & hasUserPermission && 
            await CanStatusUpdateBeUndoneAsync(dc, ct);

        return model;
    }

    /// <summary>
    /// Finds the update on the same ticket whose state update records this update's state update as
    /// undone. Its creator and effective time fill the Undone fields.
    /// </summary>
    private static Task<WTUpdate?> GetUndoUpdatedAsync(DbContext dc, WTUpdate update, CancellationToken ct)
    {
        return dc.Set<WTUpdate>()
             .Include(it => it.CreatedBy)
             .AsNoTrackingWithIdentityResolution()
             .FirstOrDefaultAsync(it => it.Wt == update.Wt && it.StateUpdate != null &&
                it.StateUpdate!.UndoneRecord == update.StateUpdate, ct);
    }

    private async Task<bool> CanStatusUpdateBeUndoneAsync(DataContext dc, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        var undoTransition = await GetUndoTransitionAsync(dc, ct);
        return undoTransition != null;
    }

    /// <summary>
    /// Returns the configured undo transition only when it exists, is not disabled, belongs to the
    /// same state machine, and the contract user may take it. This update must also be the ticket's
    /// most recent state update that is neither undone nor itself an undo. In every other case it
    /// returns null.
    /// </summary>
    private async Task<WTMachineTransition?> GetUndoTransitionAsync(DataContext dc, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        var update = await dc.Set<WTUpdate>()
                    .Include(it => it.Wt).ThenInclude(it => it.Contract)
                    .Include(it => it.StateUpdate.Transition.Target)
                    .Include(it => it.StateUpdate.Transition.UndoTransition)
                    .Include(it => it.StateUpdate.Transition.Machine)
                    .AsNoTrackingWithIdentityResolution()
                    .FirstOrDefaultAsync(it => it.Id == EntityUpdateId, ct);

        if (update?.StateUpdate?.Transition?.UndoTransition == null)
            return null;

        var undoTransition = await dc.Set<WTMachineTransition>()
            .Include(it => it.Permission)
            .Include(it => it.Target).ThenInclude(it => it.Logicals)
            .AsNoTrackingWithIdentityResolution()
            .FirstOrDefaultAsync(it => it.Id == update.StateUpdate!.Transition.UndoTransition!.Id 
            && update.StateUpdate.Transition.Machine == it.Machine && !it.Disabled, ct);

        if (undoTransition == null)
            return null;

        // The contract is required, so its absence throws instead of returning null.
        var contract = update.Wt.Contract ?? throw new InvalidOperationException($"{nameof(update)}.{nameof(update.Wt)}.{nameof(update.Wt.Contract)}");
        var user = await dc.GetUserForContractAsync(HasUserSession, contract.Id, ct)
            ?? throw new InvalidOperationException("user");

        if (!user.CanTransitionWorkTicket(update.Wt, undoTransition)) 
            return null;

        // Takes the latest active state update on the ticket by EffectiveTime, so older updates
        // cannot be undone.
        var lastUpdate = await dc.Set<WTUpdate>()
            .Where(it => it.Wt == update.Wt && it.StateUpdate != null && !it.StateUpdate!.Undone && it.StateUpdate.UndoneRecord == null)
            .OrderByDescending(it => it.EffectiveTime)
            .AsNoTrackingWithIdentityResolution()
            .FirstOrDefaultAsync(ct);

        return update == lastUpdate ? undoTransition : null;
    }

    private async Task<WT?> GetWorkTicketAsync(DbContext dc, CancellationToken ct)
    {
        // Looks up only the ticket id, and a missing update throws.
        var workTicketId = await dc.Set<WTUpdate>().Where(it => it.Id == EntityUpdateId).Select(it => it.WtId).FirstOrDefaultAsync(ct) 
            ?? throw new InvalidOperationException("workTicket.Id");

        return await dc.GetWorkTicketAsync(workTicketId, ct);
    }
}
