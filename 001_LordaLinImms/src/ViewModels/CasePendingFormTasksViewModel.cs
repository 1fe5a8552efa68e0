/*
 * Container for one case's form tasks. Navigate opens the pending form tasks list for the same
 * EntityId and passes this instance to it as its parent. GetTitleAsync builds the title from the
 * case number. A created case form task on this case causes the title to be rebuilt.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using LordaLin.Imms.Actions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.ViewModels;

public class CasePendingFormTasksViewModel(IDataActionExecutor dataActionExecutor, IViewModelNavigator navigator, IEventBus eventBus)
    : BasePendingFormTasksViewModel(dataActionExecutor, navigator, eventBus)
{
    /// <summary>
    /// The navigation is not awaited. On Android phones the list receives ToBackStack(); on other
    /// devices it gets an empty stack.
    /// </summary>
    protected override void Navigate() => Navigator.Navigate<CasePendingFormTasksListViewModel, BasePendingFormTasksListViewModel.Parameter>(new()
    {
        EntityId = EntityId,
        BasePendingFormTasksViewModel = this,
        BackStack = AppDeviceIdiom.IsAndroidPhone ? ToBackStack() : ImmutableStack<ViewModelBackStackEntry>.Empty
    }, ViewPresenterOptionsProvider.GetOptions(
        duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow)).RunAndForget(false);

    protected override async Task GetTitleAsync(CancellationToken ct = default)
    {
        // Only the Number column is read. The result is null when no case has this EntityId.
        var caseKey = await DataActionExecutor.Run(async (dc, ct2) => await dc.Set<SR>()
            .Where(it => it.Id == EntityId)
            .Select(it => it.Number)
            .FirstOrDefaultAsync(ct2), ct);

        // The title is the Case text, then the number, then the Forms text, each joined by a
        // space. For number "A-17" that gives "<Case> A-17 <Forms>". A blank or missing number is
        // left out, which avoids a double space.
        var builder = new StringBuilder();
        builder.Append(AppResources.Case);
        if (!string.IsNullOrWhiteSpace(caseKey))
            builder.Append($" {caseKey}");
        builder.Append($" {AppResources.Forms}");

        Title = builder.ToString();
    }

    [Subscribe]
    private void OnUpdatesCreatedEvent(UpdatesCreatedEvent @event)
    {
        // Only Create updates to case form tasks whose entity is this EntityId trigger a rebuild.
        if (@event.UpdateActionData.ContainsActionData(UpdateActionObject.CaseFormTask, EntityId, [UpdateActionType.Create]))
            GetTitleAsync(DisposeToken).RunAndForget(false);
    }
}
