/*
 * Serves as the entry view for a work ticket's pending form tasks. It builds its title from the
 * ticket number and opens the pending form task list when navigated. Navigate passes this instance
 * and EntityId to WorkTicketPendingFormTasksListViewModel, so the list can refer back to it. The
 * title is rebuilt whenever the server reports a newly created form task for this same work
 * ticket.
 */
using LordaLin.Imms.Actions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.ViewModels;

public class WorkTicketPendingFormTasksViewModel : BasePendingFormTasksViewModel
{
    public WorkTicketPendingFormTasksViewModel(IDataActionExecutor dataActionExecutor,
                                               IViewModelNavigator navigator,
                                               IEventBus eventBus)
        : base(dataActionExecutor, navigator, eventBus) { }

    protected override void Navigate()
    {
        // The navigation is started without being awaited. Android phones get their back stack
        // from ToBackStack, and other devices get an empty one.
        Navigator.Navigate<WorkTicketPendingFormTasksListViewModel,
            BasePendingFormTasksListViewModel.Parameter>(new BasePendingFormTasksListViewModel.Parameter
                                                         {
                                                             EntityId = EntityId,
                                                             BasePendingFormTasksViewModel = this,
                                                             BackStack = AppDeviceIdiom.IsAndroidPhone
                                                                             ? ToBackStack()
                                                                             : ImmutableStack<
                                                                                 ViewModelBackStackEntry>.Empty
                                                         },
                                                         ViewPresenterOptionsProvider
                                                             .GetOptions())
                  .RunAndForget();
    }

    protected override async Task GetTitleAsync(CancellationToken ct = default)
    {
        // Only the Number column is selected. If no ticket matches, the result is null and the
        // title leaves the number out.
        string? wtNumber = await DataActionExecutor.Run<string?>((dc, ct2) =>
                                                                     dc.Set<WT>()
                                                                       .Where(it => it.Id == EntityId)
                                                                       .Select(it => it.Number)
                                                                       .FirstOrDefaultAsync(ct2),
                                                                 ct);
        // For example, a ticket numbered 1234 gives the WorkTicket text, a space, 1234, a space,
        // then the Forms text. With no number, the middle part is dropped and only one space
        // separates the two texts.
        StringBuilder builder = new();
        builder.Append(AppResources.WorkTicket);
        if (wtNumber is not null)
            builder.Append($" {wtNumber}");
        builder.Append($" {AppResources.Forms}");
        Title = builder.ToString();
    }

#pragma warning disable CA1822
    /// <summary>
    /// Runs on the main thread. It reacts only to Create actions from the server on a form task
    /// with this EntityId, so local changes and changes on other tickets leave the title as it is.
    /// The title refresh is not awaited.
    /// </summary>
    [Subscribe(EventHandlerType.MainThread)]
    private void OnUpdatesCreatedEvent(UpdatesCreatedEvent @event)
#pragma warning restore CA1822
    {
        if (@event.UpdateActionData
                  .ContainsActionData(UpdateActionObject.WorkTicketFormTask,
                                      id: EntityId,
                                      actionKind: UpdateActionKind.Server,
                                      actionTypes: new List<UpdateActionType>
                                                         {
                                                             UpdateActionType.Create
                                                         }))
            GetTitleAsync(DisposeToken).RunAndForget();
    }
}
