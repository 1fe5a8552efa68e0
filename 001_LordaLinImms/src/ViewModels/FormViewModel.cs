/*
 * Base for form view models that must not close while they hold unsaved edits. Subclasses report
 * dirtiness through IsFormDirty. CloseIfNotDirty closes at once when the form is clean or the
 * check is overridden, and otherwise asks the user to confirm. On approval it sets ForceClose,
 * runs the caller's action and closes through the overridable DoCloseWindow.
 */
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using ReactiveUI;
using System.Reactive;
using System.Threading;
using System.Threading.Tasks;
using System.Reactive.Linq;

namespace LordaLin.Imms.ViewModels;

public abstract class FormViewModel<TParameter> : ViewModelWithBackStack<TParameter>, IFormViewModel where TParameter : IHasViewModelBackStack
{
    protected readonly IAnalyticsManager AnalyticsManager;

    protected readonly IMessagePresenter MessagePresenter;

    protected abstract bool IsFormDirty();

    /// <summary>
    /// Recomputed from IsFormDirty on every read.
    /// </summary>
    public bool CanClose => !IsFormDirty();
    public bool ForceClose { get; set; }

    public ReactiveCommand<Unit, Unit> CloseIfNotDirtyCommand { get; }

    protected FormViewModel(IViewModelNavigator navigator, IAnalyticsManager analyticsManager, IMessagePresenter messagePresenter) : base(navigator)
    {
        AnalyticsManager = analyticsManager ?? throw new ArgumentNullException(nameof(analyticsManager));
        MessagePresenter = messagePresenter ?? throw new ArgumentNullException(nameof(messagePresenter));

        CloseIfNotDirtyCommand = LockableReactiveCommand.CreateFromTask(FuncDecorator.SynchronizedTaskNoWait(CloseIfNotDirtyCheck));
    }

    public async Task CloseIfNotDirty(Action? ifNotCanceledAction = null, bool overrideCheck = false, CancellationToken ct = default)
    {
        if (overrideCheck || !IsFormDirty())
        {
            // ForceClose is set before the action and the close, so it is already true while both
            // run.
            ForceClose = true;
            ifNotCanceledAction?.Invoke();
            await DoCloseWindow(ct);
            return;
        }

        var messageViewModel = await MessagePresenter.Present(AppResources.ConfirmationText, true, AppResources.Confirm, AppResources.Cancel, ct: ct);
        // A null presenter result counts as a cancel; then neither the action nor the close runs
        // and the form stays open.
        var confirm = messageViewModel != null && await messageViewModel.Result;
        if (confirm)
        {
            ForceClose = true;
            ifNotCanceledAction?.Invoke();
            await DoCloseWindow(ct);
        }
    }

    protected virtual async Task DoCloseWindow(CancellationToken ct = default)
    {
        await Navigator.Close(this, ct: ct);
    }

    private async Task CloseIfNotDirtyCheck(CancellationToken ct = default)
    {
        await AnalyticsManager.Add(GetType(), "FormViewCloseIfNotDirty", "CloseIfNotDirtyCheck");
        await CloseIfNotDirty(null, false, ct);
    }
}
