/*
 * Gives view models an immutable back stack that arrives through their parameter, plus a go-back
 * command that runs the top entry. Each entry holds a copied request and an action, which by
 * default navigates to that request. SetParameter loads the stack and sets CanGoBack. ToBackStack
 * returns this view model's stack with an entry for itself on top, so a view model opened next can
 * come back here. GoBack runs one call at a time and drops overlapping calls. After the entry
 * runs, GoBack closes this view model if the store still holds it.
 */
using System.Collections.Immutable;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Utilities;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using FuncDecorator = LordaLin.Imms.Utilities.FuncDecorator;

namespace LordaLin.Imms.ViewModels;

/// <summary>
/// JsonIgnore keeps the stack out of JSON serialization of the parameter.
/// </summary>
public class ViewModelBackStackParameter : IHasViewModelBackStack
{
    [JsonIgnore]
    public IImmutableStack<ViewModelBackStackEntry> BackStack { get; set; }
        = ImmutableStack<ViewModelBackStackEntry>.Empty;
}

public class ReactiveViewModelBackStackParameter : ReactiveObject, IHasViewModelBackStack
{
    [System.Runtime.Serialization.IgnoreDataMember]
    [JsonIgnore]
    public IImmutableStack<ViewModelBackStackEntry> BackStack { get; set; }
        = ImmutableStack<ViewModelBackStackEntry>.Empty;
}

public class SearchableViewModelBackStackParameter : ViewModelBackStackParameter
{
    public long EntityId { get; set; }
    public string SearchQuery { get; set; }
    public IList<Models.Search.BaseSearchListModel>? SearchResults { get; set; }
    /// <summary>
    /// True only when there are two or more results, not for a single one.
    /// </summary>
    public bool HasSearchResultsBanner => SearchResults is { Count: > 1 };
}

public class ViewModelBackStackEntry
{
    public ViewModelRequest Request { get; }
    public Func<IViewModelNavigator, CancellationToken, Task> Action { get; }

    public ViewModelBackStackEntry(ViewModelRequest request, Func<IViewModelNavigator, CancellationToken, Task>? action = null)
    {
        // A null request gives a null copy and throws. Copying keeps later changes to the caller's
        // request from reaching this entry.
        var r = request?.Copy();
        if (r is null)
            throw new ArgumentNullException(nameof(request));
        Request = r;
        // The default action navigates to this entry's copied request, not to the caller's
        // original.
        Action = action ?? ((navigator, ct) => navigator.Navigate(Request, ct));
    }

    public IImmutableStack<ViewModelBackStackEntry> ToBackStack()
        => ImmutableStack.Create(this);

    public static ViewModelBackStackEntry Create<
            [System.Diagnostics.CodeAnalysis.DynamicallyAccessedMembers(
                System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.All)]
        TViewModel>(object? parameter = null, IViewPresenterOptions? options = null)
        where TViewModel : IViewModel
        => new(new ViewModelRequest(typeof(TViewModel), parameter, options));
}

public abstract partial class ViewModelWithBackStack<TParameter>
    : ViewModel, IViewModelWithBackStack, IViewModelWithParameter<TParameter>, IViewModelWithRequest
    where TParameter : IHasViewModelBackStack
{
    protected IViewModelNavigator Navigator { get; }
    public IImmutableStack<ViewModelBackStackEntry> BackStack { get; private set; } = ImmutableStack<ViewModelBackStackEntry>.Empty;
    protected ViewModelRequest ViewModelRequest { get; private set; } = null!;
    /// <summary>
    /// Holds a count of one and is used by GoBack with a zero wait, so it acts as a non-blocking
    /// "already running" flag.
    /// </summary>
    private readonly SemaphoreSlim goBackSemaphore = new(1, 1);
    public Action? GoBackPreAction { get; set; }

    [Reactive]
    private bool canGoBack;

    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> GoBackCommand { get; protected set; }

    protected ViewModelWithBackStack(IViewModelNavigator navigator)
    {
        Navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
        GoBackCommand = LockableReactiveCommand.CreateFromTask(FuncDecorator.SynchronizedTaskNoWait(GoBack));
    }

    public async Task GoBack(CancellationToken ct = default)
    {
        // With a zero timeout, a call made while another GoBack is running returns at once and
        // does nothing.
        if (!await goBackSemaphore.WaitAsync(TimeSpan.Zero, ct))
            return;

        try
        {
            await GoBackCore(ct);
        }
        finally
        {
            // Released in finally, so a failing entry action or Close does not leave go-back
            // locked for good.
            goBackSemaphore.Release();
        }
    }

    protected virtual async Task GoBackCore(CancellationToken ct = default)
    {
        GoBackPreAction?.Invoke();
        // Peek runs the top entry without popping it; the stack itself is not changed here.
        if (!BackStack.IsEmpty)
            await BackStack.Peek().Action.Invoke(Navigator, ct);

        // for pop-up style view models / view's, close them after going back from any pushed back-stack entry
        if (Navigator.ViewPresenter.ViewModelStore.Contains(this))
            await Close(ct);
    }

    /// <summary>
    /// Uses the request given to SetRequest; before that call it is null and the entry constructor
    /// throws ArgumentNullException.
    /// </summary>
    public virtual ViewModelBackStackEntry ToBackStackEntry()
        => new ViewModelBackStackEntry(ViewModelRequest);

    /// <summary>
    /// Push returns a new stack, and this view model's own BackStack stays as it is.
    /// </summary>
    public virtual IImmutableStack<ViewModelBackStackEntry> ToBackStack()
        => BackStack.Push(ToBackStackEntry());

    public virtual void SetRequest(ViewModelRequest request)
    {
        ViewModelRequest = request;
    }

    public virtual void SetParameter(TParameter parameter)
    {
        // A null parameter or a null stack both become an empty stack, which makes CanGoBack
        // false.
        BackStack = parameter?.BackStack ?? ImmutableStack<ViewModelBackStackEntry>.Empty;
        CanGoBack = !BackStack.IsEmpty;
    }

    protected void UpdateBackStack(IImmutableStack<ViewModelBackStackEntry> backStack)
    {
        BackStack = backStack;
    }

    /// <summary>
    /// When no request has been set, null options are passed to the navigator.
    /// </summary>
    public virtual Task Close(CancellationToken ct = default)
        => Navigator.Close(this, ViewModelRequest?.Options, ct);
}

public abstract class ViewModelWithBackStack<TParameter, TResult>
    : ViewModelWithBackStack<TParameter>, IViewModelWithResult<TResult>
    where TParameter : IHasViewModelBackStack
{
    public abstract Task<TResult> Result { get; }

    protected ViewModelWithBackStack(IViewModelNavigator navigator) : base(navigator) { }
}
