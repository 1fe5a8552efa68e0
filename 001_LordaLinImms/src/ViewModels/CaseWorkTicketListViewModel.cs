/*
 * Shows the work tickets that belong to one case, identified by CaseId. A refresh loads the case
 * with its contract, category, state and state-machine links, then decides whether the current
 * user may create a ticket, then replaces the observable ticket list with freshly sorted models.
 * The create command is enabled only while ShowCreateWorkTicketButton is true, and the refresh
 * sets that flag. The two commands navigate to the create form or the details view.
 */
using DynamicData;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using Microsoft.EntityFrameworkCore;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels
{
	public sealed partial class CaseWorkTicketListViewModel
		: DeferredInitializationViewModel
	{
		private readonly IViewModelNavigator navigator;
		private readonly IHasUserSession hasUserSession;
		private readonly IAnalyticsManager analyticsManager;
		private readonly ITimeZoneOffsetProvider timeZoneOffsetProvider;

		/// <summary>
		/// Holds the sync id of the case loaded by the last successful refresh and is only used in
		/// the analytics event. It stays null until a refresh finds the case.
		/// </summary>
		private long? caseSyncId;
		private readonly SourceList<WorkTicketListModel> workTickets = new();

		/// <summary>
		/// The ReactiveUI source generator turns this field into the ShowCreateWorkTicketButton
		/// property. That property gates CreateWorkTicketCommand.
		/// </summary>
		[Reactive]
		private bool showCreateWorkTicketButton;

		public long CaseId { get; set; }

		public IImmutableStack<ViewModelBackStackEntry>? BackStack { get; set; }

		public IObservableList<WorkTicketListModel> WorkTickets
			=> workTickets;

		public ReactiveCommand<Unit, Unit> CreateWorkTicketCommand { get; }
		public ReactiveCommand<long, Unit> ShowWorkTicketDetailsCommand { get; }

		public CaseWorkTicketListViewModel(
			IViewModelNavigator navigator,
			IHasUserSession hasUserSession,
			IAnalyticsManager analyticsManager,
			ITimeZoneOffsetProvider timeZoneOffsetProvider)
		{
			this.navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
			this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
			this.analyticsManager = analyticsManager ?? throw new ArgumentNullException(nameof(analyticsManager));
			this.timeZoneOffsetProvider = timeZoneOffsetProvider ?? throw new ArgumentNullException(nameof(timeZoneOffsetProvider));

			// Enablement follows ShowCreateWorkTicketButton and is observed on the main thread
			// scheduler, so the command's CanExecute changes are raised on the UI thread.
			CreateWorkTicketCommand = LockableReactiveCommand.CreateFromTask(DoCreateWorkTicket,
				this.WhenAnyValue(vm => vm.ShowCreateWorkTicketButton)
					.ObserveOn(RxApp.MainThreadScheduler));
			ShowWorkTicketDetailsCommand = LockableReactiveCommand.CreateFromTask<long>(DoShowWorkTicketDetailsAsync);
		}

		public override Task RefreshAsync(DataContext dc, CancellationToken ct = default)
			=> RefreshModelsAsync(dc, ct);

		private async Task RefreshModelsAsync(DataContext dc, CancellationToken ct = default)
		{
			ct.ThrowIfCancellationRequested();

			var @case = await GetCaseAsync(dc, ct);

			// If the case is missing, the method returns early. The ticket list, caseSyncId and
			// the button flag then keep their values from the previous refresh.
			if (@case == null)
				return;

			caseSyncId = @case.SyncId;
			// The user is resolved for the case's own contract, so permissions are judged per
			// contract. No user for that contract is treated as an error, not as an empty view.
			var user = await dc.GetUserForContractAsync(hasUserSession, @case.Contract.Id, ct)
				?? throw new InvalidOperationException("user");

			// Both the user's permission and the case's own rule must allow creation for the
			// button to show.
			ShowCreateWorkTicketButton = user.CanCreateWorkTicket(@case) && @case.CanCreateWorkTicket();

			// Set replaces the whole list in one change, so subscribers see a single update rather
			// than a clear followed by adds.
			workTickets.Set(await GetWorkTicketModels(dc, ct));
		}

		private async Task<SR?> GetCaseAsync(DbContext dc, CancellationToken ct)
		{
			// We fetch the Case and it's related Contract separately to optimize performance mainly because we need the ContractId right away when checking if user has permissions
			// Thus, by fetching the Contract separately, we can check the permissions/role of the user while preparing the customer case list
			var data = await dc.Set<SR>()
				.Join(
					inner: dc.Set<Contract>(),
					outerKeySelector: sr => sr.ContractId,
					innerKeySelector: contract => contract.Id,
					resultSelector: (sr, contract) => new
					{
						Sr = sr,
						Contract = contract
					})

				.Join(
					inner: dc.Set<SRCategory>(),
					outerKeySelector: data => data.Sr.CategoryId,
					innerKeySelector: category => category.Id,
					resultSelector: (data, category) => new
					{
						data.Sr,
						data.Contract,
						Category = category
					})

				.Join(
					inner: dc.Set<SRState>()
						.Include(it => it.Logicals),
					outerKeySelector: data => data.Sr.StateId,
					innerKeySelector: state => state.Id,
					resultSelector: (data, state) => new
					{
						data.Sr,
						data.Contract,
						data.Category,
						State = state
					})

				.AsNoTrackingWithIdentityResolution()
				.Where(it => it.Sr.Id == CaseId)
				.FirstOrDefaultAsync(ct);

			// The joins are inner joins, so a case whose contract, category or state row is absent
			// also comes back null here.
			if (data == null)
				return null;

			// The query runs without tracking, so these navigation properties are assigned by hand
			// from the joined results.
			data.Sr.Contract = data.Contract;
			data.Sr.Category = data.Category;
			data.Sr.State = data.State;

			// Only the state-machine links for this exact category and contract pair are attached,
			// together with each machine's default initial state.
			data.Sr.Category.WtMachines = await dc.Set<WTStateMachineLink>()
				.Include(it => it.Contract)
				.Include(it => it.Machine.DefaultInitialState)
				.Where(it => it.CategoryId == data.Sr.CategoryId
					&& it.ContractId == data.Sr.ContractId)
				.AsNoTrackingWithIdentityResolution()
				.ToObservableHashSetAsync(ct);

			return data.Sr;
		}

		private async Task<List<WorkTicketListModel>> GetWorkTicketModels(DbContext dc, CancellationToken ct)
		{
			// Collects the ids of the states used by this case's tickets whose logicals mark them
			// as not open. The next query can then sort against this local set.
			var notOpenStateIds = await dc.Set<WT>()
				.Where(wt =>
					wt.SrId == CaseId
					&& wt.StateId != null
					&& wt.State!.Logicals.Any(l => WTState.NotOpenStateLogicalSet.Contains(l.Kind)))
				.Select(wt => wt.StateId!.Value)
				.Distinct()
				.ToHashSetAsync(ct);

			// Open tickets come first and not-open ones last. Within each group, scheduled tickets
			// come before unscheduled ones, with the latest schedule first. Due and then created
			// dates break further ties the same way. For example, an open ticket with no dates
			// sorts ahead of a closed ticket scheduled for today.
			return (await dc.Set<WT>()
				.NonRefOnly()
				.Include(it => it.Category)

				.Include(it => it.Contract)
					.ThenInclude(it => it.Calendar)

				.Include(it => it.Location)
				.Include(it => it.Priority)
				.Include(it => it.Sr)
				.Include(it => it.State)

				.Where(it => it.SrId == CaseId)

				.OrderBy(it => (it.StateId != null && notOpenStateIds.Contains(it.StateId.Value)) ? 1 : 0)
				.ThenBy(it => it.Scheduled.HasValue ? 0 : 1)
				.ThenByDescending(it => it.Scheduled)
				.ThenBy(it => it.Due.HasValue ? 0 : 1)
				.ThenByDescending(it => it.Due)
				.ThenBy(it => it.Created.HasValue ? 0 : 1)
				.ThenByDescending(it => it.Created)

				.AsSplitQuery()
				.AsNoTrackingWithIdentityResolution()
				.ToListAsync(ct))
				.Select(it => new WorkTicketListModel(it, timeZoneOffsetProvider))
				.ToList();
		}

		private async Task DoCreateWorkTicket(CancellationToken ct)
		{
			await analyticsManager.Add(
				GetType(), nameof(AppConstants.Analytics.ViewCreateWorkTicketForm), nameof(DoCreateWorkTicket),
				AnalyticsEventProperties.WithId(caseSyncId, "CaseId"));

			// On an Android phone the caller's back stack is carried forward. On other devices the
			// form starts with an empty stack.
			await navigator.Navigate<WorkTicketUpdateViewModel, BaseUpdateViewModel.Parameter>(
				parameter: new BaseUpdateViewModel.Parameter
				{
					WorkTicketCaseId = CaseId,
					BackStack = AppDeviceIdiom.IsAndroidPhone
						? BackStack
						: ImmutableStack<ViewModelBackStackEntry>.Empty
				},
				options: ViewPresenterOptionsProvider.GetOptions(
					duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow),
				ct: ct);
		}

		/// <summary>
		/// Opens the details for the given ticket id and always passes the current back stack.
		/// Duplicate view models are allowed, so repeated taps can stack several details views.
		/// </summary>
		private Task DoShowWorkTicketDetailsAsync(long workTicketId, CancellationToken ct)
			=> navigator.Navigate<WorkTicketDetailsTabContainerViewModel, WorkTicketDetailsTabContainerViewModel.Parameter>(
				parameter: new WorkTicketDetailsTabContainerViewModel.Parameter
				{
					EntityId = workTicketId,
					BackStack = BackStack
				},
				options: ViewPresenterOptionsProvider.GetOptions(
					duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow),
				ct: ct);
	}
}
