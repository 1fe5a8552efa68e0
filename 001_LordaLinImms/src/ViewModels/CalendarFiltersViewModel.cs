/*
 * Lets a user edit calendar filters: who the events belong to (all, my or selected assignees) and
 * which event kinds show (activities, cases, work tickets, unavailable blocks). Initialize loads
 * the stored filters for the user session into Model and keeps the same instance as a baseline.
 * Every command replaces Model with a new clone rather than changing it in place, so the baseline
 * stays as loaded. Dispose compares Model with the baseline and, only if they differ, saves the
 * filters and posts a change event. Initialize must run before any command or Dispose, since those
 * read Model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using Microsoft.EntityFrameworkCore;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels
{
    public sealed partial class CalendarFiltersViewModel : ViewModelWithBackStack<ViewModelBackStackParameter>
    {
        private readonly IDataActionExecutor dataActionExecutor;
        private readonly IHasUserSession hasUserSession;
        private readonly IEventBus eventBus;

        /// <summary>
        /// Baseline for Dispose: edits that end in the loaded state, such as toggling cases twice,
        /// cause no save and no event.
        /// </summary>
        private CalendarFiltersModel? initialModel;

        /// <summary>
        /// The ReactiveUI source generator turns this field into a Model property that raises
        /// change notifications, so the code assigns Model and not the field.
        /// </summary>
        [Reactive] private CalendarFiltersModel model;

        public CalendarFiltersViewModel(IDataActionExecutor dataActionExecutor, IHasUserSession hasUserSession, IViewModelNavigator navigator, IEventBus eventBus)
            : base(navigator)
        {
            this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
            this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
            this.eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));

            ChooseAllCommand = ReactiveCommand.Create(DoChooseAll);
            ChooseMyCommand = ReactiveCommand.Create(DoChooseMy);
            ChooseSelectedCommand = ReactiveCommand.CreateFromTask(DoChooseSelected);
            ToggleActivitiesCommand = ReactiveCommand.Create(DoToggleActivities);
            ToggleCasesCommand = ReactiveCommand.Create(DoToggleCases);
            ToggleWorkTicketsCommand = ReactiveCommand.Create(DoToggleWorkTickets);
            ToggleUnavailableBlocksCommand = ReactiveCommand.Create(DoToggleUnavailableBlocks);
            CloseCommand = ReactiveCommand.CreateFromTask(FuncDecorator.SynchronizedTaskNoWait(DoCloseAsync));
            ResetCommand = ReactiveCommand.Create(DoReset);
        }

        public ReactiveCommand<Unit, Unit> ChooseAllCommand { get; }
        public ReactiveCommand<Unit, Unit> ChooseMyCommand { get; }
        public ReactiveCommand<Unit, Unit> ChooseSelectedCommand { get; }
        public ReactiveCommand<Unit, Unit> ToggleActivitiesCommand { get; }
        public ReactiveCommand<Unit, Unit> ToggleCasesCommand { get; }
        public ReactiveCommand<Unit, Unit> ToggleWorkTicketsCommand { get; }
        public ReactiveCommand<Unit, Unit> ToggleUnavailableBlocksCommand { get; }
        public ReactiveCommand<Unit, Unit> CloseCommand { get; }
        public ReactiveCommand<Unit, Unit> ResetCommand { get; }

        public override Task Initialize(CancellationToken ct = default)
        {
            // Model and the baseline start as one instance; later commands assign clones, leaving
            // initialModel untouched.
            Model = initialModel = CalendarFiltersModel.Get(hasUserSession);
            return Task.CompletedTask;
        }

        public override void Dispose()
        {
            // Equals compares values, not references, so a Model rebuilt with equal filters counts
            // as unchanged.
            if (!Model.Equals(initialModel))
            {
                Model.Save(hasUserSession);
                // The save runs first; the event is posted without waiting so Dispose does not
                // block.
                eventBus.Post(new CalendarFiltersChangeEvent(Model)).RunAndForget(false);
            }

            base.Dispose();
        }

        private void DoChooseAll()
        {
            eventBus.PostAnalyticsEvent(GetType(), "CalendarFiltersViewChooseAll").RunAndForget(false);
            SetAssigneeType(CalendarFiltersModel.AssigneeType.All);
        }

        private void DoChooseMy()
        {
            eventBus.PostAnalyticsEvent(GetType(), "CalendarFiltersViewChooseMy").RunAndForget(false);
            SetAssigneeType(CalendarFiltersModel.AssigneeType.My);
        }

        /// <summary>
        /// Unlike the other commands, this one awaits its analytics post and then checks for
        /// cancellation before it loads users.
        /// </summary>
        private async Task DoChooseSelected(CancellationToken ct = default)
        {
            await eventBus.PostAnalyticsEvent(GetType(), "CalendarFiltersViewChooseSelected");
            ct.ThrowIfCancellationRequested();

            // The picker gets every enabled user, with the current selection preselected.
            var items = await GetUsersPickerItemsAsync(ct);
            var parameter = new ItemPickerListViewModel.Parameter
            {
                Title = AppResources.Persons,
                SelectedIds = Model.SelectedAssigneeIds.ToHashSet(),
                Items = items,
                SelectOnClose = true
            };
            var options = ViewPresenterOptionsProvider.GetOptions(null, AppResources.SelectAssignees);
            // A null view model means the picker was not shown, and the filters stay as they are.
            if (await Navigator.Navigate<RecentUserPickerViewModel, ItemPickerListViewModel.Parameter>(parameter, options, ct) is not { } vm)
                return;

            // A null result leaves the selection unchanged; an empty list is a real result and is
            // handled below.
            if (await vm.Result is not { } result)
                return;

            var newModel = Model.Clone(result);
            // An identical selection skips the assignment, which avoids a needless Model change
            // notification.
            if (!Model.Equals(newModel))
                Model = newModel;

            // Picking, say, two persons while the type is My stores both ids and then switches the
            // type to Selected.
            if (result.Any() && Model.Type != CalendarFiltersModel.AssigneeType.Selected)
                SetAssigneeType(CalendarFiltersModel.AssigneeType.Selected);

            // Clearing every person falls back to All, even if the type was Selected.
            if (!result.Any())
                SetAssigneeType(CalendarFiltersModel.AssigneeType.All);
        }

        private void DoToggleActivities()
        {
            eventBus.PostAnalyticsEvent(GetType(), "CalendarFiltersViewToggleActivities").RunAndForget(false);
            Model = Model.CloneWithActivitiesToggle();
        }

        private void DoToggleCases()
        {
            eventBus.PostAnalyticsEvent(GetType(), "CalendarFiltersViewToggleCases").RunAndForget(false);
            Model = Model.CloneWithCasesToggle();
        }

        private void DoToggleWorkTickets()
        {
            eventBus.PostAnalyticsEvent(GetType(), "CalendarFiltersViewToggleWorkTickets").RunAndForget(false);
            Model = Model.CloneWithWorkTicketsToggle();
        }

        private void DoToggleUnavailableBlocks()
        {
            eventBus.PostAnalyticsEvent(GetType(), "CalendarFiltersViewToggleUnavailableBlocks").RunAndForget(false);
            Model = Model.CloneWithUnavailableBlocksToggle();
        }

        private Task DoCloseAsync(CancellationToken ct = default) =>
            Navigator.Close(this, ct: ct);

        private void DoReset()
        {
            eventBus.PostAnalyticsEvent(GetType(), "CalendarFiltersViewReset").RunAndForget(false);
            // Reset takes the default filter; Dispose saves it only if it differs from the loaded
            // filters.
            Model = CalendarFiltersModel.DefaultFilter;
        }

        private void SetAssigneeType(CalendarFiltersModel.AssigneeType type)
        {
            // Only the assignee type changes; the clone keeps the selected ids and the kind
            // toggles.
            var newModel = Model.Clone(type);
            if (Model.Equals(newModel))
                return;

            Model = newModel;
        }

        /// <summary>
        /// Runs the query through the data action executor, which supplies the context dc and token
        /// ct2; the static lambda captures nothing. Enabled users are sorted by full name and
        /// mapped to picker items of id and name.
        /// </summary>
        private Task<List<ItemPickerListViewModel.PickerItem>> GetUsersPickerItemsAsync(CancellationToken ct) =>
            dataActionExecutor.Run(
                static async (dc, ct2) =>
                {
                    return await dc.Set<User>()
                        .Where(it => it.Status == UserStatus.Enabled)
                        .OrderBy(it => it.FullName)
                        .Select(it => new ItemPickerListViewModel.PickerItem(it.Id, it.FullName))
                        .ToListAsync(ct2);
                }, ct);
    }
}
