/*
 * Base for the parent view model of the pending form tasks flow for one entity. SetParameter
 * stores the entity id. The first time the view is created, the subclass's title load starts
 * without being awaited and Navigate runs, once per instance. While active, it stays subscribed to
 * the event bus. Closing posts an analytics event before closing this view.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;

namespace LordaLin.Imms.ViewModels;

public abstract partial class BasePendingFormTasksViewModel : ViewModelWithBackStack<BasePendingFormTasksViewModel.Parameter>
{
    public sealed class Parameter : ViewModelBackStackParameter
    {
        public long EntityId { get; set; }
    }

    /// <summary>
    /// Set only after Navigate returns, so a failing Navigate is retried on the next view creation.
    /// </summary>
    private bool initialized;

    private readonly IEventBus eventBus;

    protected readonly IDataActionExecutor DataActionExecutor;

    protected long EntityId;

    [Reactive]
    private string title;

    protected abstract Task GetTitleAsync(CancellationToken ct = default);
    protected abstract void Navigate();

    public ReactiveCommand<Unit, Unit> CloseCommand { get; }

    protected BasePendingFormTasksViewModel(
        IDataActionExecutor dataActionExecutor,
        IViewModelNavigator navigator,
        IEventBus eventBus)
        : base(navigator)
    {
        DataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
        this.eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));

        CloseCommand = ReactiveCommand.CreateFromTask(((Func<CancellationToken, Task>)CloseWindow).SynchronizedTaskNoWait());
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);
        // Disposed with the activation scope, so events are only received while the view model is
        // active.
        eventBus.Subscribe(this).DisposeWith(disposables);
    }

    public override void SetParameter(Parameter parameter)
    {
        base.SetParameter(parameter);
        EntityId = parameter.EntityId;
    }

    protected override void OnViewCreated(ViewStateFlags flags)
    {
        base.OnViewCreated(flags);
        if (initialized)
        {
            return;
        }

        GetTitleAsync().RunAndForget();
        Navigate();

        initialized = true;
    }

    private async Task CloseWindow(CancellationToken ct = default)
    {
        // Awaited first, so a failure while posting leaves the view open.
        await eventBus.PostAnalyticsEvent(GetType(), "BasePendingFormTasksViewClose", nameof(CloseWindow));
        await Navigator.Close(this, ct: ct);
    }
}
