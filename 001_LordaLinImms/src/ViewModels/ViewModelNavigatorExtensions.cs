/*
 * Extension methods on IViewModelNavigator that wrap its request-based API in typed calls. The
 * Navigate overloads pack the view model type, an optional parameter and presenter options into a
 * ViewModelRequest; the generic overloads cast the returned IViewModel. The login and message
 * helpers first close the newest open MessageViewModel and ProgressViewModel, so the new view does
 * not appear alongside them. The Close overloads build a CloseViewRequest and run it through
 * ViewPresenter. The back stack helpers pick a stack by frame tag and can trim it down to the
 * search history entry.
 */
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;

using Microsoft.Extensions.DependencyInjection;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;

namespace LordaLin.Imms.ViewModels;

public static class ViewModelNavigatorExtensions
{
    /// <summary>
    /// The DynamicallyAccessedMembers annotation keeps all members of TViewModel through trimming,
    /// because only its Type reaches the navigator.
    /// </summary>
    public static async Task<TViewModel> Navigate<[DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.All)] TViewModel>(
        this IViewModelNavigator navigator,
        IViewPresenterOptions? options = null,
        CancellationToken ct = default)
        where TViewModel : IViewModel
    {
        if (navigator == null)
            throw new ArgumentNullException(nameof(navigator));

        // A plain cast: a returned view model of another type throws InvalidCastException, and a
        // null result stays null when TViewModel is a reference type.
        return (TViewModel) await navigator.Navigate(new ViewModelRequest(typeof(TViewModel), null, options), ct);
    }
    
    public static async Task<LoginViewModel> NavigateLogin(
        this IViewModelNavigator navigator,
        IViewPresenterOptions? options = null,
        CancellationToken ct = default)
    {
        if (navigator == null)
            throw new ArgumentNullException(nameof(navigator));

        // CloseAny closes at most one instance per type, the newest, so older stacked messages or
        // progress views stay open.
        await navigator.CloseAny<MessageViewModel>(ct);

        await navigator.CloseAny<ProgressViewModel>(ct);

        return await navigator.Navigate<LoginViewModel>(options, ct);
    }

    public static async Task<MessageViewModel> NavigateMessage(
        this IViewModelNavigator navigator,
        MessageViewModel.Parameter parameter,
        IViewPresenterOptions? options = null,
        CancellationToken ct = default)
    {
        if (navigator == null)
            throw new ArgumentNullException(nameof(navigator));

        if (parameter == null)
            throw new ArgumentNullException(nameof(parameter));

        // Same clean-up as NavigateLogin, so a new message replaces the newest message or progress
        // view instead of stacking on top of it.
        await navigator.CloseAny<MessageViewModel>(ct);

        await navigator.CloseAny<ProgressViewModel>(ct);

        return await navigator.Navigate<MessageViewModel, MessageViewModel.Parameter>(parameter, options, ct);
    }

    public static Task<MessageViewModel> NavigateMessage(
        this IViewModelNavigator navigator,
        string message,
        string? dismissButtonText = null,
        IViewPresenterOptions? options = null,
        CancellationToken ct = default) =>
        navigator.NavigateMessage(
            new MessageViewModel.Parameter
            {
                MessageText = !string.IsNullOrWhiteSpace(message)
                    ? message
                    : throw new ArgumentNullException(nameof(message)),
                DismissButtonText = string.IsNullOrWhiteSpace(dismissButtonText)
                    ? AppResources.Dismiss
                    : dismissButtonText
            },
            options,
            ct);

    public static async Task NavigateSettingsMessage(
        this IViewModelNavigator navigator,
        string message,
        IViewPresenterOptions? options = null,
        CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(message))
            throw new ArgumentException(message);

        var viewModel = await navigator.NavigateMessage(
            new MessageViewModel.Parameter
            {
                MessageText = message,
                HasConfirmButton = true,
                IsConfirmButtonDestructiveStyle = false,
                ConfirmationButtonText = AppResources.OpenSettings,
                DismissButtonText = AppResources.Close
            },
            options,
            ct);
        
        // A null view model means nothing was shown, so there is no result to wait for.
        if (viewModel is null)
            return;

        // Waits until the message is dismissed. Only a true result opens the system settings
        // screen, through IAppInfo resolved from the app service provider.
        var openSettings = await viewModel.Result;
        if (openSettings)
        {
            var appInfo = App.Services.GetRequiredService<Microsoft.Maui.ApplicationModel.IAppInfo>();
            appInfo.ShowSettingsUI();
        }
    }

    public static async Task<TViewModel> Navigate<[DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.All)] TViewModel, TParameter>(
        this IViewModelNavigator navigator,
        TParameter parameter,
        IViewPresenterOptions? options = null,
        CancellationToken ct = default)
        where TViewModel : IViewModelWithParameter<TParameter>
    {
        if (navigator == null)
            throw new ArgumentNullException(nameof(navigator));

        return (TViewModel) await navigator.Navigate(new ViewModelRequest(typeof(TViewModel), parameter, options), ct);
    }

    public static Task<IViewModel> Navigate(
        this IViewModelNavigator navigator,
        [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.All)] Type viewModelType,
        IViewPresenterOptions? options = null,
        CancellationToken ct = default)
    {
        if (navigator == null)
            throw new ArgumentNullException(nameof(navigator));

        return navigator.Navigate(new ViewModelRequest(viewModelType, null, options), ct);
    }

    public static Task<IViewModel> Navigate<TParameter>(
        this IViewModelNavigator navigator,
        [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.All)] Type viewModelType,
        TParameter parameter,
        IViewPresenterOptions? options = null,
        CancellationToken ct = default)
    {
        if (navigator == null)
            throw new ArgumentNullException(nameof(navigator));

        return navigator.Navigate(new ViewModelRequest(viewModelType, parameter, options), ct);
    }

    public static Task<bool> Close(
        this IViewModelNavigator navigator,
        CloseViewRequest request,
        CancellationToken ct = default)
    {
        if (navigator == null)
            throw new ArgumentNullException(nameof(navigator));

        // All Close overloads end here; the bool comes from the presenter's Execute<bool>.
        return navigator.ViewPresenter.Execute<bool>(request, ct);
    }

    public static Task<bool> Close(
        this IViewModelNavigator navigator,
        IViewModel viewModel,
        IViewPresenterOptions? options = null,
        CancellationToken ct = default)
    {
        if (navigator == null)
            throw new ArgumentNullException(nameof(navigator));

        return navigator.Close(new CloseViewRequest(viewModel, options), ct);
    }

    public static async Task<bool> CloseAny(
        this IViewModelNavigator navigator,
        Type viewModelType,
        CancellationToken ct = default)
    {
        if (navigator == null)
            throw new ArgumentNullException(nameof(navigator));

        // Picks the open instance with the highest Metadata.Id. For example, with
        // MessageViewModels of Id 3 and 7 open, only Id 7 is closed.
        var target = navigator.ViewPresenter.ViewModelStore
            .Where(viewModelType.IsInstanceOfType)
            .OrderByDescending(it => it.Metadata.Id)
            .FirstOrDefault();

        var isOpen = target is not null;
        // Returns false when no instance matches; otherwise returns the result of the close.
        if (isOpen)
            isOpen = await navigator.Close(target, ct: ct);

        return isOpen;
    }

    public static Task<bool> CloseAny<TViewModel>(
        this IViewModelNavigator navigator,
        CancellationToken ct = default)
        where TViewModel : IViewModel =>
        navigator.CloseAny(typeof(TViewModel), ct);

    public static bool IsAnyOpen<TViewModel>(this IViewModelNavigator navigator)
        where TViewModel : IViewModel =>
        navigator is null
            ? throw new ArgumentNullException(nameof(navigator))
            : navigator.ViewPresenter?.ViewModelStore?.OfType<TViewModel>().Any() ?? false;

    public static IImmutableStack<ViewModelBackStackEntry> GetBackStack(this IViewModelNavigator navigator,
        bool centerFrame = false, Func<IImmutableStack<ViewModelBackStackEntry>>? factory = null)
    {
        // Android phones or an explicit centerFrame use the CenterFrame stack. Otherwise the
        // factory's stack is used if a factory is given, else the RightFrame stack.
        if (AppDeviceIdiom.IsAndroidPhone | centerFrame)
            return navigator.ViewPresenter.FindBackStackByTag("CenterFrame");

        if (factory != null)
            return factory();

        return navigator.ViewPresenter.FindBackStackByTag("RightFrame");
    }

    public static IImmutableStack<ViewModelBackStackEntry> GetSearchHistoryBackStack(this IViewModelNavigator navigator,
        bool centerFrame = false)
    {
        // On phones the default stack is returned without trimming to the search history entry.
        if (AppDeviceIdiom.IsPhone)
            return navigator.GetBackStack();

        var stack = navigator.GetBackStack(centerFrame);

        // When the stack has no SearchHistoryViewModel entry, an empty stack is returned and the
        // stack's own entries are left out.
        if (stack.ToArray().All(it =>
            it.Request.ViewModelType != typeof(SearchHistoryViewModel)))
        {
            return ImmutableStack<ViewModelBackStackEntry>.Empty;
        }

        // Pops entries above the topmost SearchHistoryViewModel, so that entry ends up on top. For
        // example, with A, B, SearchHistory, C from top down, the result is SearchHistory, C. The
        // check above guarantees the loop finds such an entry.
        while (stack.Peek().Request.ViewModelType != typeof(SearchHistoryViewModel))
        {
            stack = stack.Pop();
        }

        return stack;
    }
}
