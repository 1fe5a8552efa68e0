/*
 * Adds a CanSave flag that is cleared while a file process runs. The view model subscribes itself
 * to the event bus on construction and unsubscribes on Dispose. It turns CanSave off on
 * FileProcessStartedEvent and back on on FileProcessCompletedEvent.
 */
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using System.Threading;

namespace LordaLin.Imms.ViewModels;

public abstract partial class FormViewModelWithLockableSaveButton<TParameter> : FormViewModel<TParameter> where TParameter : IHasViewModelBackStack
{
    protected readonly IEventBus EventBus;
    private readonly Lock locker = new();

    [Reactive]
    public partial bool CanSave { get; set; }

    protected FormViewModelWithLockableSaveButton(IViewModelNavigator navigator, IAnalyticsManager analyticsManager, IMessagePresenter messagePresenter, IEventBus eventBus)
        : base(navigator, analyticsManager, messagePresenter)
    {
        EventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
        CanSave = true;
        EventBus.Subscribe(this);
    }

    public override void Dispose()
    {
        EventBus.Unsubscribe(this);
        base.Dispose();
    }

    protected void SetCanSave(bool canSave = true)
    {
        // The lock serialises writes to CanSave from the event handlers and from subclass calls.
        using (locker.EnterScope())
        {
            CanSave = canSave;
        }
    }

    [Subscribe]
    private void OnFileProcessStarted(FileProcessStartedEvent @event) => SetCanSave(false);

    [Subscribe]
    private void OnFilesProcessed(FileProcessCompletedEvent @event) => SetCanSave(true);
}
