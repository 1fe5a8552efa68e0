/*
 * Host view model for a case form task. It sets its title from the task's name and opens the case
 * details list view model for the same entity and task ids. It closes itself when an event bus
 * update reports that this form task was deleted locally. The event subscription lasts only while
 * the view model is active, because it is disposed with the activation's disposables.
 */
using LordaLin.Imms.Actions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.ViewModels;

public class CaseFormTaskDetailsViewModel : BaseFormTaskDetailsViewModel
{
    private readonly IDataActionExecutor dataActionExecutor;
    private readonly IEventBus eventBus;

    public CaseFormTaskDetailsViewModel(IViewModelNavigator navigator, IDataActionExecutor dataActionExecutor, IEventBus eventBus) : base(navigator)
    {
        this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
        this.eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);
        // Disposing with the activation disposables ends the subscription on deactivation, so
        // OnUpdatesCreatedEvent stops firing for an inactive view.
        eventBus.Subscribe(this).DisposeWith(disposables);
    }

    public void CloseWindow()
    {
        Navigator.Close(this).RunAndForget();
    }

    protected override void Navigate()
    {
        // On Android phones the current back stack is passed along; elsewhere it is empty.
        // Duplicate view models are allowed.
        Navigator.Navigate<CaseFormTaskDetailsListViewModel, BaseFormTaskDetailsListViewModel.Parameter>(new BaseFormTaskDetailsListViewModel.Parameter { EntityId = EntityId, FormTaskId = FormTaskId, BaseFormTaskDetailsViewModel = this, BackStack = AppDeviceIdiom.IsAndroidPhone ? ToBackStack() : ImmutableStack<ViewModelBackStackEntry>.Empty }, ViewPresenterOptionsProvider.GetOptions(null, null, DuplicateViewModelPolicy.Allow)).RunAndForget();
    }

    protected override async Task GetTitleAsync(CancellationToken ct = default)
    {
        // If no task has this id, FirstOrDefaultAsync yields null and Title becomes null.
        Title = await dataActionExecutor.Run(async (dc, ct) =>
        {
            return await dc.Set<SRFormTask>().Where(it => it.Id == FormTaskId).Select(it => it.Name).FirstOrDefaultAsync(ct);
        }, ct);
    }

    [Subscribe(EventHandlerType.MainThread)]
    private void OnUpdatesCreatedEvent(UpdatesCreatedEvent @event)
    {
        // Both checks must hold: the update includes a Delete action, and its data names a
        // CaseFormTask with this FormTaskId of Local kind.
        if (@event.UpdateActionData.ContainsActionType(UpdateActionType.Delete, null) && @event.UpdateActionData.ContainsActionData(UpdateActionObject.CaseFormTask, FormTaskId, null, UpdateActionKind.Local))
        {
            Navigator.Close(this).RunAndForget();
        }
    }
}
