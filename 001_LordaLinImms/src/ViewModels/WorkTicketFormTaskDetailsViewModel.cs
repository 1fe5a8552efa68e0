using DynamicData.Binding;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Models.Validators;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using Microsoft.EntityFrameworkCore;
using System.Collections.Immutable;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace LordaLin.Imms.ViewModels
{
    public class WorkTicketFormTaskDetailsViewModel : BaseFormTaskDetailsViewModel
    {
        // IMPORTANT NOTE: This view model is also used for My Tasks (Work Ticket Form Tasks), hence why it is better to name it
        // WorkTicketFormTaskDetailsViewModel instead of FormTaskDetailsViewModel.

        // For running DB tasks
        private readonly IDataActionExecutor dataActionExecutor;
        // For subscribing to events
        private readonly IEventBus eventBus;

        public WorkTicketFormTaskDetailsViewModel(IViewModelNavigator navigator,
            IDataActionExecutor dataActionExecutor,
            IEventBus eventBus)
            : base(navigator)
        {
            // Both dependencies are required; a null one fails at construction instead of later
            // inside a query or subscription.
            this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
            this.eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
        }

        protected override void OnActivated(CompositeDisposable disposables)
        {
            // Base activation runs first so the base class sets up its own state before events can
            // arrive.
            base.OnActivated(disposables);

            // The subscription is tied to the activation disposables, so delete events are only
            // handled while the view is active and stop once it is deactivated.
            eventBus.Subscribe(this).DisposeWith(disposables);
        }

        // This method calls when database is successfully updated
        [Subscribe(EventHandlerType.MainThread)]
        private void OnUpdatesCreatedEvent(UpdatesCreatedEvent @event)
        {
            // NOTE: Delete operation won't be ignored even if this view model is created from saved work ticket (because this
            // view model only can be created when work ticket form task is created [not deleted])

            // If the form task is deleted, then close this view model
            if (@event.UpdateActionData.ContainsActionType(UpdateActionType.Delete)
                && @event.UpdateActionData.ContainsActionData(UpdateActionObject.WorkTicketFormTask, id: FormTaskId))
            {
                // Closing runs without being awaited so the event handler returns at once; it only
                // fires when the update both deletes and touches this exact form task id, so
                // deletes of other tasks leave the screen open.
                Navigator.Close(this).RunAndForget();
            }
        }

        /// <summary>
        /// Opens the detail list for this task, passing this view model so the list can link back
        /// to it.
        /// </summary>
        protected override void Navigate()
        {
            Navigator.Navigate<WorkTicketFormTaskDetailsListViewModel, BaseFormTaskDetailsListViewModel.Parameter>(new()
            {
                EntityId = EntityId,
                FormTaskId = FormTaskId,
                BaseFormTaskDetailsViewModel = this,
                // When user open a second form task details on Android Phone, then on back from the report page, it will navigate back to
                // the first form task details. This issue is hardest to reproduce on normal usage, but very easy to reproduce when
                // UseOrientation=false, because after activity re-creation, the navigation will be asynchronous, unlike when regular
                // re-creation (from switching theme). Also there is third alternative to fix this issue which is not by passing the
                // previous details as argument BaseFormTaskDetailsViewModel, but we can check if BackStack.ListEqualsOrOfEnumerables(PreviousViewModelStack)
                // on Android entry point when restoring view models but it's not elegant to be fixed within Android entry point.
                // Also we can't put [View|Edit][...]FormTaskDetailsViewModel on the back field because recreation is asynchronous,
                // but PreviousViewModelStack is synchronous.
                BackStack = AppDeviceIdiom.IsAndroidPhone ? BackStack : ImmutableStack<ViewModelBackStackEntry>.Empty
            }, ViewPresenterOptionsProvider.GetOptions()).RunAndForget();
        }

        protected async override Task GetTitleAsync(CancellationToken ct = default)
        {
            // FirstOrDefaultAsync yields null when no task with FormTaskId exists (for example,
            // after it was deleted), so Title can be set to null here.
            Title = await dataActionExecutor.Run((dc, ct) => dc.Set<WTFormTask>()
                                .Where(it => it.Id == FormTaskId)
                                .Select(it => it.Name)
                                .FirstOrDefaultAsync(ct)!, ct);
        }
    }
}
