/*
 * Hosts either a recent-screens list or a favorite-screens list and passes the screen picked there
 * on as its own Result. SetParameter chooses the list type and the title. The first time the view
 * is created, NavigateAsync opens the matching list view model, awaits its result, goes back or
 * closes the window, and then completes Result. Disposing cancels Result if no screen has been
 * delivered by then.
 */
namespace LordaLin.Imms.ViewModels;

/// <summary>
/// Code behind for the Screens AlertDialog
/// </summary>
public sealed class ScreensViewModel : ViewModelWithBackStack<ScreensViewModel.Parameter, BaseScreenParameter>
{
    public enum Type
    {
        Recent,
        Favorite,
    }

    /// <summary>
    /// Stops a repeated OnViewCreated from opening the list a second time.
    /// </summary>
    private bool initialized;

#region Properties

    public override Task<BaseScreenParameter?> Result => result.Task;
    private readonly TaskCompletionSource<BaseScreenParameter?> result = new(TaskCreationOptions.RunContinuationsAsynchronously);

    /// <summary>
    /// Get the title of the window
    /// </summary>
    public string Title { get; private set; }

    private Type screenType;

#endregion Properties

#region Constructors

    /// <summary>
    /// Constructor for ScreensViewModel.
    /// </summary>
    public ScreensViewModel(IViewModelNavigator navigator) : base(navigator)
    {
    }
#endregion Constructors

#region Overrides
    protected override void OnViewCreated(ViewStateFlags flags)
    {
        base.OnViewCreated(flags);

        if (initialized)
        {
            return;
        }

        // Runs without being awaited, so the view finishes being created while the list is opened
        // and awaited.
        NavigateAsync().RunAndForget();

        initialized = true;
    }

#endregion Overrides

#region Methods

    /// <summary>
    /// Closes the window.
    /// </summary>
    /// <param name="shouldGoBack">The should go back.</param>
    public void CloseWindow(bool shouldGoBack)
    {
        // The non-short-circuiting & evaluates both operands. Going back happens only when a back
        // stack exists and the caller asks for it; every other case closes the window.
        if (CanGoBack & shouldGoBack)
        {
            GoBackCommand.InvokeCommand();
        }
        else
        {
            Navigator.Close(this).RunAndForget();
        }
    }

    public override void SetParameter(Parameter parameter)
    {
        base.SetParameter(parameter);

        screenType = parameter.ScreenType;
        // Any value other than Recent, including Favorite, gets the favorite-screens title.
        Title = screenType switch
        {
            Type.Recent => AppResources.RecentScreens,

            _ => AppResources.FavoriteScreens,
        };
    }

    public override void Dispose()
    {
        // TrySetCanceled leaves an already delivered screen untouched. Otherwise, callers awaiting
        // Result see a cancellation.
        result.TrySetCanceled();

        base.Dispose();
    }

    public sealed class Parameter : ViewModelBackStackParameter
    {
        public Type ScreenType { get; set; }
    }

    private async Task NavigateAsync(CancellationToken ct = default)
    {
        // Favorite, and any other value, falls through to the else branch.
        if (screenType == Type.Recent)
        {
            var recentScreenListVm = await Navigator.Navigate<RecentScreenListViewModel, BaseScreenParameter>(
                new()
                {
                    BackStack = Navigator.GetBackStack(centerFrame: false, static () => ImmutableStack<ViewModelBackStackEntry>.Empty),
                },
                ViewPresenterOptionsProvider.GetOptions(),
                ct);

            // If navigation produced no view model, Result stays pending until Dispose cancels it.
            if (recentScreenListVm is null)
            {
                return;
            }

            var resultVm = await recentScreenListVm.Result;

            // A null result means nothing was chosen, so this goes back when possible. A chosen
            // screen closes the whole window.
            CloseWindow(shouldGoBack: resultVm is null);

            result.SetResult(resultVm);
        }
        else
        {
            var favoriteScreenListVm = await Navigator.Navigate<FavoriteScreenListViewModel, BaseScreenParameter>(
                new()
                {
                    BackStack = Navigator.GetBackStack(centerFrame: false, static () => ImmutableStack<ViewModelBackStackEntry>.Empty),
                },
                ViewPresenterOptionsProvider.GetOptions(),
                ct);

            // Same as the recent-screens branch: with no view model, Result stays pending until
            // Dispose.
            if (favoriteScreenListVm is null)
            {
                return;
            }

            var resultVm = await favoriteScreenListVm.Result;

            // Goes back only when nothing was chosen; a selected favorite closes the window before
            // it is passed on.
            CloseWindow(shouldGoBack: resultVm is null);

            result.SetResult(resultVm);
        }
    }
#endregion Methods
}
