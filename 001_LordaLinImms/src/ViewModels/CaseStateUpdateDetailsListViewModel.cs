/*
 * Loads one state update of a case, picked by EntityUpdateId, into a details model for display,
 * and can undo that update. Initialize fills Model by running GetStateUpdateDetailsInfoAsync
 * through DataActionExecutor. DoUndoTransition calls GetUndoTransitionAsync, the same check that
 * sets CanBeUndone, so the action repeats the test behind what was shown. An undo transition is
 * offered only when the update's transition names one, that transition is enabled on the same
 * machine, the user may start it for the case, and the update matches the newest state update of
 * its SR that is neither undone nor an undo. All queries run untracked with identity resolution.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Services;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using SRUpdate = LordaLin.Imms.Data.Entities.SRUpdate;

namespace LordaLin.Imms.ViewModels
{
    public sealed class CaseStateUpdateDetailsListViewModel
        : BaseStateUpdateDetailsListViewModel
    {
        private readonly IFileManager fileManager;
        private readonly ICaseActionManager caseActionManager;
        
        public CaseStateUpdateDetailsListViewModel(
            IDataActionExecutor dataActionExecutor,
            IViewModelNavigator navigator,
            IHasUserSession hasUserSession,
            IUserLocationService userLocationService,
            IFileManager fileManager,
            ICaseActionManager caseActionManager)
            : base(
                dataActionExecutor,
                navigator,
                hasUserSession,
                userLocationService)
        {
            // Missing dependencies fail here, at construction, rather than later during an undo.
            this.fileManager = fileManager
                ?? throw new ArgumentNullException(nameof(fileManager));
            this.caseActionManager = caseActionManager
                ?? throw new ArgumentNullException(nameof(caseActionManager));
        }

        public override async Task Initialize(CancellationToken ct = default)
        {
            // Model is replaced as a whole; when the update or user is not found it becomes an
            // empty model.
            Model = await DataActionExecutor.Run(GetStateUpdateDetailsInfoAsync, ct);
        }

        protected override async Task DoUndoTransition(
            CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();
            await DataActionExecutor.Run(async (DataContext dc, CancellationToken ct) =>
            {
                // The undo transition is looked up again instead of trusting CanBeUndone, since
                // data may have changed after Initialize; a null result returns without closing
                // the window.
                var undoTransition = await GetUndoTransitionAsync(dc, ct);
                if (undoTransition == null)
                {
                    return;
                }

                // GetCaseAsync itself throws when no update has EntityUpdateId, and this throws
                // when the case lookup returns null.
                var sr = await GetCaseAsync(dc, ct)
                    ?? throw new InvalidOperationException("case");
                // The user is resolved against the case's contract, the same way
                // GetUndoTransitionAsync resolves it.
                var user = await UserQueries.GetUserForContractAsync(
                    dc,
                    HasUserSession,
                    sr.Contract.Id,
                    ct)
                    ?? throw new InvalidOperationException("user");

                // The entity update model is built around the undo transition, and
                // caseActionManager then writes it as a new case update.
                var entityModel = await CaseUpdateViewModel.GetCaseUpdateModelAsync(
                    dc,
                    fileManager,
                    sr,
                    undoTransition,
                    user,
                    HasUserSession,
                    UserLocationService,
                    ct: ct);
                await caseActionManager.CreateEntityUpdate(
                    entityModel,
                    ct: ct);
                
                // Reached only after CreateEntityUpdate completes; if it throws, this line is
                // skipped.
                BaseStateUpdateDetailsViewModel.CloseWindow();
            }, ct);
        }

        private async Task<EntityStateUpdateDetailsModel> GetStateUpdateDetailsInfoAsync(
            DataContext dc,
            CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();
            // Loads the update with every relation the details model reads: contract, assignees,
            // creator, transition source and target, and reason.
            var update = await dc.Set<SRUpdate>()
                .Include(it => it.Sr.Contract)
                .Include(it => it.Sr.Assigned)
                    .ThenInclude(it => it.User)
                .Include(it => it.CreatedBy)
                .Include(it => it.StateUpdate.Transition.Source)
                .Include(it => it.StateUpdate.Transition.Target)
                .Include(it => it.StateUpdate.Reason)
                .AsNoTrackingWithIdentityResolution()
                .FirstOrDefaultAsync(it => it.Id == EntityUpdateId, ct);

            if (update == null)
            {
                return new();
            }

            // Finds the update that undid this one, if any; it feeds the Undone fields and blocks
            // a second undo.
            var undo = await GetUndoUpdatedAsync(dc, update, ct);

            var user = await UserQueries.GetUserAsync(
                dc,
                HasUserSession,
                ct);
            if (user == null)
            {
                return new();
            }

            // The permission is checked against the case the update belongs to.
            var canUpdateCase = user.CanUpdateCase(update.Sr);

            // Times are formatted as month/day/two-digit year and 24-hour time; each
            // null-conditional chain leaves its field null when a relation is absent.
            var model = new EntityStateUpdateDetailsModel
            {
                Created = update.EffectiveTime?.ToString("MM/dd/yy HH:mm"),
                CreatedBy = update.CreatedBy?.FullName,
                FromStatus = update.StateUpdate?.Transition?.Source?.Name,
                StateReason = update.StateUpdate?.Reason?.Name,
                ExpectedReleaseDate = update.StateUpdate?.ExpectedRelease?.ToString("MM/dd/yy HH:mm"),
                Description = update.Description,
                Undone = undo?.EffectiveTime?.ToString("MM/dd/yy HH:mm"),
                UndoneBy = undo?.CreatedBy?.FullName
            };

            // The && chain short-circuits, so the undo-transition queries run only when the update
            // is not yet undone and the user may update the case.
            model.CanBeUndone = undo == null
                && canUpdateCase
                && await CanStatusUpdateBeUndoneAsync(dc, ct);
            
            return model;
        }

        /// <summary>
        /// Returns the update on the same SR whose state update records this update's state update
        /// as UndoneRecord, or null when none exists.
        /// </summary>
        private static Task<SRUpdate?> GetUndoUpdatedAsync(
            DbContext dc,
            SRUpdate update,
            CancellationToken ct)
        {
            return dc.Set<SRUpdate>()
                .Include(it => it.CreatedBy)
                .AsNoTrackingWithIdentityResolution()
                .FirstOrDefaultAsync(it => it.Sr == update.Sr
                    && it.StateUpdate != null
                    && it.StateUpdate.UndoneRecord == update.StateUpdate, ct);
        }

        private async Task<bool> CanStatusUpdateBeUndoneAsync(
            DataContext dc,
            CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();
            return await GetUndoTransitionAsync(dc, ct) != null;
        }

        private async Task<SRMachineTransition?> GetUndoTransitionAsync(
            DataContext dc,
            CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();
            var update = await dc.Set<SRUpdate>()
                .Include(it => it.Sr.Contract)
                .Include(it => it.Sr.Assigned)
                    .ThenInclude(it => it.User)
                .Include(it => it.StateUpdate.Transition.Target)
                .Include(it => it.StateUpdate.Transition.UndoTransition)
                .Include(it => it.StateUpdate.Transition.Machine)
                .AsNoTrackingWithIdentityResolution()
                .FirstOrDefaultAsync(it => it.Id == EntityUpdateId, ct);

            // No undo transition is configured for this update's transition, so there is nothing
            // to offer.
            if (update?.StateUpdate?.Transition?.UndoTransition == null)
            {
                return null;
            }

            // The undo transition is reloaded with Permission and Target.Logicals, and kept only
            // if it belongs to the same machine and is not disabled.
            var transition = await dc.Set<SRMachineTransition>()
                .Include(it => it.Permission)
                .Include(it => it.Target.Logicals)
                .AsNoTrackingWithIdentityResolution()
                .FirstOrDefaultAsync(it =>
                    it.Id == update.StateUpdate.Transition.UndoTransition.Id
                    && update.StateUpdate.Transition.Machine
                        == it.Machine
                    && !it.Disabled, ct);
            if (transition == null)
            {
                return null;
            }
            // Despite its name, sr holds the case's contract; its Id selects the user.
            var sr = update.Sr.Contract
                ?? throw new InvalidOperationException("update.Sr.Contract");
            var user = await UserQueries.GetUserForContractAsync(
                dc,
                HasUserSession,
                sr.Id,
                ct)
                ?? throw new InvalidOperationException("user");
            // The user must be allowed to start this transition on this case, otherwise no undo is
            // offered.
            if (!user.CanCreateUserInitiatedCaseTransition(
                    update.Sr,
                    transition))
            {
                return null;
            }

            // only return the sr transitions if the queried update is the last update for the sr
            var lastUpdate = await dc.Set<SRUpdate>()
                .Where(it => it.Sr == update.Sr
                    && it.StateUpdate != null
                    && !it.StateUpdate.Undone
                    && it.StateUpdate.UndoneRecord == null)
                .OrderByDescending(it => it.EffectiveTime)
                .AsNoTrackingWithIdentityResolution()
                .FirstOrDefaultAsync(ct);
            // The transition is returned only when the loaded update equals the newest qualifying
            // update; otherwise null.
            return update == lastUpdate ? transition : null;
        }

        private async Task<SR?> GetCaseAsync(DbContext dc, CancellationToken ct)
        {
            // FirstOrDefaultAsync over the selected Id gives 0 when no update has EntityUpdateId,
            // which the next check treats as missing.
            long caseId = await dc.Set<SRUpdate>()
                .Where(it => it.Id == EntityUpdateId)
                .Select(it => it.Sr.Id)
                .FirstOrDefaultAsync(ct);
            if (caseId == 0)
            {
                throw new InvalidOperationException("caseId");
            }
            // Loads the full case for the id found; this may return null, which DoUndoTransition
            // turns into an exception.
            return await CaseQueries.GetCaseAsync(dc, caseId, ct);
        }
    }
}
