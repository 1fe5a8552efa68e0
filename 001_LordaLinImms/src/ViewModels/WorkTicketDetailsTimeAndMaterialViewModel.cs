/*
 * Drives the time-and-material section of a work ticket's details. It owns four child list view
 * models for material usage, activity, billable activity and miscellaneous usage, creates them all
 * in the constructor and gives each the same can-execute subject. A refresh loads the work ticket
 * and the contract's user, then copies the permission flags onto itself. It pushes WorkTicketId,
 * Permissions and BackStack into every child and refreshes the children one after another.
 * WorkTicketId and Permissions must be set before RefreshAsync is called, and DataLoadTimedOut
 * ends true if any child refresh reports failure.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Data.Queries;
using Microsoft.Extensions.Logging;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using System.Reactive.Subjects;

namespace LordaLin.Imms.ViewModels
{
    public sealed partial class WorkTicketDetailsTimeAndMaterialViewModel : DeferredInitializationViewModel, IDataLoadTimeoutViewModel
    {
        /// <summary>
        /// One subject is shared by all four children through SetCanExecuteCommands, so a single
        /// value gates their commands together; it starts as true.
        /// </summary>
        private readonly BehaviorSubject<bool> canExecuteCommands = new(true);
        private readonly IHasUserSession hasUserSession;
        private readonly IEventBus eventBus;
        /// <summary>
        /// Holds the same four children as the properties, and the order fixed in the constructor
        /// is the order in which RefreshViewModelAsync refreshes them.
        /// </summary>
        private readonly IEnumerable<IRefreshableWorkTicketTimeAndMaterialsViewModel> refreshableViewModels;
        #region View Model Properties

        [Reactive]
        public partial bool DataLoadTimedOut { get; set; }

        [Reactive]
        public partial bool TracksMaterialUsage { get; set; }

        [Reactive]
        public partial bool TracksBillableLabor { get; set; }

        [Reactive]
        public partial bool TracksMiscellaneousExpenses { get; set; }
        #endregion

        #region Public Properties
        /// <summary>
        /// should not bind to this from UI as update will not be detected
        /// </summary>
        public IImmutableStack<ViewModelBackStackEntry> BackStack { get; set; }

        public WorkTicketMaterialUsageListViewModel WorkTicketMaterialUsageListViewModel { get;  }

        public WorkTicketActivityListViewModel WorkTicketActivityListViewModel { get; }

        public WorkTicketBillableActivityListViewModel WorkTicketBillableActivityListViewModel { get; }
        public WorkTicketMiscellaneousUsageListViewModel WorkTicketMiscellaneousUsageListViewModel { get; }

        public TimeAndMaterialPermissions Permissions { get; set; }
        public long WorkTicketId { get; set; }

        #endregion

        #region Commands
        public ReactiveCommand<Unit, Unit> OpenFullScreenCommand { get; }
        #endregion

        public WorkTicketDetailsTimeAndMaterialViewModel(IHasUserSession hasUserSession, IEventBus eventBus)
        {
            this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
            this.eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
            this.WorkTicketMaterialUsageListViewModel = this.NewAttached<WorkTicketMaterialUsageListViewModel>();
            this.WorkTicketMaterialUsageListViewModel.SetCanExecuteCommands(canExecuteCommands);

            this.WorkTicketActivityListViewModel = this.NewAttached<WorkTicketActivityListViewModel>();
            this.WorkTicketActivityListViewModel.SetCanExecuteCommands(canExecuteCommands);

            this.WorkTicketBillableActivityListViewModel = this.NewAttached<WorkTicketBillableActivityListViewModel>();
            this.WorkTicketBillableActivityListViewModel.SetCanExecuteCommands(canExecuteCommands);

            this.WorkTicketMiscellaneousUsageListViewModel = this.NewAttached<WorkTicketMiscellaneousUsageListViewModel>();
            this.WorkTicketMiscellaneousUsageListViewModel.SetCanExecuteCommands(canExecuteCommands);
            this.refreshableViewModels = [
                this.WorkTicketMaterialUsageListViewModel,
                this.WorkTicketActivityListViewModel,
                this.WorkTicketBillableActivityListViewModel,
                this.WorkTicketMiscellaneousUsageListViewModel
            ];

            OpenFullScreenCommand = ReactiveCommand.CreateFromTask(DoOpenFullScreenAsync);
        }

        public override async Task RefreshAsync(DataContext dc, CancellationToken ct = default)
        {
            await RefreshViewModelAsync(dc, ct);
        }

        private async Task DoOpenFullScreenAsync(CancellationToken ct = default)
        {
            // Posting this analytics event, tagged with the runtime type and the name
            // OpenFullScreen, is all the command does.
            await eventBus.PostAnalyticsEvent(GetType(), "OpenFullScreen");
        }

        private async Task RefreshViewModelAsync(DataContext dc, CancellationToken ct = default)
        {
            // A zero timeout makes this a non-blocking try: if another refresh holds the
            // semaphore, the call gets false and this refresh is dropped rather than queued.
            // Returning before the try matters, because otherwise the finally block would release
            // a slot this call never took.
            if (!await RefreshViewModelSemaphore.WaitAsync(0, ct))
            {
                // we're already refreshing;
                return;
            }

            try
            {
                // Cleared at the start so a timeout from an earlier refresh does not linger; the
                // early returns below leave it false.
                DataLoadTimedOut = false;
                WT? workTicket = await dc.GetWorkTicketAsync(WorkTicketId, ct);

                // A missing ticket, or a ticket without a contract, ends the refresh quietly and
                // leaves the children and flags as they were.
                if (workTicket?.Contract == null)
                {
                    return;
                }

                var user = await dc.GetUserForContractAsync(hasUserSession, workTicket.Contract.Id, ct);

                if (user == null)
                {
                    return;
                }

                // The caller has to assign Permissions before refreshing; without it the refresh
                // stops after logging and tracking an InvalidOperationException.
                if (Permissions == null)
                {
                    Logger.LogError("{Permissions} == null", nameof(Permissions));
                    CrashHelper.TrackError(new InvalidOperationException(nameof(Permissions)));

                    return;
                }

                TracksMaterialUsage = Permissions.TracksMaterialUsage;
                TracksBillableLabor = Permissions.TracksBillableLabor;
                TracksMiscellaneousExpenses = Permissions.TracksMiscellaneousExpenses;
                // Each child gets the ticket id, permissions and back stack here, before the loop
                // below refreshes it, so it works with this refresh's values.
                WorkTicketMaterialUsageListViewModel.WorkTicketId = WorkTicketId;
                WorkTicketMaterialUsageListViewModel.Permissions = Permissions;
                WorkTicketMaterialUsageListViewModel.BackStack = BackStack;

                WorkTicketActivityListViewModel.WorkTicketId = WorkTicketId;
                WorkTicketActivityListViewModel.Permissions = Permissions;
                WorkTicketActivityListViewModel.BackStack = BackStack;

                WorkTicketBillableActivityListViewModel.WorkTicketId = WorkTicketId;
                WorkTicketBillableActivityListViewModel.Permissions = Permissions;
                WorkTicketBillableActivityListViewModel.BackStack = BackStack;

                WorkTicketMiscellaneousUsageListViewModel.WorkTicketId = WorkTicketId;
                WorkTicketMiscellaneousUsageListViewModel.Permissions = Permissions;
                WorkTicketMiscellaneousUsageListViewModel.BackStack = BackStack;

                // Children refresh one at a time in list order. If RunAsync returns false, that
                // section has failed: the flag is set but the loop goes on. So with four children
                // where the second fails, the third and fourth still refresh and DataLoadTimedOut
                // ends true.
                foreach (var model in refreshableViewModels)
                {
                    if (await DetailsSectionRefreshHelper.Default.RunAsync(
                        model,
                        sectionCt => model.RefreshAsync(dc, workTicket, user, sectionCt),
                        ct))
                    {
                        continue;
                    }

                    DataLoadTimedOut = true;
                }
            }
            finally
            {
                RefreshViewModelSemaphore.Release();
            }
        }
    }
}
